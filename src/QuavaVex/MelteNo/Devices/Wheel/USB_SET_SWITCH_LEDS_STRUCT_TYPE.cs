/*
 * Packed command giving one rocker switch's two LEDs their active and inactive colours, which
 * StructUtil serialises in declared order.
 */
namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Colours of the two LEDs of one rocker switch.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_SWITCH_LEDS_STRUCT_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte SwitchIndex;
        /// <summary>
        /// Each colour takes four bytes: R, G, B, then intensity.
        /// </summary>
        public COLOR_LED_STRUCT_TYPE Active0;
        public COLOR_LED_STRUCT_TYPE Active1;
        public COLOR_LED_STRUCT_TYPE Inactive0;
        public COLOR_LED_STRUCT_TYPE Inactive1;
    }
}
