// Stands in for LibUsbDotNet's UsbDevice (libusb device access): only the list of present USB devices.
namespace LibUsbDotNet
{
    using LibUsbDotNet.Main;

    public abstract class UsbDevice
    {
        /// <summary>
        /// The USB devices present now, as a new list on each call: none, as no simulated device
        /// enters DFU mode yet.
        /// </summary>
        public static UsbRegDeviceList AllDevices => new UsbRegDeviceList();
    }
}
