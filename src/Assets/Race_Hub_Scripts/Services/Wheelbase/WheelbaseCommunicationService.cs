namespace Assets.Race_Hub_Scripts.Services.Wheelbase
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Text;

    using Assets.Race_Hub_Scripts.MelteNo;
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
    using Assets.Race_Hub_Scripts.MelteNo.Devices.Wheelbase;

    using QuavaVex.MelteNo.Devices.Wheel;
    using QuavaVex.Services.DAO;
    using QuavaVex.Services.USBHandler;

    /// <summary>
    /// The wheelbase protocol. The ...WithAction methods queue their command on the DAO; the replies update
    /// the wheelbase (status, profiles, hardware settings, input, LEDs, firmware version). Every command is one
    /// report: WheelbaseCommandHeader, then the command's payload struct; the reply has the same header, its
    /// result, and the command's reply struct (see WheelbaseCommand). A command that changes the device is
    /// followed by a status request, so the unsaved-settings bit and the active profile follow at once.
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
            Queue(useReplacementQueue ? UniqueReplacementQueueCommand.GetStatus : (UniqueReplacementQueueCommand?)null, () => RequestStatus(retries));
        }

        public void RequestCalvelinStatusUpdateWithAction(int retries)
        {
            DAO.AddToQueue(() =>
            {
                if (!Send(WheelbaseCommand.GetCalvelinStatus, (byte)0, retries, out var reply))
                    return;

                var packet = reply.Deserialize<WheelbaseCalvelin_StatusReplyPacket>(WheelbaseCommandHeader.PayloadOffset);
                _wheelbase.latestCalvelinPacket = (packet, DateTime.Now);
                _wheelbase.FirmwareVersion = new VersionBasedFirmwareVersion(new Version(packet.FirmwareMajor, packet.FirmwareMinor, packet.FirmwareBuild));
                _wheelbase.SerialNumber = Encoding.ASCII.GetString(reply, WheelbaseCommandHeader.PayloadOffset + 3, WheelbaseCalvelin_StatusReplyPacket.SerialLength).TrimEnd('\0');
            });
        }

        /// <summary>
        /// Reads as many profiles as the last status reply counts and puts them in place of the wheelbase's.
        /// </summary>
        public void GetAllProfilesWithAction()
        {
            DAO.AddToQueue(() =>
            {
                var profiles = new List<WheelbaseProfile>();
                for (int index = 0; index < _wheelbase.latestPacket.Item1.numberofprofiles; index++)
                {
                    var profile = GetProfile(index);
                    if (profile == null)
                        return;
                    profiles.Add(profile);
                }

                _wheelbase.profiles.Clear();
                _wheelbase.profiles.AddRange(profiles);
            });
        }

        public void GetHardwareSettingsWithAction()
        {
            DAO.AddToQueue(() =>
            {
                if (Send(WheelbaseCommand.GetHardwareSettings, (byte)0, 0, out var reply))
                    ParseHardwareSettings(reply);
            });
        }

        /// <summary>
        /// useReplacementQueue keeps only the newest of the pending reads.
        /// </summary>
        public void ReadHidInputWithAction(bool useReplacementQueue)
        {
            Queue(useReplacementQueue ? UniqueReplacementQueueCommand.GetInput : (UniqueReplacementQueueCommand?)null, () =>
            {
                if (Send(WheelbaseCommand.GetHidInput, (byte)0, 0, out var reply))
                    _wheelbase.latestInputReport = (reply.Deserialize<WheelbaseHidButtonReport>(WheelbaseCommandHeader.PayloadOffset), DateTime.Now);
            });
        }

        public void GetAllLedsWithAction()
        {
            DAO.AddToQueue(() =>
            {
                if (Send(WheelbaseCommand.GetLeds, (byte)0, 0, out var reply))
                    ParseLeds(reply);
            });
        }

        /// <summary>
        /// useReplacementQueue keeps only the newest of the pending colours. The LED setting sent is the
        /// wheelbase's. As with the hardware settings, the reply is not read back into the wheelbase: a
        /// change made while the command was on its way would be lost.
        /// </summary>
        public void SetAllLedsWithAction(UnityEngine.Color color, bool useReplacementQueue)
        {
            Queue(useReplacementQueue ? UniqueReplacementQueueCommand.SetAllLeds : (UniqueReplacementQueueCommand?)null, () =>
            {
                var packet = new WheelbaseLedPacket
                {
                    LedSetting = (byte)_wheelbase.LedSetting,
                    Red = ToByte(color.r),
                    Green = ToByte(color.g),
                    Blue = ToByte(color.b),
                };
                if (Send(WheelbaseCommand.SetLeds, packet, 0, out _))
                    _wheelbase.RGB = System.Drawing.Color.FromArgb(packet.Red, packet.Green, packet.Blue);
                RequestStatus(0);
            });
        }

        /// <summary>
        /// Sends the profile at the index to the device's slot of that index; includeByteStore also sends
        /// its extra data (guid). A profile the device refuses (a read-only one) is read back from it.
        /// </summary>
        public void SendProfileWithAction(int profileIndex, bool includeByteStore = false)
        {
            DAO.AddToQueue(() =>
            {
                if (profileIndex >= _wheelbase.profiles.Count)
                    return;

                var packet = WheelbaseProfilePacket.FromProfile(_wheelbase.profiles[profileIndex], profileIndex, includeByteStore);
                if (!Send(WheelbaseCommand.SetProfile, packet, 0, out _))
                {
                    var profile = GetProfile(profileIndex);
                    if (profile != null && profileIndex < _wheelbase.profiles.Count)
                        _wheelbase.profiles[profileIndex] = profile;
                }

                RequestStatus(0);
            });
        }

        /// <summary>
        /// The device adds the profile (with its guid) after the others and makes it the active one.
        /// </summary>
        public void AddProfileWithAction(WheelbaseProfile profile)
        {
            DAO.AddToQueue(() =>
            {
                if (Send(WheelbaseCommand.AddProfile, WheelbaseProfilePacket.FromProfile(profile, 0, true), 0, out var reply))
                {
                    var index = reply.Deserialize<WheelbaseProfileIndexPacket>(WheelbaseCommandHeader.PayloadOffset).Index;
                    profile.hasNewGuid = false;
                    _wheelbase.profiles.Insert(Math.Min(index, _wheelbase.profiles.Count), profile);
                }

                RequestStatus(0);
            });
        }

        /// <summary>
        /// The later profiles move down by one, on the device and here. The profile list changed, so the
        /// profile changed event is raised even when the active index stayed the same.
        /// </summary>
        public void DeleteProfileWithAction(int profileIndex)
        {
            DAO.AddToQueue(() =>
            {
                if (Send(WheelbaseCommand.DeleteProfile, new WheelbaseProfileIndexPacket { Index = (byte)profileIndex }, 0, out _) && profileIndex < _wheelbase.profiles.Count)
                    _wheelbase.profiles.RemoveAt(profileIndex);
                RequestStatus(0);
                _wheelbase.OnProfileChangedEvent(_wheelbase.CurrentProfile);
            });
        }

        public void SetActiveProfileWithAction(int profileIndex)
        {
            SendProfileIndex(WheelbaseCommand.SetActiveProfile, profileIndex);
        }

        public void SetDefaultProfileWithAction(int profileIndex)
        {
            SendProfileIndex(WheelbaseCommand.SetDefaultProfile, profileIndex);
        }

        /// <summary>
        /// Asks the device to save its settings to flash; callback runs once it has answered (or the request
        /// failed, so a save can be asked for again).
        /// </summary>
        public void RequestSettingsSaveWithAction(Action callback, int retries)
        {
            DAO.AddToQueue(() =>
            {
                Send(WheelbaseCommand.SaveSettings, (byte)0, retries, out _);
                RequestStatus(0);
                callback?.Invoke();
            });
        }

        public void SendUsbCommandWithAction(WheelbaseUsbCommand command)
        {
            DAO.AddToQueue(() =>
            {
                Send(WheelbaseCommand.UsbCommand, new WheelbaseUsbCommandPacket { UsbCommand = (byte)command }, 0, out _);
                RequestStatus(0);
            });
        }

        public void SendAllHardwareSettingsWithAction()
        {
            DAO.AddToQueue(() =>
            {
                var packet = new WheelbaseHardwareSettingsPacket();
                unsafe
                {
                    foreach (var setting in _hardwareSettings)
                        packet.Values[(int)setting.Key] = setting.Value;
                }

                Send(WheelbaseCommand.SetHardwareSettings, packet, 0, out _);
                RequestStatus(0);
            });
        }

        /// <summary>
        /// Unlocks high torque mode with RenroTorWheelbase.ActivateHighTorqueModeChallengeValue.
        /// </summary>
        public void ActivateHighTorqueWithAction()
        {
            DAO.AddToQueue(() =>
            {
                Send(WheelbaseCommand.ActivateHighTorque, new WheelbaseHighTorquePacket { ChallengeValue = RenroTorWheelbase.ActivateHighTorqueModeChallengeValue }, 0, out _);
                RequestStatus(0);
            });
        }

        public void DisableHighTorqueModeWithAction()
        {
            DAO.AddToQueue(() =>
            {
                Send(WheelbaseCommand.DisableHighTorque, (byte)0, 0, out _);
                RequestStatus(0);
            });
        }

        /// <summary>
        /// Sent at once, not queued: the device then leaves and comes back as its DFU id. It does not answer.
        /// </summary>
        public void EnterBootloaderDirectly()
        {
            DAO.SendDataNoRead(new WheelbaseCommandHeader { ReportId = (byte)WheelbaseReportIDs.command, Command = WheelbaseCommand.EnterBootloader }.Serialize(DAO.BufferSize));
        }

        private void Queue(UniqueReplacementQueueCommand? replacementCommand, Action action)
        {
            if (replacementCommand.HasValue)
                DAO.AddToUniqueReplacementQueue(replacementCommand.Value, action);
            else
                DAO.AddToQueue(action);
        }

        private void SendProfileIndex(WheelbaseCommand command, int profileIndex)
        {
            DAO.AddToQueue(() =>
            {
                Send(command, new WheelbaseProfileIndexPacket { Index = (byte)profileIndex }, 0, out _);
                RequestStatus(0);
            });
        }

        private void RequestStatus(int retries)
        {
            if (!Send(WheelbaseCommand.GetStatus, (byte)0, retries, out var reply))
                return;

            var packet = reply.Deserialize<WheelbaseStatusReplyPacket>(WheelbaseCommandHeader.PayloadOffset);
            _wheelbase.latestPacket = (packet, DateTime.Now);
            _wheelbase.ParseStatusReplyPacket(packet);
        }

        /// <summary>
        /// Null when the device did not answer.
        /// </summary>
        private WheelbaseProfile GetProfile(int profileIndex)
        {
            return Send(WheelbaseCommand.GetProfile, new WheelbaseProfileIndexPacket { Index = (byte)profileIndex }, 2, out var reply)
                ? reply.Deserialize<WheelbaseProfilePacket>(WheelbaseCommandHeader.PayloadOffset).ToWheelbaseProfile()
                : null;
        }

        private unsafe void ParseHardwareSettings(byte[] reply)
        {
            var packet = reply.Deserialize<WheelbaseHardwareSettingsPacket>(WheelbaseCommandHeader.PayloadOffset);
            foreach (WheelbaseHardwareSettings setting in Enum.GetValues(typeof(WheelbaseHardwareSettings)))
                _hardwareSettings[setting] = packet.Values[(int)setting];
            _wheelbase.ParseHardwareSettingsBitfields();
        }

        private void ParseLeds(byte[] reply)
        {
            var packet = reply.Deserialize<WheelbaseLedPacket>(WheelbaseCommandHeader.PayloadOffset);
            _wheelbase.RGB = System.Drawing.Color.FromArgb(packet.Red, packet.Green, packet.Blue);
            _wheelbase.SetLedSetting((WheelbaseLedSettings)packet.LedSetting, true);
        }

        /// <summary>
        /// Writes the command report and reads the reply; true when the device did the command. A reply that
        /// failed or was refused is logged.
        /// </summary>
        private bool Send<T>(WheelbaseCommand command, T payload, int retries, out byte[] reply) where T : unmanaged
        {
            var report = new WheelbaseCommandHeader { ReportId = (byte)WheelbaseReportIDs.command, Command = command }.Serialize(DAO.BufferSize);
            var payloadBytes = StructUtil.Serialize(payload);
            Array.Copy(payloadBytes, 0, report, WheelbaseCommandHeader.PayloadOffset, payloadBytes.Length);

            reply = DAO.SendDataWithReturn(report, retries);
            var header = reply.Deserialize<WheelbaseCommandHeader>(0);
            if (header.ReportId == (byte)WheelbaseReportIDs.command && header.Command == command && header.Result == WheelbaseCommandResult.Done)
                return true;

            var problem = header.ReportId != (byte)WheelbaseReportIDs.command ? "communication was not successful. Result is " + (CommunicationResult)reply[0] : "the wheelbase answered " + header.Result;
            ErrorInformer.AddMessageWithTrace($"Wheelbase {command} - {problem}", Environment.StackTrace);
            return false;
        }

        private static byte ToByte(float channel)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255);
        }
    }
}
