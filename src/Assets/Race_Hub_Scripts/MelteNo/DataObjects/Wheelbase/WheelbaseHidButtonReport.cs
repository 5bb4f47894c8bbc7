namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The wheelbase's HID joystick input report.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseHidButtonReport
    {
        /// Steering axis, 0 to 0xFFFF with the center at 0x8000.
        public ushort X;
    }
}
