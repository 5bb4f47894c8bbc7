namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The start of every wheelbase command report and of its reply (RenroTorWheelbase.BufferSize bytes each):
    /// the command report id, the command byte and the result; the command's payload struct follows at
    /// PayloadOffset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseCommandHeader
    {
        public const int PayloadOffset = 3;

        /// WheelbaseReportIDs.command.
        public byte ReportId;
        public WheelbaseCommand Command;
        public WheelbaseCommandResult Result;
    }
}
