namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Colours of the four LEDs of one absolute encoder.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_ROTARY_LEDS_STRUCT_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte RotaryIndex;
        /// <summary>
        /// All four active colours come before all four inactive ones. They are grouped by state,
        /// not interleaved per LED.
        /// </summary>
        public COLOR_LED_STRUCT_TYPE Active0;
        public COLOR_LED_STRUCT_TYPE Active1;
        public COLOR_LED_STRUCT_TYPE Active2;
        public COLOR_LED_STRUCT_TYPE Active3;
        public COLOR_LED_STRUCT_TYPE Inactive0;
        public COLOR_LED_STRUCT_TYPE Inactive1;
        public COLOR_LED_STRUCT_TYPE Inactive2;
        public COLOR_LED_STRUCT_TYPE Inactive3;
    }
}
