namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The status reply of Calvelin's own part of the wheelbase firmware: its version.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseCalvelin_StatusReplyPacket
    {
        public byte firmwareVersionMajor;
        public byte firmwareVersionMinor;
        public byte firmwareVersionBuild;
    }
}
