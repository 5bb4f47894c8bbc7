namespace Assets.Race_Hub_Scripts.Services.Wheelbase
{
    using System;
    using System.Collections.Concurrent;

    using Assets.Race_Hub_Scripts.MelteNo;
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;

    using QuavaVex.Services.DAO;

    /// <summary>
    /// The wheelbase protocol. The ...WithAction methods queue their command on the DAO; the replies update
    /// the wheelbase (status, profiles, hardware settings, input, LEDs, firmware version).
    /// </summary>
    public class WheelbaseCommunicationService
    {
        private readonly SafeFileHandleDAOExtended DAO;
        private readonly RenroTorWheelbase _wheelbase;
        /// Shared with the wheelbase: the hardware settings read from and sent to the device.
        private readonly ConcurrentDictionary<WheelbaseHardwareSettings, uint> _hardwareSettings;

        public WheelbaseCommunicationService(SafeFileHandleDAOExtended dao, RenroTorWheelbase wheelbase, ConcurrentDictionary<WheelbaseHardwareSettings, uint> hardwareSettings)
        {
            DAO = dao;
            _wheelbase = wheelbase;
            _hardwareSettings = hardwareSettings;
        }

        /// <summary>
        /// useReplacementQueue keeps only the newest of the pending requests.
        /// </summary>
        public void RequestStatusUpdateWithAction(int retries, bool useReplacementQueue)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void RequestCalvelinStatusUpdateWithAction(int retries)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void GetAllProfilesWithAction()
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void GetHardwareSettingsWithAction()
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        /// <summary>
        /// useReplacementQueue keeps only the newest of the pending reads.
        /// </summary>
        public void ReadHidInputWithAction(bool useReplacementQueue)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void GetAllLedsWithAction()
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        /// <summary>
        /// useReplacementQueue keeps only the newest of the pending colours.
        /// </summary>
        public void SetAllLedsWithAction(UnityEngine.Color color, bool useReplacementQueue)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        /// <summary>
        /// Sends the profile at the index to the device's slot of that index; includeByteStore also sends
        /// its extra data (guid).
        /// </summary>
        public void SendProfileWithAction(int profileIndex, bool includeByteStore = false)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void AddProfileWithAction(WheelbaseProfile profile)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void DeleteProfileWithAction(int profileIndex)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void SetActiveProfileWithAction(int profileIndex)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void SetDefaultProfileWithAction(int profileIndex)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        /// <summary>
        /// Asks the device to save its settings to flash; callback runs once it has.
        /// </summary>
        public void RequestSettingsSaveWithAction(Action callback, int retries)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void SendUsbCommandWithAction(WheelbaseUsbCommand command)
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void SendAllHardwareSettingsWithAction()
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        /// <summary>
        /// Unlocks high torque mode with RenroTorWheelbase.ActivateHighTorqueModeChallengeValue.
        /// </summary>
        public void ActivateHighTorqueWithAction()
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        public void DisableHighTorqueModeWithAction()
        {
            throw new NotImplementedException("Wheelbase and pedals");
        }

        /// <summary>
        /// Sent at once, not queued: the device then leaves and comes back as its DFU id.
        /// </summary>
        public void EnterBootloaderDirectly()
        {
            throw new NotImplementedException("Software and firmware updates");
        }
    }
}
