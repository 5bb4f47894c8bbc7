// Stands in for LibUsbDfu.Device: a USB device in DFU mode, opened for flashing. The flashing itself comes
// with the simulated devices.
namespace LibUsbDfu
{
    using System;
    using System.ComponentModel;

    using DeviceProgramming.Memory;

    using LibUsbDotNet.Main;

    public class Device : IDisposable
    {
        public event EventHandler<ProgressChangedEventArgs> DownloadProgressChanged;

        public FunctionalDescriptor DfuDescriptor { get; } = new FunctionalDescriptor();

        private Device()
        {
        }

        /// <summary>
        /// Opens the first device of the list with the given ids; throws when none has them.
        /// </summary>
        public static Device OpenFirst(UsbRegDeviceList devices, int vid, int pid)
        {
            foreach (var registry in devices)
            {
                if (registry.Vid == vid && registry.Pid == pid)
                {
                    return new Device();
                }
            }

            throw new ArgumentException($"No DFU device {vid:X4}:{pid:X4} found.");
        }

        public void DownloadFirmware(RawMemory memory)
        {
            throw new NotImplementedException("Software and firmware updates");
        }

        public void Manifest()
        {
            throw new NotImplementedException("Software and firmware updates");
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }
}
