namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// One priority of an LED: which sim data slot drives it, its limits and colours.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LED_CONTROL_DEPENDENCY_TYPE
    {
        public byte DependencyIndex;
        public ushort BlinkValue;
        public ushort ActiveValue;
        public ushort BlinkTimeOut;
        public COLOR_LED_STRUCT_TYPE BlinkActive;
        public COLOR_LED_STRUCT_TYPE Active;
    }
}
