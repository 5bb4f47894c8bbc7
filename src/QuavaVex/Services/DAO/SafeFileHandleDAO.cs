namespace QuavaVex.Services.DAO
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Threading;

    using Microsoft.Win32.SafeHandles;

    using QuavaVex.Services.USBHandler;

    /// <summary>
    /// Talks to one HID collection of a device: one report out, one report back. Queued actions run
    /// one at a time on the DAO's worker, so the device sees one command at a time.
    /// </summary>
    public class SafeFileHandleDAO : ISafeFileHandleDAO, IDisposable
    {
        /// <summary>
        /// How long a reply may take before the read counts as timed out.
        /// </summary>
        protected const int ReadTimeoutMs = 500;

        public readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        protected readonly string USBPath;
        protected readonly SafeFileHandle writeHandle;
        protected readonly SafeFileHandle readHandle;

        protected volatile bool disposed;

        private readonly object _sendLock = new object();
        private readonly AutoResetEvent _actionAdded = new AutoResetEvent(false);
        private readonly FileStream _writeStream;

        /// <summary>
        /// The reports read from the read handle. Adding is completed when the device is gone.
        /// </summary>
        private readonly BlockingCollection<byte[]> _replies = new BlockingCollection<byte[]>();

        private volatile bool _workerBusy;

        /// <summary>
        /// Set when the device closed the read handle's collection.
        /// </summary>
        private volatile bool _deviceGone;

        public uint BufferSize { get; }

        public SafeFileHandleDAO(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize)
        {
            this.USBPath = USBPath;
            this.writeHandle = writeHandle;
            this.readHandle = readHandle;
            BufferSize = bufferSize;

            if (writeHandle != null && !writeHandle.IsInvalid)
                _writeStream = new FileStream(writeHandle, FileAccess.Write, 1);

            if (readHandle != null && !readHandle.IsInvalid)
                new Thread(ReadReplies) { IsBackground = true, Name = "DAO replies " + USBPath }.Start();
            else
                _replies.CompleteAdding();

            new Thread(RunQueuedActions) { IsBackground = true, Name = "DAO " + USBPath }.Start();
        }

        /// <summary>
        /// Writes one report and reads the reply, trying again up to retries times. The reply is the
        /// device's report, whose first byte is its report id; on failure the first byte is the
        /// CommunicationResult of the failure and the rest is zero. Never null.
        /// </summary>
        public byte[] SendDataWithReturn(byte[] outBytes, int retries = 0)
        {
            lock (_sendLock)
            {
                var result = CommunicationResult.ErrorUnknown;
                for (int attempt = 0; attempt <= retries; attempt++)
                {
                    // A reply that came after its read timed out belongs to no command.
                    while (_replies.TryTake(out _))
                    {
                    }

                    result = Write(outBytes);
                    if (result == CommunicationResult.Success)
                    {
                        var reply = ReadReply();
                        if (reply != null)
                            return reply;
                        result = _replies.IsCompleted ? CommunicationResult.ErrorNotAttached : CommunicationResult.TimeoutReceive;
                    }

                    if (result == CommunicationResult.ErrorNotAttached)
                        break;
                }

                return FailureBuffer(result);
            }
        }

        public bool SendDataNoRead(byte[] outBytes, int retries = 0)
        {
            lock (_sendLock)
            {
                for (int attempt = 0; attempt <= retries; attempt++)
                {
                    var result = Write(outBytes);
                    if (result == CommunicationResult.Success)
                        return true;
                    if (result == CommunicationResult.ErrorNotAttached)
                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the next report the device sends, as SendDataWithReturn does.
        /// </summary>
        public byte[] ReadData()
        {
            lock (_sendLock)
            {
                return ReadReply() ?? FailureBuffer(_replies.IsCompleted ? CommunicationResult.ErrorNotAttached : CommunicationResult.TimeoutReceive);
            }
        }

        public virtual bool IsQueueEmptyAndTasksDone()
        {
            return queue.IsEmpty && !_workerBusy;
        }

        /// <summary>
        /// Closes the handles and stops the worker. Pending actions are dropped, later ones are
        /// ignored and sends fail as not attached.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed)
                return;

            disposed = true;
            queue.Clear();
            _actionAdded.Set();
            lock (_sendLock)
            {
                _writeStream?.Dispose();
                writeHandle?.Dispose();
                readHandle?.Dispose();
            }
        }

        /// <summary>
        /// Wakes the worker for an action added to a queue.
        /// </summary>
        protected void SignalActionAdded()
        {
            _actionAdded.Set();
        }

        /// <summary>
        /// The next action to run, in the order the actions were queued.
        /// </summary>
        protected virtual bool TryTakeNextAction(out Action action)
        {
            return queue.TryDequeue(out action);
        }

        /// <summary>
        /// A buffer of BufferSize bytes whose first byte is the result.
        /// </summary>
        protected byte[] FailureBuffer(CommunicationResult result)
        {
            var buffer = new byte[BufferSize];
            buffer[0] = (byte)result;
            return buffer;
        }

        /// <summary>
        /// Fills the buffer from the stream; false when the stream ended first.
        /// </summary>
        protected static bool ReadReport(Stream stream, byte[] report)
        {
            for (int read = 0, count; read < report.Length; read += count)
            {
                if ((count = stream.Read(report, read, report.Length - read)) == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A handle that the device can no longer be reached through: closed, or the device is gone
        /// (ERROR_INVALID_HANDLE, ERROR_DEVICE_NOT_CONNECTED).
        /// </summary>
        protected static bool IsNotAttached(Exception e)
        {
            var win32Error = (Win32Errors)(e.HResult & 0xFFFF);
            return e is ObjectDisposedException || win32Error == Win32Errors.ERROR_INVALID_HANDLE || win32Error == Win32Errors.ERROR_DEVICE_NOT_CONNECTED;
        }

        private CommunicationResult Write(byte[] outBytes)
        {
            if (disposed || _deviceGone || _writeStream == null)
                return CommunicationResult.ErrorNotAttached;

            // An output report is always the collection's full report length.
            var report = new byte[BufferSize];
            Array.Copy(outBytes, report, Math.Min(outBytes.Length, report.Length));
            try
            {
                _writeStream.Write(report, 0, report.Length);
                _writeStream.Flush();
                return CommunicationResult.Success;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                return IsNotAttached(e) ? CommunicationResult.ErrorNotAttached : CommunicationResult.ErrorSend;
            }
        }

        private byte[] ReadReply()
        {
            return !disposed && _replies.TryTake(out var reply, ReadTimeoutMs) ? reply : null;
        }

        private void ReadReplies()
        {
            try
            {
                using (var stream = new FileStream(readHandle, FileAccess.Read, 1))
                {
                    var report = new byte[BufferSize];
                    while (!disposed && ReadReport(stream, report))
                    {
                        _replies.Add((byte[])report.Clone());
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The handle was closed.
            }

            _deviceGone = true;
            _replies.CompleteAdding();
        }

        private void RunQueuedActions()
        {
            while (!disposed)
            {
                // Busy is set before the action is taken, so the queue never looks empty and idle
                // while an action is on its way to run.
                _workerBusy = true;
                if (!TryTakeNextAction(out var action))
                {
                    _workerBusy = false;
                    // Actions put straight on the queue wake no one: look again after a while.
                    _actionAdded.WaitOne(5);
                    continue;
                }

                try
                {
                    action();
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }

                _workerBusy = false;
            }

            _workerBusy = false;
        }
    }
}
