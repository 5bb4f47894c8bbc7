namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The one-gamepad layout: the three collections in one report.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHidSingle
    {
        public byte id;
        public uint buttons;
        public ushort analogX;
        public ushort analogY;
        public uint buttons3;
        public uint buttons4;
        public byte hats;
    }
}
