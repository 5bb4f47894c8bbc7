namespace QuavaVex.Services.DAO
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Microsoft.Win32.SafeHandles;

    using QuavaVex.MelteNo.Devices;
    using QuavaVex.MelteNo.Devices.Wheel;
    using QuavaVex.Services.Analog.Enums;
    using QuavaVex.Services.USBHandler;

    /// <summary>
    /// The DAO of the wheel and the wheelbase. Besides the queue it keeps at most one pending action
    /// per UniqueReplacementQueueCommand, a newer one replacing the older, and it runs the gamepad
    /// reader threads.
    /// </summary>
    public class SafeFileHandleDAOExtended : SafeFileHandleDAO
    {
        /// <summary>
        /// Reports of another id that a gamepad read skips before it gives up.
        /// </summary>
        private const int GamepadReadRetries = 5;

        /// <summary>
        /// Pause after a failed gamepad read, so a reader loop does not spin.
        /// </summary>
        private const int GamepadReadErrorSleepMs = 20;

        public readonly ConcurrentDictionary<UniqueReplacementQueueCommand, Action> _uniqueReplacementQueue = new ConcurrentDictionary<UniqueReplacementQueueCommand, Action>();

        protected readonly RenroTorDevice device;

        private readonly ConcurrentDictionary<SafeFileHandle, FileStream> _gamepadStreams = new ConcurrentDictionary<SafeFileHandle, FileStream>();

        /// <summary>
        /// Queued and replacement actions take turns, so neither kind waits for the other to run dry.
        /// </summary>
        private bool _replacementTurn;

        public SafeFileHandleDAOExtended(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint reportId, RenroTorDevice device, uint bufferSize)
            : base(USBPath, writeHandle, readHandle, bufferSize)
        {
            this.device = device;
        }

        public void AddToQueue(Action action)
        {
            if (disposed)
                return;

            queue.Enqueue(action);
            SignalActionAdded();
        }

        /// <summary>
        /// A pending action under the same command is replaced; its place in the queue does not count.
        /// </summary>
        public void AddToUniqueReplacementQueue(UniqueReplacementQueueCommand command, Action action)
        {
            if (disposed)
                return;

            _uniqueReplacementQueue[command] = action;
            SignalActionAdded();
        }

        /// <summary>
        /// Sends on the given collection: its number is the report id, the output report's first byte.
        /// </summary>
        public byte[] SendDataWithReturn(byte[] outBytes, DeviceCollection collection, uint retries)
        {
            var report = (byte[])outBytes.Clone();
            report[0] = (byte)collection;
            return SendDataWithReturn(report, (int)retries);
        }

        public override bool IsQueueEmptyAndTasksDone()
        {
            return _uniqueReplacementQueue.IsEmpty && base.IsQueueEmptyAndTasksDone();
        }

        /// <summary>
        /// Blocks until both queues are empty and the running action has ended. Never call it from
        /// a queued action.
        /// </summary>
        public void WaitForQueueToEmptyAndTasksToFinish()
        {
            while (!disposed && !IsQueueEmptyAndTasksDone())
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs the loop on a background thread of its own; an exception ends the loop and is logged.
        /// </summary>
        public void CreateGamepadCollectionThread(Action loop)
        {
            new Thread(() =>
            {
                try
                {
                    loop();
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }
            }) { IsBackground = true, Name = "Gamepad " + USBPath }.Start();
        }

        /// <summary>
        /// Reads one input report from a gamepad collection, skipping a few reports of other ids. The
        /// result is the report id followed by the report (which starts with its id again). A failed
        /// read gives, after a short pause, a buffer whose first byte is the CommunicationResult (none
        /// is a gamepad report id); a read ends when the device closes the collection.
        /// </summary>
        public byte[] ReadDataWithLoopAndRetries(SteeringWheelReportId reportId, SafeFileHandle gamepadHandle)
        {
            var result = CommunicationResult.ErrorUnknown;
            try
            {
                var stream = _gamepadStreams.GetOrAdd(gamepadHandle, handle => new FileStream(handle, FileAccess.Read, 1));
                var report = new byte[BufferSize];
                for (int attempt = 0; !disposed && attempt <= GamepadReadRetries; attempt++)
                {
                    if (!ReadReport(stream, report))
                    {
                        result = CommunicationResult.ErrorNotAttached;
                        break;
                    }

                    if (report[0] == (byte)reportId)
                        return new[] { (byte)reportId }.Concat(report).ToArray();
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                result = IsNotAttached(e) ? CommunicationResult.ErrorNotAttached : CommunicationResult.ErrorException;
            }

            Thread.Sleep(GamepadReadErrorSleepMs);
            return FailureBuffer(result);
        }

        /// <summary>
        /// Also closes the device's gamepad handles; the reader threads end with the device's loops.
        /// </summary>
        public override void Dispose()
        {
            _uniqueReplacementQueue.Clear();
            base.Dispose();
            foreach (var handle in device.GamepadCollectionHandles?.Values ?? Enumerable.Empty<SafeFileHandle>())
            {
                handle?.Dispose();
            }
        }

        protected override bool TryTakeNextAction(out Action action)
        {
            _replacementTurn = !_replacementTurn;
            return _replacementTurn
                ? TryTakeReplacementAction(out action) || base.TryTakeNextAction(out action)
                : base.TryTakeNextAction(out action) || TryTakeReplacementAction(out action);
        }

        private bool TryTakeReplacementAction(out Action action)
        {
            foreach (var command in _uniqueReplacementQueue.Keys.OrderBy(key => key))
            {
                if (_uniqueReplacementQueue.TryRemove(command, out action))
                    return true;
            }

            action = null;
            return false;
        }
    }
}
