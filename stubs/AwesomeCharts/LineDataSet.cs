// Stands in for AwesomeCharts.LineDataSet (a Unity chart plug-in, not served): one line of a chart, its points in order.
namespace AwesomeCharts
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    [Serializable]
    public class LineDataSet
    {
        public List<LineEntry> Entries = new List<LineEntry>();

        public LineEntry GetEntryAt(int index)
        {
            return Entries[index];
        }

        /// <summary>
        /// The points as position:value pairs, for example "0:0 20:35".
        /// </summary>
        public string Describe()
        {
            return string.Join(" ", Entries.Select(entry => entry.Position.ToString("0.##", CultureInfo.InvariantCulture) + ":" + entry.Value.ToString("0.##", CultureInfo.InvariantCulture)));
        }
    }
}
