// Stands in for AwesomeCharts.LineChart (a Unity chart plug-in, not served): a line chart component. It keeps the
// points it is given and shows them in the console's `tree`; nothing is drawn.
namespace AwesomeCharts
{
    using System.Linq;
    using UnityEngine;
    using UnityEngine.StandIn;

    public class LineChart : MonoBehaviour, IDescribe
    {
        [SerializeField]
        private LineData data = new LineData();

        public LineData GetChartData()
        {
            return data;
        }

        /// <summary>
        /// Sets the value of one point of the first data set: x is the point's index, y its value.
        /// </summary>
        public void editYpoints(Vector2 indexAndValue)
        {
            data.DataSets[0].GetEntryAt((int)indexAndValue.x).Value = indexAndValue.y;
        }

        /// <summary>
        /// Sets the values of the first data set's points, in order.
        /// </summary>
        public void editentry(float[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                data.DataSets[0].GetEntryAt(i).Value = values[i];
            }
        }

        public string Describe()
        {
            return "chart " + string.Join(" | ", data.DataSets.Select(set => set.Describe()));
        }
    }
}
