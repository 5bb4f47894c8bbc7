namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Gamepad collection 3: absolute encoders 0 and 1 and the clutch paddle buttons.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid2
    {
        public byte id;
        public uint buttons;
    }
}
