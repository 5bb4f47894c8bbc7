namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseHighTorquePacket
    {
        /// Any other value than RenroTorWheelbase.ActivateHighTorqueModeChallengeValue is refused.
        public ushort ChallengeValue;
    }
}
