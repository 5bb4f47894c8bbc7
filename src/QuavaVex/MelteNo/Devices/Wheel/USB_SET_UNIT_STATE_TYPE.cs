namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sets connection state, mode and bite point of one analog unit (a clutch paddle).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_UNIT_STATE_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbButtonCommand;
        public byte UsbUnitIndex;
        public ANALOG_CONNECTION Connection;
        public Race_Hub_Scripts.MelteNo.Devices.Wheel.ClutchPaddle.WheelPaddleMode Mode;
        public byte Bitepoint;
    }
}
