// Stands in for LibUsbDotNet.Main.UsbRegistry: one present USB device, known by its vendor and product id.
namespace LibUsbDotNet.Main
{
    using Hardware.Hid;

    public class UsbRegistry
    {
        public int Vid { get; }

        public int Pid { get; }

        /// <summary>
        /// The simulated device behind the entry.
        /// </summary>
        internal SimulatedHidDevice Device { get; set; }

        public UsbRegistry(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }
    }
}
