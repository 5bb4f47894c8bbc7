// Stands in for AwesomeCharts.LineEntry (a Unity chart plug-in, not served): one point of a line.
namespace AwesomeCharts
{
    using System;

    [Serializable]
    public class LineEntry
    {
        public float Position;
        public float Value;

        public LineEntry()
        {
        }

        public LineEntry(float position, float value)
        {
            Position = position;
            Value = value;
        }
    }
}
