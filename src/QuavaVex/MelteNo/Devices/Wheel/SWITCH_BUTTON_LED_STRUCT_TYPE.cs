namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Colours and priorities of one switch LED.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SWITCH_BUTTON_LED_STRUCT_TYPE
    {
        /// <summary>
        /// Pack = 1 lays the fields out in declaration order with no padding, so reordering them
        /// changes the byte layout.
        /// </summary>
        public COLOR_LED_STRUCT_TYPE Active;
        public COLOR_LED_STRUCT_TYPE Inactive;
        public LED_CONTROL_DEPENDENCY_TYPE priority1;
        public LED_CONTROL_DEPENDENCY_TYPE priority2;
        public LED_CONTROL_DEPENDENCY_TYPE priority3;
    }
}
