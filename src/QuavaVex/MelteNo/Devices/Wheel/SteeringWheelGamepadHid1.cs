namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Gamepad collection 1: buttons, incremental encoders and the two clutch axes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid1
    {
        public byte id;
        public uint buttons;
        public ushort analogX;
        public ushort analogY;
    }
}
