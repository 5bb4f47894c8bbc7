namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Settings of the push-button LED group; Single is 1 when each LED keeps its own inactive colour.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_PUSH_BUTTON_GROUP_STRUCT_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte Single;
        public COLOR_LED_STRUCT_TYPE Inactive;
    }
}
