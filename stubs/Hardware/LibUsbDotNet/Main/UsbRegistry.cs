// Stands in for LibUsbDotNet.Main.UsbRegistry: one present USB device, known by its vendor and product id.
namespace LibUsbDotNet.Main
{
    public class UsbRegistry
    {
        public int Vid { get; }

        public int Pid { get; }

        public UsbRegistry(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }
    }
}
