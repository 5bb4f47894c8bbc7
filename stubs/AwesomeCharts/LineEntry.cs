// Stands in for AwesomeCharts.LineEntry (a Unity chart plug-in, not served): one point of a line.
namespace AwesomeCharts
{
    using System;

    [Serializable]
    public class LineEntry
    {
        public float Position;
        public float Value;
    }
}
