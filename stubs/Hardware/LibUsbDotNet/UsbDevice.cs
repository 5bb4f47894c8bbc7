// Stands in for LibUsbDotNet's UsbDevice (libusb device access): only the list of present USB devices.
namespace LibUsbDotNet
{
    using LibUsbDotNet.Main;

    public abstract class UsbDevice
    {
        /// <summary>
        /// The USB devices present now, as a new list on each call.
        /// </summary>
        public static UsbRegDeviceList AllDevices => UsbRegDeviceList.Present();
    }
}
