namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Settings of the rainbow the wheel shows in standalone state. Hues run from 0 to 10000; a negative speed turns the other way.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_RAINBOW_SETTINGS_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte hsvValue;
        public ushort HueStart;
        public ushort HueStop;
        public sbyte Speed;
    }
}
