// Stands in for LibUsbDfu.Device: a USB device in DFU mode, opened for flashing. The device is a simulated device in
// DFU mode: a download writes each segment into its flash block by block, reporting progress, and manifesting makes it
// run the new image (see Hardware.Hid.SimulatedHidDevice).
namespace LibUsbDfu
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using DeviceProgramming.Memory;

    using Hardware.Hid;

    using LibUsbDotNet.Main;

    public class Device : IDisposable
    {
        /// <summary>
        /// Bytes sent in one DFU download request, and the time the device takes to write them.
        /// </summary>
        private const int TransferSize = 64;
        private const int BlockWriteMs = 20;

        private readonly SimulatedHidDevice device;
        private readonly (int Vid, int Pid) ids;
        private bool closed;

        public event EventHandler<ProgressChangedEventArgs> DownloadProgressChanged;

        /// <summary>
        /// Read from the device: throws once it left DFU mode or was closed.
        /// </summary>
        public FunctionalDescriptor DfuDescriptor
        {
            get
            {
                CheckOpen();
                return new FunctionalDescriptor();
            }
        }

        private Device(SimulatedHidDevice device, (int Vid, int Pid) ids)
        {
            this.device = device;
            this.ids = ids;
        }

        /// <summary>
        /// Opens the first device of the list with the given ids; throws when none has them.
        /// </summary>
        public static Device OpenFirst(UsbRegDeviceList devices, int vid, int pid)
        {
            foreach (var registry in devices)
            {
                if (registry.Vid == vid && registry.Pid == pid && registry.Device != null)
                {
                    return new Device(registry.Device, (vid, pid));
                }
            }

            throw new ArgumentException($"No DFU device {vid:X4}:{pid:X4} found.");
        }

        /// <summary>
        /// Writes every segment at its start address; progress in percent of all bytes, from 0 to 100.
        /// </summary>
        public void DownloadFirmware(RawMemory memory)
        {
            long total = memory.Segments.Sum(segment => (long)segment.Data.Length), written = 0;
            OnProgress(0);
            foreach (var segment in memory.Segments)
            {
                for (int offset = 0; offset < segment.Data.Length; offset += TransferSize)
                {
                    CheckOpen();
                    var block = segment.Data.Skip(offset).Take(TransferSize).ToArray();
                    device.WriteFlash(segment.StartAddress + (ulong)offset, block);
                    Thread.Sleep(BlockWriteMs);
                    written += block.Length;
                    OnProgress((int)(written * 100 / total));
                }
            }
        }

        public void Manifest()
        {
            CheckOpen();
            device.Manifest();
        }

        public void Close()
        {
            closed = true;
        }

        public void Dispose()
        {
            Close();
        }

        private void CheckOpen()
        {
            if (closed || device.DfuIds != ids)
                throw new IOException($"The DFU device {ids.Vid:X4}:{ids.Pid:X4} is closed or gone.");
        }

        private void OnProgress(int percent)
        {
            DownloadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percent, null));
        }
    }
}
