namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The wheelbase's LED: its WheelbaseLedSettings and its colour as sent to the LEDs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseLedPacket
    {
        public byte LedSetting;
        public byte Red;
        public byte Green;
        public byte Blue;
    }
}
