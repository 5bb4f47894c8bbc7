namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Gamepad collection 4: absolute encoder 2, the two switches and the hat nibble.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid3
    {
        public byte id;
        public uint buttons;
        public byte hats;
    }
}
