namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects
{
    /// <summary>
    /// One pedal's input at each processing stage, from the sensor reading to the curve output.
    /// </summary>
    public class PedalInputHolder
    {
        public ushort raw;
        public ushort linearized;
        public ushort calibrated;
        public ushort deadzone;
        public ushort responseCurve;
    }
}
