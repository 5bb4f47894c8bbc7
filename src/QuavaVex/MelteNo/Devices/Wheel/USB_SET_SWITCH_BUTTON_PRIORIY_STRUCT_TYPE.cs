/*
 * Packed command that sets one LED of one switch; with Pack = 1, StructUtil.Serialize gives its
 * report bytes in field order.
 */
namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Settings of one LED of one switch.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_SWITCH_BUTTON_PRIORIY_STRUCT_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        /// <summary>
        /// LedIndex goes out before SwitchIndex on the wire.
        /// </summary>
        public byte LedIndex;
        public byte SwitchIndex;
        public SWITCH_BUTTON_LED_STRUCT_TYPE Led;
    }
}
