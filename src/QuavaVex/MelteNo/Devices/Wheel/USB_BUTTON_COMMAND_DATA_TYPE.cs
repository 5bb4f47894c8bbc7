namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Data part of a button command after its three header bytes; FixedElementField is its first byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 61)]
    public struct USB_BUTTON_COMMAND_DATA_TYPE
    {
        public byte FixedElementField;
    }
}
