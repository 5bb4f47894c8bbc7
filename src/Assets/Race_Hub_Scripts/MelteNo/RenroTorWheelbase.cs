using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.MelteNo.Devices;
using QuavaVex.MelteNo.Manager;
using Assets.Race_Hub_Scripts.Services.Wheelbase;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Assets.Race_Hub_Scripts.Utils;
using MenuHandling.DialogBoxes;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace Assets.Race_Hub_Scripts.MelteNo
{
    public abstract class RenroTorWheelbase : RenroTorDevice
    {
        // HID report size
        // => communication service is hardcoded for joystick report at 16-> need to reimplement if changed
        public new const uint BufferSize = 61;

        public const ushort ActivateHighTorqueModeChallengeValue = 0x17B7;
        /// <summary>
        /// The first two profiles are read-only. With MaxNumberOfProfiles 25, editable indices run
        /// from 2 to 24.
        /// </summary>
        public const uint ReadOnlyProfilesCount = 2;
        public const uint MaxNumberOfProfiles = 25;
        
        const int MASK_HANDS_OFF_SENSITIVITY = 3; // 0000 0011
        int _handsOffDetectionLevel = 0;
        bool _torqueSaturationSoundEnabled = false;
        bool _resonanceReductionEnabled = false;
        bool _trackingCenterDampingPostition = false;

        /// The device IO; read and write used for getting reports FROM devices (using Windows API).
        /// The read can be used to freeze your game, so use it in a separate thread, such as with Task
        protected SafeFileHandleDAOExtended safeFileHandleDAO;

        /// A packet for handling a subset of the status message sent by the device
        public (WheelbaseStatusReplyPacket, DateTime) latestPacket; // (Packet, Time it)
        public (WheelbaseCalvelin_StatusReplyPacket, DateTime) latestCalvelinPacket; // (Packet, Time it)
        /// Collection of statusbits, which are held as two seperate structs. This way you can call .status for the object
        ///  and subscribe to .StatusChanged    Example: statusBitsDict[SimucubeStatusBits.SMP_STATUS_FAULT_BIT].status
        public readonly ConcurrentDictionary<WheelbaseSimucubeStatusBits, StatusHolderBool> statusBitsDict;
        /// Collection of motorfaults, also held by structs - same usage as in statusBitsDict
        public readonly ConcurrentDictionary<WheelbaseMotorFaultBits, StatusHolderBool> motorFaultBitsDict;
        /// Collection of smpsfaults, also held by structs - same usage as in statusBitsDict
        public readonly ConcurrentDictionary<WheelbaseSMPFaults, StatusHolderBool> SMPFaultsDict;

        /// Save all hardware settings values. See wheelbase_comms.cs (device software) for an overview of these.
        readonly ConcurrentDictionary<WheelbaseHardwareSettings, uint> _hardwareSettingsDict;
        readonly ConcurrentDictionary<WheelbaseHardwareSettingsBits, StatusHolderBool> _hardwareSettingsBitsDict;
        readonly ConcurrentDictionary<WheelbaseHardwareSettingsUIBits, StatusHolderBool> _hardwareSettingsUIBitsDict;


        /// The WheelbaseSystemStatus which we have just received, see below.
        public WheelbaseSystemStatus systemStatus;
        /// A report which handles all input data (encoder angle, pedals, buttons etc.)
        public (WheelbaseHidButtonReport, DateTime) latestInputReport;
        public ushort InputActual;

        public WheelbaseCommunicationService communicationService;

        /// <summary>
        /// Will be usd rather than the default one, so renrotor industrial wheel can have a different USB API call
        /// </summary>
        public abstract float GetTorqueConstant();

        public override Color DefaultSolidColor => Color.FromArgb(255, 123, 0);

        public override PidVidHolder[] BootloaderIds => new PidVidHolder[] { new PidVidHolder(0x2433, 0xB300, 10000) };

        // SU Firmware address-start:
        // => Using this rather than the general one because the wheelbase holds more than one firmware, and the base might not be setup in a certain manner
        public override ulong AddressFirmwareStart { get; } = 0x90000000;

        /// MaxTorqueNm and MinTorqueNm is used for setting the limits on the device software, final val 27.imgui (0.0 = no limit -> used as such in 32-bit version)
        /// Difference between these is that the torque constant is smaller in the aluminium version, resulting in a higher torque
        /// NEEDS already implemented changes from device software before changes are done here.

        /// This is the max value which can be set, whether the user wants to or not
        /// In Nm
        public virtual float MaxSafeTorqueNm { get; } = 8;
        public virtual float MaxTorqueNm { get; } = 27;
        public virtual float MinTorqueNm { get; } = 3;
        public virtual float MaxSlewRateNmS { get; } = 9500;
        public virtual float MinSlewRateNmS { get; } = 100;
        /// Sometimes we can delay so many commands, we need to know if we must wait with saving NoSaveSettings. Or not
        public bool SaveCommandInQueue { get; private set; }
        /// Various settings
        public int HandsOffDetectionLevel
        {
            get => _handsOffDetectionLevel;
            set
            {
                // The level must fit in the two bits of MASK_HANDS_OFF_SENSITIVITY, giving 0-3.
                // Out-of-range values are logged and neither stored nor sent.
                if (value < 0 || value > MASK_HANDS_OFF_SENSITIVITY)
                {
                    ErrorInformer.AddMessageWithTrace("Incorrect value for hands off detection - must be between 0 - 3", Environment.StackTrace);
                    return;
                }

                _handsOffDetectionLevel = value;
                SendHardwareSettings();
            }
        }
        public bool TorqueSaturationSoundEnabled
        {
            get => _torqueSaturationSoundEnabled;
            set
            {
                _torqueSaturationSoundEnabled = value;
                SendHardwareSettings();
            }
        }
        public bool ResonanceReductionEnabled
        {
            get => _resonanceReductionEnabled;
            set
            {
                _resonanceReductionEnabled = value;
                SendHardwareSettings();
            }
        }
        public bool TrackingCenterDampingPosition
        {
            get => _trackingCenterDampingPostition;
            set
            {
                _trackingCenterDampingPostition = value;
                SendHardwareSettings();
            }
        }
        public WheelbaseLedSettings LedSetting { get; private set; }
        #region Overrides
        public override SafeFileHandleDAO SafeFileHandleDAO => safeFileHandleDAO;
        #endregion
        #region Indexers

        /// Status
        public StatusHolderBool this[WheelbaseSimucubeStatusBits setting] => statusBitsDict[setting];
        public StatusHolderBool this[WheelbaseMotorFaultBits setting] => motorFaultBitsDict[setting];
        public StatusHolderBool this[WheelbaseSMPFaults setting] => SMPFaultsDict[setting];
        /// Motor fault location ID gives the location of temperature sensor that has caused a thermal failure. 0 = No motor fault. 
        public uint MotorFaultLocationID { get; private set; }


        /// Settings
        public uint this[WheelbaseHardwareSettings setting]
        {
            get => _hardwareSettingsDict[setting];
            set
            {
                // These three addresses hold bitfields rebuilt from their own sources.
                // addr_simucube_options is overwritten by PrepareSimucubeOptions on every send,
                // and the other two come from the bit dictionaries, so a raw write here would be
                // lost or fall out of sync.
                if (setting == WheelbaseHardwareSettings.addr_simucube_options || setting == WheelbaseHardwareSettings.addr_reserved_ui_bits || setting == WheelbaseHardwareSettings.addr_various_settings_bits_1)
                {
                    ErrorInformer.AddMessageWithTrace("The given hardware setting is a bitfield, and must be set via it's own method", Environment.StackTrace);
                    return;
                }

                _hardwareSettingsDict[setting] = value;
                SendHardwareSettings();
            }
        }

        public StatusHolderBool this[WheelbaseHardwareSettingsBits setting]
        {
            get => _hardwareSettingsBitsDict[setting];
            set
            {
                _hardwareSettingsBitsDict[setting] = value;
                // The whole bitfield is rebuilt from the bit dictionary and stored under its
                // address, because SendAllHardwareSettingsWithAction sends the values from
                // _hardwareSettingsDict.
                _hardwareSettingsDict[WheelbaseHardwareSettings.addr_various_settings_bits_1] = DictionaryUtil.ConvertStatusHolderDictToBitfield(_hardwareSettingsBitsDict);

                SendHardwareSettings();

            }
        }
        public StatusHolderBool this[WheelbaseHardwareSettingsUIBits setting]
        {
            get => _hardwareSettingsUIBitsDict[setting];
            set
            {
                _hardwareSettingsUIBitsDict[setting] = value;
                // This is the same rebuild as for the settings bits, but into
                // addr_reserved_ui_bits.
                _hardwareSettingsDict[WheelbaseHardwareSettings.addr_reserved_ui_bits] = DictionaryUtil.ConvertStatusHolderDictToBitfield(_hardwareSettingsUIBitsDict);

                SendHardwareSettings();
            }
        }
        #endregion


        public int CurrentProfile { get; private set; }

        public event EventHandler<int> ProfileChangedEvent;
        public event EventHandler<bool> HighTorqueModeChangedEvent;

        /// <summary>
        /// RenroTor state
        /// </summary>
        public bool HighTorqueModeOn { get; private set; }

        /// Index from 2 and up
        public List<WheelbaseProfile> profiles = new List<WheelbaseProfile>();
        /// <summary>
        /// 0 or 1 - default and GT3.
        /// This should be fetched when the device connects, and replace set to default profile button
        /// </summary>
        public ushort DefaultProfileIndex { get; private set; }


        #region Constructor

        public RenroTorWheelbase(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = BufferSize, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
            connected = true;

            // The DAO is bound to the joystick report ID. BufferSize 61 has to match the report
            // size the communication service expects.
            safeFileHandleDAO = new SafeFileHandleDAOExtended(USBPath, writeHandle, readHandle, (uint)Devices.Wheelbase.WheelbaseReportIDs.joystick.EnumToInt(), this, bufferSize);

            #region Setup Dictionaries
            statusBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseSimucubeStatusBits, StatusHolderBool>, WheelbaseSimucubeStatusBits, StatusHolderBool>();
            motorFaultBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseMotorFaultBits, StatusHolderBool>, WheelbaseMotorFaultBits, StatusHolderBool>();
            SMPFaultsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseSMPFaults, StatusHolderBool>, WheelbaseSMPFaults, StatusHolderBool>();

            _hardwareSettingsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettings, uint>, WheelbaseHardwareSettings, uint>();
            _hardwareSettingsBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettingsBits, StatusHolderBool>, WheelbaseHardwareSettingsBits, StatusHolderBool>();
            _hardwareSettingsUIBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettingsUIBits, StatusHolderBool>, WheelbaseHardwareSettingsUIBits, StatusHolderBool>();

            #endregion

            // The service shares _hardwareSettingsDict, so writes here and reads from the device
            // go to the same dictionary.
            communicationService = new WheelbaseCommunicationService(safeFileHandleDAO, this, _hardwareSettingsDict);

            // 0x8000 is the midpoint of the 16-bit X axis (0 to 0xFFFF), so the wheel reads as
            // centred until the first report arrives.
            latestInputReport = (new WheelbaseHidButtonReport() { X = 0x8000 }, DateTime.Now); // Steering center

            // Shifters etc. are handled by the wheelbases HID gamepad. Use Gamepad.cs for those.
        }

        #endregion

        #region Public methods

        #region Main Loop

        public override void Initialize()
        {
            initializingCurrently = true;

            Task.Run(delegate
            {
                while (SoftwareUpdateService.IsUpdatingFirmware) {
                    // Nothing is sent until the firmware update has finished.
                    Thread.Sleep(5);
                }
                communicationService.RequestStatusUpdateWithAction(5, false);
                communicationService.RequestCalvelinStatusUpdateWithAction(5);
                // This waits for the status replies so that latestPacket and FirmwareVersion are
                // filled in before they are read below.
                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

                // Display warning if outdated
                if(FirmwareVersion != null)
                {
                    CheckFirmwareVersionState();
                }
                
                // We have already set the default profile via the inifile
                // Thus, all profiles must be downloaded from the device. Always
                if (latestPacket.Item1.numberofprofiles > 0)
                {
                    profiles.Clear();
                    communicationService.GetAllProfilesWithAction();
                }

                communicationService.GetHardwareSettingsWithAction();

                // We need datafields from the hid report to function - RotationRange is collected from it. It's called again elsewhere
                communicationService.ReadHidInputWithAction(false);

                // Led
                communicationService.GetAllLedsWithAction();

                // This second wait makes sure settings, profiles, HID input and LEDs have all been
                // read before the device is marked initialized.
                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

                try
                {
                    // Final boolean to prevent the gamepad from working before we are initialized
                    initialized = true;
                    initializingCurrently = false;
                    // Move from initializing to active (and placed correctly)
                    GlobalDeviceManager.MoveFromInitializingToConnected(this);
                }
                catch (Exception e)
                {
                    // Could not enqueue event
                    ErrorInformer.AddException(e);
                    // If the move to the connected list fails, the device is disposed rather than
                    // left half-initialized.
                    Dispose();
                }
            });
        }

        /// <summary>
        /// Sends all changed profiles to the device and asks it to save its settings, if there are unsaved settings.
        /// </summary>
        public void SaveSettings()
        {
            // Nothing is sent unless the device reports unsaved settings and no save is already
            // queued. A second call while one is in flight is a no-op.
            if (!this[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status || SaveCommandInQueue)
                return;

            // This is set before anything is queued and cleared only in the save request's
            // callback. Until that callback runs, further SaveSettings calls return early.
            SaveCommandInQueue = true;

            for (int i = 0; i < profiles.Count; i++)
            {
                WheelbaseProfile profile = profiles[i];
                // Profiles flagged dirty or with a new GUID are sent by their list index i, which
                // has to match the device's profile slot.
                if (profile.Dirty || profile.hasNewGuid)
                {
                    // The flags are cleared before the send is queued, so later edits mark the
                    // profile dirty again and it is sent in the next save.
                    profile.Dirty = false;
                    profile.hasNewGuid = false;
                    communicationService.SendProfileWithAction(i);
                }
            }

            communicationService.RequestSettingsSaveWithAction(delegate
            {
                SaveCommandInQueue = false;
            }, 0);
        }

        /// <summary>
        /// Reset back to factory defaults. Reloads the users current hardware settings, since these are usually persistent.
        /// </summary>
        public void ResetSettings()
        { 
            // After reloading from flash, Initialize re-reads status, profiles, hardware settings
            // and LEDs so the cached values match the device.
            communicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.reload_from_flash);            
            Initialize();
        }

        /// <summary>
        /// LED settings can be updated without updating the device to save time and speed up the process.
        /// Sometimes, like in the settings menu, we want to look at the settings and being able to send them all at once.
        /// N.B. current colors are not updated.
        /// </summary>
        /// <param name="setting"></param>
        public void SetLedSetting(WheelbaseLedSettings setting, bool noDeviceUpdate = false)
        {
            // Setting the same value again sends nothing to the device, even when noDeviceUpdate
            // is false.
            if (setting == LedSetting)
                return;

            LedSetting = setting;

            if (!noDeviceUpdate)
            {
                // This sends the current RGB with the new LED setting; the colours themselves are
                // not changed here.
                communicationService.SetAllLedsWithAction(ConverterUtil.ConvertSystemColorToUnityColor(RGB), true);
            }
        }

        public bool SetProfileSetting(int profileIndex, WheelbaseProfileSettings setting, int value)
        {
            // This returns false when the index is beyond the profiles loaded from the device.
            if (profileIndex >= profiles.Count)
                return false;

            profiles[profileIndex].SetSetting(setting, value);
            communicationService.SendProfileWithAction(profileIndex);

            return true;
        }
        public bool SetProfileSimpleState(int profileIndex, bool state)
        {
            if (profileIndex >= profiles.Count)
                return false;

            profiles[profileIndex].IsSimple = state;
            communicationService.SendProfileWithAction(profileIndex);

            return true;
        }


        public void SetProfileSimpleUISetting(int profileIndex, WheelbaseProfile.SimpleUISetting settingToChange, int value)
        {
            if (profileIndex >= profiles.Count)
                return;

            profiles[profileIndex].SetSimpleUISetting(settingToChange, value);
            communicationService.SendProfileWithAction(profileIndex);
        }

        public int GetProfileSetting(int profileIndex, WheelbaseProfileSettings setting)
        {
            if (profileIndex < 0)
            {
                ErrorInformer.AddMessageWithTrace("Wheelbase profile less than 0. This is not allowed", Environment.StackTrace);
                // Int32.MinValue is the failure sentinel because 0 and other small values are
                // valid setting values.
                return Int32.MinValue;
            }
            // Check if in list limit. We return small int if we fail, since we can have 0 as an actual legit profile setting value
            if (profileIndex < profiles.Count)
                return profiles[profileIndex].Settings[setting];
            else
                return Int32.MinValue;
        }
        #endregion

        #region Hardware settings

        // addr_simucube_options is a bitfield of option flags/values with the following allocation:
        // bits 0-1: hands_off_detection_sensitivity. Higher value -> more sensitive
        //           Only published in beta, not available on standard productions device setup files.
        //			 All values have turned to 0 -> No longer necessary
        // bit 2:  torque_saturation_effect
        // bit 3:  resonance reduction. New setting from 0.90-AE 1.04
        // bit 4:  tracking center damping position.  0 = center/locked position. 1 = last read position. New setting from 0.90-AE 1.04

        // Construct simucubeOptions bitfield from device options to be sent to device
        void PrepareSimucubeOptions()
        {
            // The field starts from 0, so only the four options set below are ever sent. Any other
            // bit in addr_simucube_options is cleared on every send.
            uint simucubeOptions = 0;
            // Hands-off level occupies bits 0-1. For example, level 2 with only resonance
            // reduction on gives 0b0000_1010 if the flag enums map to bits 2-4 as listed above.
            simucubeOptions |= (uint)(HandsOffDetectionLevel & MASK_HANDS_OFF_SENSITIVITY);
            simucubeOptions = _torqueSaturationSoundEnabled.SetBitInFieldFromEnum(WheelbaseSimucubeOptionFlags.torqueSaturationFlag, simucubeOptions);
            simucubeOptions = _resonanceReductionEnabled.SetBitInFieldFromEnum(WheelbaseSimucubeOptionFlags.resonanceReductionFlag, simucubeOptions);
            simucubeOptions = _trackingCenterDampingPostition.SetBitInFieldFromEnum(WheelbaseSimucubeOptionFlags.trackingCenterDampingPosition, simucubeOptions);

            _hardwareSettingsDict[WheelbaseHardwareSettings.addr_simucube_options] = simucubeOptions;
        }

        void SendHardwareSettings()
        {
            // Options must be packed into the dictionary before the send, otherwise the previous
            // addr_simucube_options value would go to the device.
            PrepareSimucubeOptions();
            communicationService.SendAllHardwareSettingsWithAction();
        }

        #endregion
        #region Profiles
        public void ProfileRename(int index, string name)
        {
            // Only the profiles after the read-only ones are adjustable
            if (index < ReadOnlyProfilesCount || index >= profiles.Count)
                return;

            profiles[index].Name = name;
            communicationService.SendProfileWithAction(index);
        }

        #endregion

        #region Parsing
        public void ParseStatusReplyPacket(WheelbaseStatusReplyPacket packet)
        {
            DictionaryUtil.SetStatusHoldersForDict(statusBitsDict, packet.simucubeStatusBits);
            DictionaryUtil.SetStatusHoldersForDict(motorFaultBitsDict, packet.motorfaults);
            DictionaryUtil.SetStatusHoldersForDict(SMPFaultsDict, packet.driveStatus);
            MotorFaultLocationID = packet.motorFaultLocationID;
            // The raw status value is cast to the enum without a range check.
            systemStatus = (WheelbaseSystemStatus)packet.SimuCubeStatus;

            InputActual = packet.actualAngle;

            // If profile changed, make a toast
            if(packet.activeProfileIndex != CurrentProfile)
            {
                CurrentProfile = packet.activeProfileIndex;

                OnProfileChangedEvent(CurrentProfile);
            }
            DefaultProfileIndex = packet.defaultProfileIndex;


            // HighTorqueModeOn starts false, so the event fires on the first packet only if
            // high-torque mode is already on.
            if(statusBitsDict[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status != HighTorqueModeOn)
            {
                HighTorqueModeOn = statusBitsDict[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status;

                OnHighTorqueModeChangedEvent(HighTorqueModeOn);
            }
        }

        public void ParseHardwareSettingsBitfields()
        {
            try
            {
                // The bit dictionaries are refreshed from the raw values just read. If this
                // throws, the dictionaries already updated keep their new values and the rest keep
                // their old ones.
                DictionaryUtil.SetStatusHoldersForDict(_hardwareSettingsBitsDict, _hardwareSettingsDict[WheelbaseHardwareSettings.addr_various_settings_bits_1]);
                DictionaryUtil.SetStatusHoldersForDict(_hardwareSettingsUIBitsDict, _hardwareSettingsDict[WheelbaseHardwareSettings.addr_reserved_ui_bits]);

                ParseSimucubeOptions(_hardwareSettingsDict[WheelbaseHardwareSettings.addr_simucube_options]);
            }
            catch(Exception e)
            {
                ErrorInformer.AddMessageWithTrace("Failed to parse hardware settings", e.StackTrace);
            }
        }

        void ParseSimucubeOptions(uint bitfieldFromDict)
        {
            // This is the inverse of PrepareSimucubeOptions. It writes the backing fields directly
            // so that parsing a reply does not trigger another SendHardwareSettings.
            _handsOffDetectionLevel = (int)bitfieldFromDict & MASK_HANDS_OFF_SENSITIVITY;
            _torqueSaturationSoundEnabled = bitfieldFromDict.BitShiftAndConvertToBool(WheelbaseSimucubeOptionFlags.torqueSaturationFlag);
            _resonanceReductionEnabled = bitfieldFromDict.BitShiftAndConvertToBool(WheelbaseSimucubeOptionFlags.resonanceReductionFlag);
            _trackingCenterDampingPostition = bitfieldFromDict.BitShiftAndConvertToBool(WheelbaseSimucubeOptionFlags.trackingCenterDampingPosition);
        }

        #endregion
        #region Firmware / version updates and checks
        public override void CheckFirmwareVersionState()
        {
            // Only version-based firmware is compared against the online version. Other firmware
            // version types return here.
            if (FirmwareVersion.GetType() != typeof(VersionBasedFirmwareVersion)) return;

            // The state is captured before the online check so that the state-changed event is
            // raised only when the check actually changed it.
            UpdateState tempState = FirmwareVersion.UpdateState;
            SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetDeviceIdentifier().DeviceType, (VersionBasedFirmwareVersion)FirmwareVersion);

            if(FirmwareVersion.UpdateState == UpdateState.OutDated)
            {
                // The notification is queued on every check that finds the firmware outdated, not
                // only when the state changes.
                DialogBoxHandler.AddToNotificationQueue("New Wheelbase update available.");
            }

            if(tempState != FirmwareVersion.UpdateState)
                OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
        }
        #endregion


        public override void UpdateFirmware()
        {
            SoftwareUpdateService.UpdateFirmwareForRenroTorDeviceWithoutBatFiles(this);
        }

        public override void EnterBootloaderMode()
        {
            communicationService.EnterBootloaderDirectly(); 
        }
        protected override void Dispose(bool disposing)
        {
            // A second Dispose call does nothing once disposed is set.
            if (disposed)
                return;

            if (disposing)
            {
                disposeRunning = true;
                connected = false;
                safeFileHandleDAO.Dispose();

                // communicationService is null after disposal, so any later call that goes through
                // it will throw.
                communicationService = null;

                disposeRunning = false;
                disposed = true;
            }
        }

        /// <summary>
        /// Now the device is disconnected, and all tasks are disposed. The smart thing to do in this
        /// scenario is to go through existing queued actions, see if we have any saving commands waiting to finish, or deviceIds requested
        /// and if, finish those up.
        /// </summary>
        public override void PrepareForDispose()
        {
            Task.Run(delegate
            {
                // Check that there are things to save
                if (SaveCommandInQueue && safeFileHandleDAO.queue.Count > 5)
                {
                    safeFileHandleDAO.queue.Clear();
                    // The cleared queue may have held profile sends whose dirty flags SaveSettings
                    // already cleared, so the editable profiles are all sent again.
                    for (int i = (int)ReadOnlyProfilesCount; i < profiles.Count; i++)
                        profiles[i].Dirty = true;
                    // This must be cleared before SaveSettings. Its guard returns at once while
                    // SaveCommandInQueue is true, and then nothing would be requeued.
                    SaveCommandInQueue = false;
                    SaveSettings();
                }
                else if (!SaveCommandInQueue)
                {
                    // With no save pending, queued commands are discarded. With a save pending and
                    // 5 or fewer queued, the queue is left to drain as is.
                    safeFileHandleDAO.queue.Clear();
                }

                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

                // This is set only after the queue has drained, so the owner does not dispose the
                // handles while the save is still being written.
                ReadyToDispose = true;
            });
        }


        #endregion
        #region Events

        /// <summary>
        /// These are raised from the thread that parses the packet, not the Unity main thread.
        /// Handlers that touch Unity objects must marshal back themselves.
        /// </summary>
        public virtual void OnProfileChangedEvent(int e)
        {
            ProfileChangedEvent?.Invoke(this, e);
        }
        public virtual void OnHighTorqueModeChangedEvent(bool state)
        {
            HighTorqueModeChangedEvent?.Invoke(this, state);
        }

        #endregion
    }
}
