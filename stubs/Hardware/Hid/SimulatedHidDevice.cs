// Part of the hardware stand-in (stubs/Hardware): one USB HID device plugged into the stand-in's HID stack. Each of its
// top-level collections is a Windows HID interface with its own path; a handle opened on a path is an OS pipe to the
// device: the program writes output reports into it, or reads the input reports the device sends on that collection.
// Reports have the device's report length, byte 0 being the report id.
// Its bootloader: the device's bootloader command calls EnterBootloader with the device's own DFU ids; the device
// then leaves the HID list and, once re-enumerated, is in the USB list (LibUsbDotNet.UsbDevice.AllDevices) under
// those ids. A DFU download (LibUsbDfu.Device) writes the image into its flash at the segment's address; manifesting
// reboots it into HID mode under its own ids, running the image at FirmwareAddress and reporting its version.
namespace Hardware.Hid
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Win32.SafeHandles;

    public abstract class SimulatedHidDevice
    {
        private const int ReenumerationMs = 500;

        private readonly Dictionary<int, List<InputReportPipe>> inputPipes = new Dictionary<int, List<InputReportPipe>>();
        private int commandWriters;
        private (int Vid, int Pid)? dfuIds;

        /// <summary>
        /// Kept across reboots: a rebooted device takes it over.
        /// </summary>
        public FlashMemory Flash { get; private set; } = new FlashMemory();

        /// <summary>
        /// The USB ids the device shows in DFU mode, or null while it is not in DFU mode.
        /// </summary>
        public (int Vid, int Pid)? DfuIds { get { lock (this) return dfuIds; } }

        /// <summary>
        /// Where the device's firmware image starts in its flash.
        /// </summary>
        protected virtual ulong FirmwareAddress => 0;

        /// <summary>
        /// The version of the firmware the device runs: that of the image in its flash, or null while it runs the
        /// firmware it left the factory with.
        /// </summary>
        protected string FlashedFirmwareVersion => Flash.ImageVersion(FirmwareAddress);

        /// <summary>
        /// The factory version given, that of the flashed image, or 0.0.0 for an image without a version.
        /// </summary>
        protected System.Version RunningFirmwareVersion(System.Version factoryVersion)
        {
            if (FlashedFirmwareVersion == null)
                return factoryVersion;
            return System.Version.TryParse(FlashedFirmwareVersion, out var version) ? new System.Version(version.Major, version.Minor, System.Math.Max(0, version.Build)) : new System.Version(0, 0, 0);
        }

        /// <summary>
        /// For the state line: plugged in, in DFU mode (with its DFU ids) or unplugged.
        /// </summary>
        protected string Presence => PluggedIn ? "plugged in" : DfuIds is (int, int) ids ? $"in DFU mode as {ids.Vid:X4}:{ids.Pid:X4}" : "unplugged";

        /// <summary>
        /// The name the console and the start's arguments use ("wheel").
        /// </summary>
        public abstract string Name { get; }

        public bool PluggedIn { get; internal set; }

        /// <summary>
        /// The USB ids as Windows writes them in a HID path, e.g. "vid_2433&amp;pid_f200&amp;rev_0200".
        /// </summary>
        protected abstract string HardwareId { get; }

        protected abstract int[] Collections { get; }

        /// <summary>
        /// The collection that takes commands and answers them.
        /// </summary>
        protected abstract int CommandCollection { get; }

        protected abstract int ReportLength { get; }

        /// <summary>
        /// Set by the stack when the device is plugged in; a new one each time, as on another USB port.
        /// </summary>
        internal string InstanceId { get; set; }

        /// <summary>
        /// The Windows path of each collection, in the order of Collections.
        /// </summary>
        public IEnumerable<string> InterfacePaths => Collections.Select(InterfacePath);

        /// <summary>
        /// Answers a console line given after the device's name; the words follow the name.
        /// </summary>
        public abstract string Console(IList<string> words);

        /// <summary>
        /// Called with the device locked, on the thread that reads the handle the report was written to.
        /// </summary>
        protected abstract void OnOutputReport(int collection, byte[] report);

        internal SafeFileHandle Open(string path, bool forWriting)
        {
            var collection = Collections.FirstOrDefault(c => string.Equals(InterfacePath(c), path, System.StringComparison.OrdinalIgnoreCase));
            if (collection == 0)
                return null;

            OsPipe.Create(out var readEnd, out var writeEnd);
            lock (this)
            {
                if (forWriting)
                {
                    if (collection == CommandCollection)
                        commandWriters++;
                    new Thread(() => ReadOutputReports(collection, readEnd)) { IsBackground = true, Name = "HID output reports" }.Start();
                    return writeEnd;
                }

                if (!inputPipes.TryGetValue(collection, out var pipes))
                    inputPipes[collection] = pipes = new List<InputReportPipe>();
                pipes.Add(new InputReportPipe(writeEnd));
                return readEnd;
            }
        }

        /// <summary>
        /// Sends an input report to every handle open on the collection, padded to the report length.
        /// </summary>
        protected void SendInputReport(int collection, byte[] report)
        {
            var padded = new byte[ReportLength];
            System.Array.Copy(report, padded, System.Math.Min(report.Length, ReportLength));
            lock (this)
            {
                if (!inputPipes.TryGetValue(collection, out var pipes))
                    return;
                pipes.RemoveAll(pipe => pipe.Closed);
                pipes.ForEach(pipe => pipe.Post(padded));
            }
        }

        /// <summary>
        /// The device leaves the HID list: its input reports end at once, so the program's reads end. The command
        /// collection answers until the program closes its handles, so the commands the program sends on letting go of
        /// the device still reach it.
        /// </summary>
        internal void Unplugged()
        {
            lock (this)
            {
                PluggedIn = false;
                foreach (var pipes in inputPipes.Where(pair => pair.Key != CommandCollection || commandWriters == 0))
                    pipes.Value.ForEach(pipe => pipe.Close());
            }
        }

        /// <summary>
        /// The bootloader starts: the device leaves the HID list at once and is in DFU mode under the ids given once
        /// it re-enumerated.
        /// </summary>
        protected void EnterBootloader(int vid, int pid)
        {
            Task.Run(() =>
            {
                HidStack.Unplug(Name);
                Thread.Sleep(ReenumerationMs);
                lock (this)
                    dfuIds = (vid, pid);
            });
        }

        /// <summary>
        /// The end of a DFU download: by default the device reboots into HID mode (see Rebooted).
        /// </summary>
        protected virtual void OnManifest()
        {
            HidStack.Reenumerate(this, Rebooted(), ReenumerationMs);
        }

        /// <summary>
        /// The device as it powers on again: a new one of its kind (public parameterless constructor) with this one's
        /// flash.
        /// </summary>
        protected virtual SimulatedHidDevice Rebooted()
        {
            var device = (SimulatedHidDevice)System.Activator.CreateInstance(GetType());
            device.Flash = Flash;
            return device;
        }

        internal void WriteFlash(ulong address, byte[] data)
        {
            if (DfuIds == null)
                throw new IOException(Name + " is not in DFU mode");
            Flash.Write(address, data);
        }

        internal void Manifest()
        {
            if (DfuIds == null)
                throw new IOException(Name + " is not in DFU mode");
            OnManifest();
        }

        /// <summary>
        /// Unplugged, or rebooted: false when it was not in DFU mode.
        /// </summary>
        internal bool LeaveDfuMode()
        {
            lock (this)
            {
                var wasInDfuMode = dfuIds != null;
                dfuIds = null;
                return wasInDfuMode;
            }
        }

        private string InterfacePath(int collection)
        {
            var index = System.Array.IndexOf(Collections, collection);
            return $@"\\?\hid#{HardwareId}&col{collection:x2}#{InstanceId}&{index:x4}#{{{HidStack.HidInterfaceGuid}}}";
        }

        private void ReadOutputReports(int collection, SafeFileHandle readEnd)
        {
            var stream = new FileStream(readEnd, FileAccess.Read, 1);
            var report = new byte[ReportLength];
            while (ReadReport(stream, report))
            {
                lock (this)
                {
                    try
                    {
                        OnOutputReport(collection, (byte[])report.Clone());
                    }
                    catch (System.IndexOutOfRangeException)
                    {
                        // A command with an index the device does not have goes unanswered.
                    }
                }
            }

            readEnd.Dispose();
            lock (this)
            {
                if (collection == CommandCollection && --commandWriters == 0 && !PluggedIn && inputPipes.TryGetValue(collection, out var pipes))
                    pipes.ForEach(pipe => pipe.Close());
            }
        }

        private static bool ReadReport(Stream stream, byte[] report)
        {
            try
            {
                for (int read = 0, count; read < report.Length; read += count)
                {
                    if ((count = stream.Read(report, read, report.Length - read)) == 0)
                        return false;
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
