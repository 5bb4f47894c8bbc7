namespace QuavaVex.Services.DAO
{
    using System;
    using System.Collections.Concurrent;

    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Talks to one HID collection of a device: one report out, one report back. Queued actions run
    /// one at a time on the DAO's worker, so the device sees one command at a time.
    /// </summary>
    public class SafeFileHandleDAO : ISafeFileHandleDAO, IDisposable
    {
        protected const string NotImplementedMessage = "Devices: discovery, the DAO, the steering wheel and the hardware stand-in";

        public readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        protected readonly string USBPath;
        protected readonly SafeFileHandle writeHandle;
        protected readonly SafeFileHandle readHandle;

        public uint BufferSize { get; }

        public SafeFileHandleDAO(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize)
        {
            this.USBPath = USBPath;
            this.writeHandle = writeHandle;
            this.readHandle = readHandle;
            BufferSize = bufferSize;
        }

        /// <summary>
        /// Writes one report and reads the reply. On failure the reply's first byte is the
        /// CommunicationResult of the failure.
        /// </summary>
        public byte[] SendDataWithReturn(byte[] outBytes, int retries = 0)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public bool SendDataNoRead(byte[] outBytes, int retries = 0)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public byte[] ReadData()
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public virtual bool IsQueueEmptyAndTasksDone()
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public virtual void Dispose()
        {
            throw new NotImplementedException(NotImplementedMessage);
        }
    }
}
