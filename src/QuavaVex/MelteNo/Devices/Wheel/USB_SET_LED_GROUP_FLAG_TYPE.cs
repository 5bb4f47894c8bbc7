namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Settings of the flag LED group; Flag0 to Flag5 are 1 for the LEDs the group controls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_GROUP_FLAG_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte Flag0;
        public byte Flag1;
        public byte Flag2;
        public byte Flag3;
        public byte Flag4;
        public byte Flag5;
        public byte GroupOverPriority;
        public ushort GroupBlinkTimeout;
        public COLOR_LED_STRUCT_TYPE ActiveFlagColor;
        public COLOR_LED_STRUCT_TYPE InactiveFlagColor;
    }
}
