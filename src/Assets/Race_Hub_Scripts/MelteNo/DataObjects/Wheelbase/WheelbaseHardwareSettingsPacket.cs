namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Every hardware setting of the wheelbase, at the index of its WheelbaseHardwareSettings address.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseHardwareSettingsPacket
    {
        public const int Count = 8;

        public fixed uint Values[Count];
    }
}
