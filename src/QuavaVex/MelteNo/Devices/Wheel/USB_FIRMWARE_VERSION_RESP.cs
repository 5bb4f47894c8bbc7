namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Firmware version reply, read from the byte after the result byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_FIRMWARE_VERSION_RESP
    {
        public byte UsbGroupCommand;
        public FW_VERSION_STRUCT Version;
    }
}
