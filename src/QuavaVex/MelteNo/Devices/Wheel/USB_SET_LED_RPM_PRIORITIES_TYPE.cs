namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Priorities of one shift light.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_RPM_PRIORITIES_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte LedIndex;
        /// <summary>
        /// This has the same header and index as the flag priorities, but no colour before the
        /// three priorities.
        /// </summary>
        public LED_CONTROL_DEPENDENCY_TYPE priority1;
        public LED_CONTROL_DEPENDENCY_TYPE priority2;
        public LED_CONTROL_DEPENDENCY_TYPE priority3;
    }
}
