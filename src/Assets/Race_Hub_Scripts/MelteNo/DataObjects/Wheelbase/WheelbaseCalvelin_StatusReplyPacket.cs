namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The status reply of Calvelin's own part of the wheelbase firmware: its version and the unit's serial number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseCalvelin_StatusReplyPacket
    {
        public const int SerialLength = 10;

        public byte FirmwareMajor;
        public byte FirmwareMinor;
        public byte FirmwareBuild;
        /// ASCII.
        public fixed byte SerialNumber[SerialLength];
    }
}
