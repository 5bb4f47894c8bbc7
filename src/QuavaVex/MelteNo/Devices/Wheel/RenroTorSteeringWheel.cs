/*
 * Drives one steering wheel over a HID connection: it sets up the connection, brings the wheel's
 * LEDs and inputs into a known state, and turns gamepad reports into input state. The constructor
 * chains a file-handle DAO, a communication service on top of it, and an LED service on top of
 * that. Initialize then runs one background sequence: firmware check, status polling, applying a
 * profile, and starting the reader threads. Those threads and the status poller all loop while
 * `connected` is true, so clearing it in Dispose stops them. PrepareForDispose puts the LEDs into
 * standalone mode before the handles are released.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.MelteNo.Manager;
using QuavaVex.MelteNo;
using QuavaVex.Utils;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using ServicesAndManagers.ProfileManagers;
using MenuHandling.DialogBoxes;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using System.Threading.Tasks;
using System.Threading;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Base for concrete wheel models. A subclass supplies the identity; this class holds all the
    /// protocol and input logic.
    /// </summary>
    public abstract class RenroTorSteeringWheel : RenroTorDevice
    {
        public abstract RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier();

        public LED_OVERALL_STATE_TYPE LedOverallState = LED_OVERALL_STATE_TYPE.LED_NO_STATE;

        public const int ClutchAnalogIndexLeft = 2;
        public const int ClutchAnalogIndexRight = 5;

        /// <summary>
        /// Holds Guid.Empty until ApplyProfile records the guid of the profile it applies.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;

        /// <summary>
        /// The status poller sleeps in 100 ms steps, so this interval must be a multiple of 100 to
        /// be honoured exactly. For example, 1000 / 100 gives 10 naps per status request.
        /// </summary>
        public const int PeriodicStatusUpdateSleepTimeMs = 1000;

        protected string firmwareString;

        /// <summary>
        /// Created in the constructor and started once, near the end of Initialize. A Thread can be
        /// started only once, so Initialize must not run twice on the same instance.
        /// </summary>
        private Thread _periodicSleepCheckerThread;

        protected SafeFileHandleDAOExtended safeFileHandleDAO;


        public override System.Drawing.Color DefaultSolidColor => System.Drawing.Color.FromArgb(255, 57, 0);


        /// <summary>
        /// Keys into GamepadCollectionHandles. Index 0 maps to handle 1, index 1 to handle 3, and
        /// index 2 to handle 4. The readers for collections 1, 2 and 3 use them in that order.
        /// </summary>
        private static List<int> _gamepadCollectionNumbers = new List<int>(){1,3,4};

        public override PidVidHolder[] BootloaderIds => new PidVidHolder[]
        {
            new PidVidHolder(9267, 45568, 10000),
        };

        public override ulong AddressFirmwareStart => 0x8008000;  

        protected static List<int> GamepadCollectionNumbers
        {
            get { return _gamepadCollectionNumbers; }
        }

        /// <summary>
        /// Read in Initialize to choose between one combined reader thread (OneGamepad) and three
        /// per-collection reader threads.
        /// </summary>
        public SteeringWheelDescriptorType HidDescriptorType { get; set; }

        public override SafeFileHandleDAO SafeFileHandleDAO => safeFileHandleDAO;

        private SteeringWheelInputHolder _inputHolder;
        /// <summary>
        /// Shared by every reader thread and by ApplyProfile, which writes clutch mode and bite
        /// point into the same paddle objects.
        /// </summary>
        public SteeringWheelInputHolder InputHolder => _inputHolder;

        public event EventHandler<SteeringWheelInputHolder> InputHolderChangedEvent;
        public event EventHandler<RenroTorSteeringWheelProfileXML> ProfileAppliedEvent;

        public SteeringWheelCommunicationService communicationService; 

        public SteeringWheelLedControlService ledControlService;

        /// <summary>
        /// The build order matters: each service receives the object built just before it, so the
        /// DAO must exist before the communication service, and that service before the LED
        /// service. `connected` is set first because the poller and reader loops test it. The
        /// poller thread is only created here, not started.
        /// </summary>
        public RenroTorSteeringWheel(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        { 
            connected = true;
            _inputHolder = new SteeringWheelInputHolder(this, 20, 3, 6, 2, 2);
            safeFileHandleDAO = new SafeFileHandleDAOExtended(USBPath, writeHandle, readHandle, 1, this, bufferSize);
            communicationService = new SteeringWheelCommunicationService(safeFileHandleDAO, this);
            ledControlService = new SteeringWheelLedControlService(communicationService, this);

            _periodicSleepCheckerThread = new Thread(GetStatusPeriodically);
        }

        /// <summary>
        /// Returns at once. All the work runs on a pool task, and completion is signalled by
        /// `initialized` and by the move into the connected device list.
        /// </summary>
        public override void Initialize()

        {
            Task.Run(() =>
            {
                initializingCurrently = true;

                // Waits only once, for 5 ms, if a firmware update is in progress. It does not loop
                // until the update ends.
                if (SoftwareUpdateService.IsUpdatingFirmware)
                {
                    Thread.Sleep(5);
                }

                communicationService.GetFirmwareVersionWithAction();
                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();  //we have to wait, since the info is needed for the next packets.
                // Only a version-based firmware version can be compared with the online version. A
                // date-based one, or none at all, skips the check.
                if (FirmwareVersion != null && FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
                    CheckFirmwareVersionState();

                communicationService.GetHidDescriptorTypeWithAction();
                
                communicationService.GetStatusPacketWithAction();
                //this sets alls packets to 0 so there wont be an old version count in the device
                ledControlService.ClearAllPriorities();
                ledControlService.ClearAllSimDataBuffers();

                // Busy-waits in 5 ms steps until auto-import has finished, so that the default
                // profile lookup below can see the imported profiles.
                if ( SteeringWheelProfileManager.Instance.AutoImport)
                {
                    while (!SteeringWheelProfileManager.Instance.AutoImportComplete)
                    {
                        Thread.Sleep(5);
                    }
                }

                var profile = SteeringWheelProfileManager.Instance.GetDefaultProfileForSteeringWheel(this);
                // With no default profile, test priorities are set so the LEDs still show
                // something. Otherwise the profile is applied synchronously, which means its
                // commands are queued and drained before the LED service starts.
                if (profile == null)
                    ledControlService.SetTestLedPriorities();

                else
                    ApplyProfile(profile, false);

                // Requests a status packet every 3 ms until the wheel reports an LED state other
                // than "no state" or "init". The LED service is started only after that. If the
                // state never changes, initialization does not finish.
                while (LedOverallState is LED_OVERALL_STATE_TYPE.LED_NO_STATE or LED_OVERALL_STATE_TYPE.LED_INIT_STATE)
                {
                    communicationService.GetStatusPacketWithAction();
                    Thread.Sleep(3);
                }

                ledControlService.StartService();
                Thread.Sleep(10);
                // HidDescriptorType is read only after this drain, which happens after the
                // descriptor request was queued.
                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

                _periodicSleepCheckerThread.Start();

                // Reader threads are created only when DebugManager.isPlaying is set. Otherwise no
                // gamepad input is parsed, but the wheel is still marked initialized.
                if (DebugManager.isPlaying)
                {
                    if (HidDescriptorType == SteeringWheelDescriptorType.OneGamepad)
                    {
                        // The one-gamepad layout carries all three collections in a single report,
                        // so a single thread reads and splits it.
                        safeFileHandleDAO.CreateGamepadCollectionThread(() =>
                        {
                            while (connected)
                            {
                                // While firmware is being updated, each reader thread sleeps in 5
                                // ms steps instead of reading, and resumes once the update flag
                                // clears.
                                if (SoftwareUpdateService.IsUpdatingFirmware) //dont continue
                                {
                                    Thread.Sleep(5);
                                }
                                else
                                {
                                    ReadAndParseGamepadCollectionSingle();
                                }
                            }
                        });
                    }
                    else
                    {

                        // The three-collection layout has a separate read handle per collection.
                        // Each gets its own blocking reader thread.
                        safeFileHandleDAO.CreateGamepadCollectionThread(() => //gamepadcol 1
                        {
                            while (connected)
                            {
                                if (SoftwareUpdateService.IsUpdatingFirmware) //dont continue
                                {
                                    Thread.Sleep(5);
                                }
                                else
                                {
                                    ReadAndParseGamepadCollection1();
                                }
                            }
                        });

                        safeFileHandleDAO.CreateGamepadCollectionThread(() => //gamepadcol 2
                        {
                            while (connected)
                            {
                                if (SoftwareUpdateService.IsUpdatingFirmware) //dont continue
                                {
                                    Thread.Sleep(5);
                                }
                                else
                                {
                                    ReadAndParseGamepadCollection2();
                                }
                            }
                        });

                        safeFileHandleDAO.CreateGamepadCollectionThread(() => //gamepadcol 3
                        {
                            while (connected)
                            {
                                if (SoftwareUpdateService.IsUpdatingFirmware) //dont continue
                                {
                                    Thread.Sleep(5);
                                }
                                else
                                {
                                    ReadAndParseGamepadCollection3();
                                }
                            }
                        });
                    }

                }

                // These flags are set before the move to the connected list. If that move throws,
                // the exception is logged and the device is disposed.
                initializingCurrently = false;
                initialized = true;
                ErrorInformer.AddErrorMessage("Done Initializing wheel");

                try
                {
                    GlobalDeviceManager.MoveFromInitializingToConnected(this);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                    Dispose();
                }
            });
        }

        /// <summary>
        /// Requests a status packet, then waits in 100 ms naps, checking `connected` before each
        /// nap. After a disconnect the thread exits within about 100 ms, which is what the 500 ms
        /// Join in Dispose counts on.
        /// </summary>
        private void GetStatusPeriodically()
        {
            var cycleCount = PeriodicStatusUpdateSleepTimeMs  / 100;
            while(connected)
            {
                communicationService.GetStatusPacketWithAction();

                for (int i = 0; i < cycleCount; i++)
                {
                    if (!connected)
                        return;

                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// When useTask is true, the profile is applied on a pool task and the caller does not wait
        /// for it. When false, it runs on the calling thread, and that thread blocks until the DAO
        /// queue drains.
        /// </summary>
        public void ApplyProfile(RenroTorSteeringWheelProfileXML profileXML, bool useTask)
        {
            if (useTask)
            {
                Task.Run(() => ApplyProfile(profileXML));
                return;
            }

            ApplyProfile(profileXML);
        }

        /// <summary>
        /// Clears the old LED priority state, then pushes every part of the profile to the wheel.
        /// At the end it waits for the queue to drain and raises ProfileAppliedEvent, so
        /// subscribers see the event only after all the profile's commands have been processed.
        /// </summary>
        private void ApplyProfile(RenroTorSteeringWheelProfileXML profileXML)
        {
            // The guid is recorded before any command is sent. An exception partway through leaves
            // it pointing at the half-applied profile.
            currentProfileGuid = profileXML.guid;

            //first clear priorities and  buffers
            ledControlService.ClearAllPriorityHandlerLists();
            // The state is cleared first so that no priorities or sim buffers from the previous
            // profile stay active alongside the new ones.
            ledControlService.ClearAllPriorities();
            ledControlService.ClearAllSimDataBuffers();
            // The profile's flag rules take the place of the cleared ones.
            foreach (var flagXml in profileXML.flagLedGroupPriorityHandlersXml ?? new List<FlagLedGroupPriorityHandlerXML>())
                if (LedPriorityHandlerXML.GetIdentifierTypeFromPresentableString(flagXml.identifierTypePresentable) == typeof(Assets.Race_Hub_Scripts.Services.SimData.FIA_Flags))
                    ledControlService.AddFlagLedGroupPriorityHandler(new SteeringWheelFlagLedGroupPriorityHandler<Assets.Race_Hub_Scripts.Services.SimData.FIA_Flags>(
                        (Assets.Race_Hub_Scripts.Services.SimData.FIA_Flags)Enum.Parse(typeof(Assets.Race_Hub_Scripts.Services.SimData.FIA_Flags), flagXml.identifierValue), flagXml));

            
            //this is needed since hardware encoders do not contain any memory, they just send signals.
            for (int i = 0; i < profileXML.rotaryModes.Length; i++)
            {
                // Sends one rotary mode per entry in the profile. The profile's array length
                // decides how many encoders are set.
                communicationService.SetAbsoluteRotaryModeWithAction(i, profileXML.rotaryModes[i]);
            }

            // Only the first LED entry of each encoder is used, and its active colour is passed
            // for both colour arguments.
            ledControlService.SetAbsoluteEncoderLedsColor(0, profileXML.rotaryLeds0[0].activeColor, profileXML.rotaryLeds0[0].activeColor);
            ledControlService.SetAbsoluteEncoderLedsColor(1, profileXML.rotaryLeds1[0].activeColor, profileXML.rotaryLeds1[0].activeColor);
            ledControlService.SetAbsoluteEncoderLedsColor(2, profileXML.rotaryLeds2[0].activeColor, profileXML.rotaryLeds2[0].activeColor);
           

            // The local paddle objects are updated first, so that the loop below sends mode and
            // bite point together with each paddle's current connection state.
            var clutchPaddles = _inputHolder.GetClutchPaddles();
            clutchPaddles[0].SetMode(profileXML.clutchModeLeft);
            clutchPaddles[0].SetBitePoint(profileXML.clutchBitepointLeft);
            clutchPaddles[1].SetMode(profileXML.clutchModeRight);
            clutchPaddles[1].SetBitePoint(profileXML.clutchBitepointRight);
            for (int i = 0; i < clutchPaddles.Length; i++)
            {
                var paddleState = clutchPaddles[i];
                communicationService.SetClutchSettingsWithAction(i, paddleState.ConnectionState, paddleState.Mode, paddleState.BitePoint);
            }

            // The group is queued first, then the limits and colours of each LED are copied from
            // the profile at the same index. The profile must have at least rpmGroup.LedCount
            // entries, or indexing throws.
            var rpmGroup = ledControlService.GetRpmLedGroup();
            communicationService.SetLedGroupWithAction(rpmGroup);
            for (int rpmLedIndex = 0; rpmLedIndex < rpmGroup.LedCount; rpmLedIndex++)
            {
                ((SteeringWheelRpmLed)rpmGroup.Leds[rpmLedIndex]).RpmActiveLimit = profileXML.rpmLeds[rpmLedIndex].activeLimit;
                ((SteeringWheelRpmLed)rpmGroup.Leds[rpmLedIndex]).RpmBlinkLimit = profileXML.rpmLeds[0].blinkLimit;
                ((SteeringWheelRpmLed)rpmGroup.Leds[rpmLedIndex]).ActiveColor = profileXML.rpmLeds[rpmLedIndex].activeColor;
                ((SteeringWheelRpmLed)rpmGroup.Leds[rpmLedIndex]).BlinkActiveColor = profileXML.rpmLeds[rpmLedIndex].blinkColor;
            }

            ledControlService.ProfileOverridesSimControl = profileXML.rpmValuesAutoOverride; 
            ledControlService.ShiftLightDropdownSetting = profileXML.shiftLightDropdownSetting;
            // If the profile overrides sim control, its RPM LED settings are sent directly.
            // Otherwise the RPM control mode is chosen from whichever sim is running.
            if (ledControlService.ProfileOverridesSimControl)
                communicationService.SetRpmLedsWithAction(rpmGroup.Leds.Cast<SteeringWheelRpmLed>());
            else
                ledControlService.SetRpmControlModeBasedOnRunningSim();


            // The profile must hold at least LedCount push-button entries. The LED priorities are
            // sent after the colours are assigned.
            var pushButtonGroup = ledControlService.GetPushButtonLedGroup();
            communicationService.SetLedGroupWithAction(pushButtonGroup);
            for (int pushButtonLedIndex = 0; pushButtonLedIndex < pushButtonGroup.LedCount; pushButtonLedIndex++)
            {
                ((SteeringWheelButtonLed)pushButtonGroup.Leds[pushButtonLedIndex]).activeColor = profileXML.pushButtonLeds[pushButtonLedIndex].inactiveColor;
                ((SteeringWheelButtonLed)pushButtonGroup.Leds[pushButtonLedIndex]).inactiveColor = profileXML.pushButtonLeds[pushButtonLedIndex].inactiveColor;
            }

            communicationService.SetLedsPrioritiesWithAction(pushButtonGroup.Leds);


            // Both switch groups are filled in the same loop, using group 0's LedCount. The
            // right-hand group and both profile lists must therefore have at least that many
            // entries.
            var switchLedGroup = ledControlService.GetSwitchLedGroups();
            for (int switchLedIndex = 0; switchLedIndex < switchLedGroup[0].LedCount; switchLedIndex++)
            {
                ((SteeringWheelSwitchLed)switchLedGroup[0].Leds[switchLedIndex]).activeColor = profileXML.switchLedsLeft[switchLedIndex].activeColor;
                ((SteeringWheelSwitchLed)switchLedGroup[0].Leds[switchLedIndex]).inactiveColor = profileXML.switchLedsLeft[switchLedIndex].activeColor;

                ((SteeringWheelSwitchLed)switchLedGroup[1].Leds[switchLedIndex]).activeColor = profileXML.switchLedsRight[switchLedIndex].activeColor;
                ((SteeringWheelSwitchLed)switchLedGroup[1].Leds[switchLedIndex]).inactiveColor = profileXML.switchLedsRight[switchLedIndex].activeColor;
            }

            communicationService.SetLedsPrioritiesWithAction(switchLedGroup[0].Leds);
            communicationService.SetLedsPrioritiesWithAction(switchLedGroup[1].Leds);

            safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

            OnProfileAppliedEvent(profileXML);
        }

        //used for setting the firmware versions
        public void ParseFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESP firmwareVersionStruct)
        {
            // Sets the version-based form, which is the only form CheckFirmwareVersionState
            // compares with the online version.
            FirmwareVersion = VersionBasedFirmwareVersion.FromWheelFirmwareVersionStruct(firmwareVersionStruct);
        }

        public void ParseDateBasedFirmwareVersion(string firmwareString)
        {
            // Sets the date-based form, which CheckFirmwareVersionState leaves alone.
            FirmwareVersion = DateBasedFirmwareVersion.FromSTMDateTimeMacro(firmwareString);
        }

        #region GamepadColl

        /// <summary>
        /// Reads one combined report and splits it into the three per-collection structs. It passes
        /// each to its collection parser, which then skips its own read because the id is non-zero.
        /// Buttons go to collection 1, buttons3 to collection 2, and buttons4 with hats to
        /// collection 3.
        /// </summary>
        private void ReadAndParseGamepadCollectionSingle()
        {
            var data = safeFileHandleDAO.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol1, this.GamepadCollectionHandles[GamepadCollectionNumbers[0]]);
            // A first byte that does not match the report id means the read returned no usable
            // data. The report is dropped and no state changes.
            if (data[0] != (byte)SteeringWheelReportId.GamepadCol1) //there was a read error and am empty package was sent
                return;

            SteeringWheelGamepadHidSingle singleHid = StructUtil.Deserialize<SteeringWheelGamepadHidSingle>(data, 1);

            var col1Hid = new SteeringWheelGamepadHid1
            {
                id = singleHid.id,
                buttons = singleHid.buttons,
                analogX = singleHid.analogX,
                analogY = singleHid.analogY
            };

            ReadAndParseGamepadCollection1(col1Hid);

            var col2Hid = new SteeringWheelGamepadHid2
            {
                id = singleHid.id,
                buttons = singleHid.buttons3,
            };
            ReadAndParseGamepadCollection2(col2Hid);

            var col3Hid = new SteeringWheelGamepadHid3
            {
                id = singleHid.id,
                buttons = singleHid.buttons4,
                hats = singleHid.hats
            };
            ReadAndParseGamepadCollection3(col3Hid);
        }

        /// <summary>
        /// A default argument (id 0) means the parser reads its own report from handle 1. A
        /// non-zero id means the data came from the combined report. Either way, the raw bytes are
        /// stored in latestPackets[0].
        /// </summary>
        private unsafe void ReadAndParseGamepadCollection1(SteeringWheelGamepadHid1 hidData = default)
        {
            SteeringWheelGamepadHid1 gamepadHid;
            if (hidData.id == 0)
            {
                var data = safeFileHandleDAO.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol1, this.GamepadCollectionHandles[GamepadCollectionNumbers[0]]);
                if (data[0] != (byte)SteeringWheelReportId.GamepadCol1) //there was a read error and am empty package was sent
                    return;

                gamepadHid = StructUtil.Deserialize<SteeringWheelGamepadHid1>(data, 1);
                _inputHolder.latestPackets[0] = data.SubArray( 2 ,sizeof(SteeringWheelGamepadHid1) + 1);
            }
            else
            {
                gamepadHid = hidData;
                _inputHolder.latestPackets[0] = StructUtil.Serialize(hidData);
            }
            
            // Bit layout: bits 0–15 are buttons 0–15; bits 16–27 are six incremental encoders with
            // two bits each (for example, encoder 3 uses bits 20–21); bits 28–29 are buttons
            // 16–17; bits 30–31 are buttons 18–19.
            var buttons = gamepadHid.buttons.BitfieldToBooleans();
            var first16Buttons = buttons[..16];
            var analogX = gamepadHid.analogX;
            var analogY = gamepadHid.analogY;

            var buttonStateWasChanged = _inputHolder.SetRangeOfButtons(first16Buttons, 0);
            // analogX and analogY are the left (index 0) and right (index 1) clutch axes.
            var clutchStateWasChanged = _inputHolder.SetClutchValue(0, analogX);
            var clutchStateWasChangedTwo = _inputHolder.SetClutchValue(1, analogY);

            var incrementalEncoder1StateWasChanged = _inputHolder.SetIncrementalEncoderValues(0, buttons[16..18]);
            var incrementalEncoder2StateWasChanged = _inputHolder.SetIncrementalEncoderValues(1, buttons[18..20]);
            var incrementalEncoder3StateWasChanged = _inputHolder.SetIncrementalEncoderValues(2, buttons[20..22]);
            var incrementalEncoder4StateWasChanged = _inputHolder.SetIncrementalEncoderValues(3, buttons[22..24]);
            var incrementalEncoder5StateWasChanged = _inputHolder.SetIncrementalEncoderValues(4, buttons[24..26]);
            var incrementalEncoder6StateWasChanged = _inputHolder.SetIncrementalEncoderValues(5, buttons[26..28]);

            var nextTwoButtons = buttons[28..30];
            var last2Buttons = buttons[30..32];
            var buttonTwoStateWasChanged = _inputHolder.SetRangeOfButtons(nextTwoButtons, 16);
            var buttonThreeStateWasChanged = _inputHolder.SetRangeOfButtons(last2Buttons, 18);

            // Every setter has already run, so all state is updated before a single change event
            // is raised.
            if (BoolUtil.IsAnyTrue(
                    buttonStateWasChanged, clutchStateWasChanged, clutchStateWasChangedTwo,
                    incrementalEncoder1StateWasChanged, incrementalEncoder2StateWasChanged, incrementalEncoder3StateWasChanged, incrementalEncoder4StateWasChanged, incrementalEncoder5StateWasChanged, incrementalEncoder6StateWasChanged,
                    buttonTwoStateWasChanged, buttonThreeStateWasChanged
                ))
            {
                OnInputHolderChangedEvent(_inputHolder);
            }
        }

        /// <summary>
        /// Same read-or-use-passed-data rule as collection 1, using handle 3 and latestPackets[1].
        /// </summary>
        private unsafe void ReadAndParseGamepadCollection2(SteeringWheelGamepadHid2 hidData = default)
        {
            SteeringWheelGamepadHid2 gamepadHid;

            if (hidData.id == 0)
            {
                var data = safeFileHandleDAO.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol2, this.GamepadCollectionHandles[GamepadCollectionNumbers[1]]);
                if (data[0] != (byte)SteeringWheelReportId.GamepadCol2) //there was a read error and am empty package was sent
                    return;

                gamepadHid = StructUtil.Deserialize<SteeringWheelGamepadHid2>(data, 1);
                _inputHolder.latestPackets[1] = data.SubArray(2, sizeof(SteeringWheelGamepadHid2) + 1);
            }
            else
            {
                gamepadHid = hidData;
                _inputHolder.latestPackets[1] = StructUtil.Serialize(hidData);
            }

            var buttons = gamepadHid.buttons.BitfieldToBooleans();
            // Each absolute encoder uses 12 position bits followed by two digital-button bits:
            // bits 0–13 are encoder 0 and bits 14–27 are encoder 1. Bits 28 and 29 are the left
            // and right clutch paddle buttons.
            var firstAbsoluteEncoderButtons = buttons[..12];
            var digitalButton1OfAbsoluteEncoder1 = buttons[12];
            var digitalButton2OfAbsoluteEncoder1 = buttons[13];
            var secondAbsoluteEncoderButtons = buttons[14..26];
            var digitalButton1OfAbsoluteEncoder2 = buttons[26];
            var digitalButton2OfAbsoluteEncoder2 = buttons[27];
            var absoluteEncoderAStateWasChanged = _inputHolder.SetAbsoluteEncoderValues(0, firstAbsoluteEncoderButtons, digitalButton1OfAbsoluteEncoder1, digitalButton2OfAbsoluteEncoder1);
            var absoluteEncoderBStateWasChanged = 
                _inputHolder.SetAbsoluteEncoderValues(1, secondAbsoluteEncoderButtons, digitalButton1OfAbsoluteEncoder2, digitalButton2OfAbsoluteEncoder2);

            var clutchPaddles = _inputHolder.GetClutchPaddles();
            var paddleClutchLeftWasChanged = clutchPaddles[0].SetButtonPressed(buttons[28]);
            var paddleClutchRightWasChanged = clutchPaddles[1].SetButtonPressed(buttons[29]);

            // The short-circuit `||` is harmless here because each setter has already been called
            // above.
            if (absoluteEncoderAStateWasChanged || absoluteEncoderBStateWasChanged || paddleClutchLeftWasChanged || paddleClutchRightWasChanged)
            {
                OnInputHolderChangedEvent(_inputHolder);
            }
        }

        /// <summary>
        /// Same read-or-use-passed-data rule, using handle 4 and latestPackets[2].
        /// </summary>
        private unsafe void ReadAndParseGamepadCollection3(SteeringWheelGamepadHid3 hidData = default)
        {
            SteeringWheelGamepadHid3 gamepadHid;
            if (hidData.id == 0)
            {
                var data = safeFileHandleDAO.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol3, this.GamepadCollectionHandles[GamepadCollectionNumbers[2]]);
                if (data[0] != (byte)SteeringWheelReportId.GamepadCol3) //there was a read error and am empty package was sent
                    return;

                gamepadHid = StructUtil.Deserialize<SteeringWheelGamepadHid3>(data, 1);
                _inputHolder.latestPackets[2] = data.SubArray(2, sizeof(SteeringWheelGamepadHid3) + 1);
            }
            else
            {
                gamepadHid = hidData;
                _inputHolder.latestPackets[2] = StructUtil.Serialize(hidData);
            }

            var buttons = gamepadHid.buttons.BitfieldToBooleans();
            // Bits 0–13 are the third absolute encoder: 12 position bits and two digital buttons.
            var thirdAbsoluteEncoderButtons = buttons[..12];
            var digitalButton1OfAbsoluteEncoder3 = buttons[12];
            var digitalButton2OfAbsoluteEncoder3 = buttons[13];
            var absoluteEncoderCStateWasChanged = _inputHolder.SetAbsoluteEncoderValues(2, thirdAbsoluteEncoderButtons, digitalButton1OfAbsoluteEncoder3, digitalButton2OfAbsoluteEncoder3);

            // Each switch takes seven bits: bits 14–20 for switch 0 and bits 21–27 for switch 1.
            var kinkySwitchButtons1 = new List<bool>();
            kinkySwitchButtons1.AddRange(buttons[14..21]);
            // Only the low four bits of `hats` are used as the hat direction.
            var hatSwitchState1 = (HatSwitchInput) (gamepadHid.hats & 0xF);

            var kinkySwitchButtons2 = new List<bool>();
            kinkySwitchButtons2.AddRange(buttons[21..28]);

            var switchButtonsOneWasChanged = _inputHolder.SetKinkySwitchValues(0, kinkySwitchButtons1);
            // The non-short-circuit `|` makes sure the hat input is stored even when the switch
            // buttons already reported a change.
            var switchButtonsTwoWasChanged = _inputHolder.SetKinkySwitchValues(1, kinkySwitchButtons2) | _inputHolder.SetKinkySwitchHatSwitchInput(1, hatSwitchState1);


            if (BoolUtil.IsAnyTrue(switchButtonsOneWasChanged, switchButtonsTwoWasChanged, absoluteEncoderCStateWasChanged))
            {
                OnInputHolderChangedEvent(_inputHolder);
            }
        }
        #endregion

        /// <summary>
        /// Clearing `connected` stops the reader loops and the status poller. The poller then gets
        /// up to 500 ms to exit before it is aborted. The `disposed` flag makes repeated calls do
        /// nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    disposeRunning = true;
                    connected = false;
                    safeFileHandleDAO.Dispose();
                    ledControlService.StopWorkerThread();

                    if (_periodicSleepCheckerThread.IsAlive)
                    {
                        // Wait for the thread to exit or kill it if it fails.
                        if (!_periodicSleepCheckerThread.Join(500))
                            _periodicSleepCheckerThread.Abort();
                    }

                    disposeRunning = false;
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Runs on a pool task and signals completion through ReadyToDispose. Callers must wait for
        /// that flag before disposing, or the final commands may be lost.
        /// </summary>
        public override void PrepareForDispose()
        {
            Task.Run(() =>
            {
                // Commands still queued are discarded, so that the shutdown commands below are not
                // delayed or overridden by stale updates.
                safeFileHandleDAO.queue.Clear();
                safeFileHandleDAO._uniqueReplacementQueue.Clear();

                // Zeroes the RPM display and sends an empty flag group, so no race state stays
                // lit.
                communicationService.SendRPMData(0, true);
                communicationService.SetFlagLedGroupWithAction(new SteeringWheelFlagLedGroup());

                // Unless the wheel is already standalone, it is given rainbow settings and
                // switched to standalone LED state, so it can drive its LEDs without the host.
                if ( LedOverallState != LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE)
                {
                    USB_SET_LED_RAINBOW_SETTINGS_TYPE ledRainbowStandaloneStruct = new USB_SET_LED_RAINBOW_SETTINGS_TYPE()
                    {
                        UsbCollection = (byte)USB_COLLECTION_TYPE.USB_COLLECTION_LED,
                        UsbGroupCommand = (byte)USB_LED_GROUP_COMMAND_TYPE.LED_SET_FULL_RAINBOW_SETTINGS,
                        UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_LED_SET_STANDALONE_STATE_SETTINGS,
                        hsvValue = 64,
                        HueStart = 0,
                        HueStop = 10000,
                        Speed = -50,
                    };

                    communicationService.SendUsbCommandWithReturn(StructUtil.Serialize(ledRainbowStandaloneStruct, safeFileHandleDAO.BufferSize));
                    communicationService.SetGlobalLedStateWithAction(LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE);
                }

                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

                ReadyToDispose = true;
            });
        }


        /// <summary>
        /// Records the update state, compares the version with the online version, and queues a
        /// notification when the wheel is out of date. The state-change event is raised only when
        /// the state actually differs from what it was before the check.
        /// </summary>
        public override void CheckFirmwareVersionState()
        {
            if (FirmwareVersion.GetType() != typeof(VersionBasedFirmwareVersion))
                return;

            var oldState = FirmwareVersion.UpdateState;
            SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetDeviceIdentifier().DeviceType, (VersionBasedFirmwareVersion)FirmwareVersion);

            if (FirmwareVersion.UpdateState == UpdateState.OutDated)
            {
                DialogBoxHandler.AddToNotificationQueue("New Wheel update available.");

            }

            if (oldState != FirmwareVersion.UpdateState)
            {
                OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
            }
        }
        /// <summary>
        /// Returns whatever value firmwareString holds.
        /// </summary>
        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override void UpdateFirmware()
        {
            SoftwareUpdateService.UpdateFirmwareForRenroTorDeviceWithoutBatFiles(this);
        }

        public override void EnterBootloaderMode()
        {
            communicationService.EnterBootloaderDirectly();
        }

        /// <summary>
        /// Copies the delegate to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot cause a null invoke.
        /// </summary>
        public virtual void OnInputHolderChangedEvent(SteeringWheelInputHolder e)
        {
            var handler = InputHolderChangedEvent;
            handler?.Invoke(this, e);
        }

        protected virtual void OnProfileAppliedEvent(RenroTorSteeringWheelProfileXML e)
        {
            var handler = ProfileAppliedEvent;
            handler?.Invoke(this, e);
        }
    } 
}
