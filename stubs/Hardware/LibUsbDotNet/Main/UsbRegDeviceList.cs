// Stands in for LibUsbDotNet.Main.UsbRegDeviceList: the list of present USB devices. Plugging DFU devices in
// comes with the simulated devices.
namespace LibUsbDotNet.Main
{
    using System.Collections.Generic;

    public class UsbRegDeviceList : List<UsbRegistry>
    {
        private static readonly List<UsbRegistry> present = new List<UsbRegistry>();

        internal static UsbRegDeviceList Present()
        {
            var list = new UsbRegDeviceList();
            lock (present)
            {
                list.AddRange(present);
            }

            return list;
        }
    }
}
