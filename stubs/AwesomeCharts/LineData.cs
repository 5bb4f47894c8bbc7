// Stands in for AwesomeCharts.LineData (a Unity chart plug-in, not served): the data sets of a line chart.
namespace AwesomeCharts
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class LineData
    {
        public List<LineDataSet> DataSets = new List<LineDataSet>();
    }
}
