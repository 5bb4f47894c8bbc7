// Stands in for LibUsbDotNet.Main.UsbRegDeviceList: the list of present USB devices. Plugging DFU devices in
// comes with the simulated devices.
namespace LibUsbDotNet.Main
{
    using System.Collections.Generic;

    public class UsbRegDeviceList : List<UsbRegistry>
    {
    }
}
