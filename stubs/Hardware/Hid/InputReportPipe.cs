// Part of the hardware stand-in (stubs/Hardware): the device's end of one handle that the program opened for reading.
// As the Windows HID driver does for each open handle, it buffers the device's input reports until they are read and
// drops new ones while the buffer is full.
namespace Hardware.Hid
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Threading;

    using Microsoft.Win32.SafeHandles;

    internal sealed class InputReportPipe
    {
        private const int BufferedReports = 32;

        private readonly BlockingCollection<byte[]> reports = new BlockingCollection<byte[]>(BufferedReports);
        private readonly SafeFileHandle writeEnd;

        internal InputReportPipe(SafeFileHandle writeEnd)
        {
            this.writeEnd = writeEnd;
            new Thread(Run) { IsBackground = true, Name = "HID input reports" }.Start();
        }

        /// <summary>
        /// Closed when the device closed it or the program closed its handle.
        /// </summary>
        internal bool Closed => reports.IsAddingCompleted;

        internal void Post(byte[] report)
        {
            try
            {
                reports.TryAdd(report);
            }
            catch (InvalidOperationException)
            {
                // Closed meanwhile.
            }
        }

        /// <summary>
        /// The reports already buffered are still delivered, then the program's reads end.
        /// </summary>
        internal void Close()
        {
            reports.CompleteAdding();
        }

        private void Run()
        {
            try
            {
                var stream = new FileStream(writeEnd, FileAccess.Write, 1);
                foreach (var report in reports.GetConsumingEnumerable())
                {
                    stream.Write(report, 0, report.Length);
                    stream.Flush();
                }
            }
            catch (IOException)
            {
                // The program closed its handle.
                reports.CompleteAdding();
            }

            writeEnd.Dispose();
        }
    }
}
