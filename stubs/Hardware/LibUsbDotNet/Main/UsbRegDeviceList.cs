// Stands in for LibUsbDotNet.Main.UsbRegDeviceList: the list of present USB devices.
namespace LibUsbDotNet.Main
{
    using System.Collections.Generic;

    public class UsbRegDeviceList : List<UsbRegistry>
    {
    }
}
