namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Limits and colours of one shift light.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_RPM_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte LedIndex;
        /// <summary>
        /// The limits take offsets 4 and 6, two bytes each. Pack = 1 puts BlinkActive directly
        /// after them at offset 8.
        /// </summary>
        public ushort RpmBlinkLimit;
        public ushort RpmActiveLimit;
        public COLOR_LED_STRUCT_TYPE BlinkActive;
        public COLOR_LED_STRUCT_TYPE Active;
    }
}
