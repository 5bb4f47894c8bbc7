namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Data part of a command after its two header bytes; FixedElementField is its first byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 62)]
    public struct USB_COMMAND_DATA_TYPE
    {
        public byte FixedElementField;
    }
}
