namespace QuavaVex.Services.DAO
{
    using System;
    using System.Collections.Concurrent;

    using Microsoft.Win32.SafeHandles;

    using QuavaVex.MelteNo.Devices;
    using QuavaVex.MelteNo.Devices.Wheel;
    using QuavaVex.Services.Analog.Enums;

    /// <summary>
    /// The DAO of the wheel and the wheelbase. Besides the queue it keeps at most one pending action
    /// per UniqueReplacementQueueCommand, a newer one replacing the older, and it runs the gamepad
    /// reader threads.
    /// </summary>
    public class SafeFileHandleDAOExtended : SafeFileHandleDAO
    {
        public readonly ConcurrentDictionary<UniqueReplacementQueueCommand, Action> _uniqueReplacementQueue = new ConcurrentDictionary<UniqueReplacementQueueCommand, Action>();

        protected readonly uint reportId;
        protected readonly RenroTorDevice device;

        public SafeFileHandleDAOExtended(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint reportId, RenroTorDevice device, uint bufferSize)
            : base(USBPath, writeHandle, readHandle, bufferSize)
        {
            this.reportId = reportId;
            this.device = device;
        }

        public void AddToQueue(Action action)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public void AddToUniqueReplacementQueue(UniqueReplacementQueueCommand command, Action action)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public byte[] SendDataWithReturn(byte[] outBytes, DeviceCollection collection, uint retries)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// Blocks until both queues are empty and the running action has ended. Never call it from
        /// a queued action.
        /// </summary>
        public void WaitForQueueToEmptyAndTasksToFinish()
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public void CreateGamepadCollectionThread(Action loop)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        /// <summary>
        /// Reads one input report from a gamepad collection. A failed read gives a buffer whose
        /// first byte is not the report id.
        /// </summary>
        public byte[] ReadDataWithLoopAndRetries(SteeringWheelReportId reportId, SafeFileHandle gamepadHandle)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }
    }
}
