// Stands in for LibUsbDotNet's UsbDevice (libusb device access): only the list of present USB devices, which are the
// simulated devices in DFU mode (see Hardware.Hid.SimulatedHidDevice).
namespace LibUsbDotNet
{
    using System.Linq;

    using Hardware.Hid;

    using LibUsbDotNet.Main;

    public abstract class UsbDevice
    {
        /// <summary>
        /// The USB devices present now, as a new list on each call.
        /// </summary>
        public static UsbRegDeviceList AllDevices
        {
            get
            {
                var list = new UsbRegDeviceList();
                list.AddRange(HidStack.InDfuMode().Select(device => new UsbRegistry(device.DfuIds.Value.Vid, device.DfuIds.Value.Pid) { Device = device }));
                return list;
            }
        }
    }
}
