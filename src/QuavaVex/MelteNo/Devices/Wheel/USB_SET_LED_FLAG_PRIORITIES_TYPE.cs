namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Inactive colour and priorities of one flag LED.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_FLAG_PRIORITIES_TYPE
    {
        /// <summary>
        /// The first three bytes are the command header. With Pack = 1 the rest follows in
        /// declaration order with no gaps.
        /// </summary>
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte LedIndex;
        /// <summary>
        /// Only an inactive colour is carried here, unlike the push-button struct, which also has
        /// an active one.
        /// </summary>
        public COLOR_LED_STRUCT_TYPE Inactive;
        public LED_CONTROL_DEPENDENCY_TYPE priority1;
        public LED_CONTROL_DEPENDENCY_TYPE priority2;
        public LED_CONTROL_DEPENDENCY_TYPE priority3;
    }
}
