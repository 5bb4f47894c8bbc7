namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A button command; Data carries its argument.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_BUTTON_COMMAND_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbButtonCommand;
        public USB_BUTTON_COMMAND_DATA_TYPE Data;
    }
}
