namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The part of the wheelbase's status reply that the app uses.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseStatusReplyPacket
    {
        /// Bits as in WheelbaseSimucubeStatusBits.
        public uint simucubeStatusBits;
        /// Bits as in WheelbaseMotorFaultBits.
        public uint motorfaults;
        /// Bits as in WheelbaseSMPFaults.
        public uint driveStatus;
        /// The temperature sensor behind a thermal fault; 0 = no motor fault.
        public uint motorFaultLocationID;
        /// A WheelbaseSystemStatus.
        public byte SimuCubeStatus;
        /// Wheel position, 16-bit two's complement.
        public ushort actualAngle;
        public byte activeProfileIndex;
        public ushort defaultProfileIndex;
        public byte numberofprofiles;
    }
}
