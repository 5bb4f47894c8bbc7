namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Status reply, read from the byte after the result byte: the LED state and the connection of both clutch paddles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_GET_STATUS_RESP_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public LED_OVERALL_STATE_TYPE LedOverallState;
        public ANALOG_CONNECTION ClutchConnectionLeft;
        public ANALOG_CONNECTION ClutchConnectionRight;
    }
}
