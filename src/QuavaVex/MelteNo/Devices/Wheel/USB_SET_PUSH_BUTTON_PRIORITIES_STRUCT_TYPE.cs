namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Colours and priorities of one push-button LED.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_PUSH_BUTTON_PRIORITIES_STRUCT_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte LedIndex;
        /// <summary>
        /// After the four header and index bytes, the fields follow the order of
        /// SWITCH_BUTTON_LED_STRUCT_TYPE: two colours, then three priorities.
        /// </summary>
        public COLOR_LED_STRUCT_TYPE Active;
        public COLOR_LED_STRUCT_TYPE Inactive;
        public LED_CONTROL_DEPENDENCY_TYPE priority1;
        public LED_CONTROL_DEPENDENCY_TYPE priority2;
        public LED_CONTROL_DEPENDENCY_TYPE priority3;
    }
}
