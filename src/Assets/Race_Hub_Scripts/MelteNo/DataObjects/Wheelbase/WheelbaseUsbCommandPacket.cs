namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Pack = 1 with a single byte field makes the struct exactly one byte, with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseUsbCommandPacket
    {
        /// A WheelbaseUsbCommand.
        public byte UsbCommand;
    }
}
