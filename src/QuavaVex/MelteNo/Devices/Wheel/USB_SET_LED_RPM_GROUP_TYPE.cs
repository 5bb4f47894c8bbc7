namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Settings of the shift light group.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_RPM_GROUP_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        /// <summary>
        /// Pack = 1 places this ushort at byte offset 3 with no padding before it.
        /// </summary>
        public ushort GroupBlinkRate;
        public COLOR_LED_STRUCT_TYPE Inactive;
    }
}
