// Part of the hardware stand-in (stubs/Hardware): one USB HID device plugged into the stand-in's HID stack. Each of its
// top-level collections is a Windows HID interface with its own path; a handle opened on a path is an OS pipe to the
// device: the program writes output reports into it, or reads the input reports the device sends on that collection.
// Reports have the device's report length, byte 0 being the report id.
namespace Hardware.Hid
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Microsoft.Win32.SafeHandles;

    public abstract class SimulatedHidDevice
    {
        private readonly Dictionary<int, List<InputReportPipe>> inputPipes = new Dictionary<int, List<InputReportPipe>>();
        private int commandWriters;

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
