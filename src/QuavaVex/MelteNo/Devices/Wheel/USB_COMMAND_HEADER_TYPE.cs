namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A command with no fields beyond its group; Data carries any argument.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_COMMAND_HEADER_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public USB_COMMAND_DATA_TYPE Data;
    }
}
