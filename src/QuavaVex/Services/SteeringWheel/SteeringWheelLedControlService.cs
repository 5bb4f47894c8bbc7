using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Preset;
using Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using QuavaVex.Utils;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;

namespace QuavaVex.Services.SteeringWheel
{
    /// <summary>
    /// Class for controlling the LEDs on a Steering Wheel
    /// </summary>
    public class SteeringWheelLedControlService
    {
        private readonly bool isDevelopmentBuild;
        //Various colors used in presets
        private static readonly Color whiteHalf = new Color(0.5f,0.5f,0.5f);
        private static readonly Color whiteLow = new Color(0.2f,0.2f,0.2f);
        private static readonly Color greenLow = new Color(0,0.2f,0);
        private static readonly Color assOrange = new Color(1f,0.184f,0f);
        /// <summary>
        /// Half the brightness of assOrange on each channel, keeping the same hue.
        /// </summary>
        private static readonly Color assOrangeHalf = new Color(assOrange.r *(0.5f), assOrange.g *(0.5f), assOrange.b *(0.5f));
         
        /// <summary>
        /// Priority Handler lists
        /// Association of Led Index in the list to the interface that lets SimData register the subscription for the Sim Data Group
        /// </summary>
        private readonly List<ILedPriorityHandler>[] _ledPriorityHandlersRpm = new List<ILedPriorityHandler>[(int)RPM_LED_TYPE.RPM_LED_NUMBER_OF_LEDS];
        private readonly List<ILedPriorityHandler>[] _ledPriorityHandlersFlag = new List<ILedPriorityHandler>[(int)FLAG_LED_TYPE.FLAG_LED_NUMBER_OF_LEDS];
        private readonly List<ILedPriorityHandler>[] _ledPriorityHandlersPush = new List<ILedPriorityHandler>[(int)PUSH_BUTTON_LED_TYPE.PUSH_BUTTON_LED_NUMBER_OF_LEDS];
        private readonly List<ILedPriorityHandler> _flagLedGroupPriorityHandlers = new List<ILedPriorityHandler>();
        
        /// <summary>
        /// Led Groups managed by this service
        /// Led Groups are objects that contain a collection of Led Priorities
        /// These priorities are sent to the firmware to determine which color/blink value to use for that led. It also marks which led group it applies to.
        /// </summary>
        private readonly SteeringWheelRpmLedGroup _ledGroupRpm = new SteeringWheelRpmLedGroup();
        private readonly SteeringWheelFlagLedGroup _ledGroupFlag = new SteeringWheelFlagLedGroup();
        private readonly SteeringWheelButtonLedGroup _ledGroupPush = new SteeringWheelButtonLedGroup();
        private readonly SteeringWheelRpmLedGroup _ledGroupRpmAutoControl = new SteeringWheelRpmLedGroup(); //Used for setting the LED preset when not in custom mode
        /// <summary>
        /// Index 0 and index 1 are the two switch groups used by SetSwitchLedColor.
        /// </summary>
        private readonly SteeringWheelSwitchLedGroup[] _ledGroupSwitches = {new SteeringWheelSwitchLedGroup(0), new SteeringWheelSwitchLedGroup(1)}; //There are two, one for left, one for right
        private SteeringWheelAbsoluteEncoderLedGroup[] _absoluteEncoderLedGroups =
            {new SteeringWheelAbsoluteEncoderLedGroup(0), new SteeringWheelAbsoluteEncoderLedGroup(1), new SteeringWheelAbsoluteEncoderLedGroup(2)};
        
        /// <summary>
        /// Data buffers to send to the firmware. These add up to 18 priorities to determine which LedPriority level to use
        /// </summary>
        private SteeringWheelSimDataBuffer _simDataBufferRpm = new SteeringWheelSimDataBuffer(SteeringWheelRpmLedGroup.simDataBufferLength, SteeringWheelLedGroupType.RPM);
        private SteeringWheelSimDataBuffer _simDataBufferFlag = new SteeringWheelSimDataBuffer(SteeringWheelFlagLedGroup.simDataBufferLength, SteeringWheelLedGroupType.Flag);
        private SteeringWheelSimDataBuffer _simDataBufferPush = new SteeringWheelSimDataBuffer(SteeringWheelButtonLedGroup.simDataBufferLength, SteeringWheelLedGroupType.PushButton);
        
        /// <summary>
        /// 3 priorities per led. Each led can be told via data buffer to 3 priorities. This 2d array says which ILedPriorityHandler (identified by ledIndex x 3) is related to that priority
        /// </summary>
        private readonly ILedPriorityHandler[,] _existingPrioritiesForFwRpm = new ILedPriorityHandler[(int)RPM_LED_TYPE.RPM_LED_NUMBER_OF_LEDS, SteeringWheelRpmLed.PrioritiesCount];
        private readonly ILedPriorityHandler[,] _existingPrioritiesForFwFlag = new ILedPriorityHandler[(int)FLAG_LED_TYPE.FLAG_LED_NUMBER_OF_LEDS, SteeringWheelFlagLed.PrioritiesCount];
        private readonly ILedPriorityHandler[,] _existingPrioritiesForFwPush = new ILedPriorityHandler[(int)PUSH_BUTTON_LED_TYPE.PUSH_BUTTON_LED_NUMBER_OF_LEDS, SteeringWheelButtonLed.PrioritiesCount];
        
        //Resources needed from other services

        private ConcurrentDictionary<KeyShort, Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects.SimDataObject<KeyShort>> SimDataSubscriptions =
            SimDataSubscriptionService.SimDataSubscriptions;
        
        private ConcurrentDictionary<FIA_Flags, Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects.SimDataBool<FIA_Flags>> SimDataSubscriptionsFlags =
            SimDataSubscriptionService.SimDataSubscriptionsFlags;
        /// <summary>
        /// Communication service session
        /// </summary>
        private readonly SteeringWheelCommunicationService _communicationService;
        
        /// <summary>
        /// Steering wheel device object
        /// </summary>
        private readonly RenroTorSteeringWheel _steeringWheel;
        
        /// <summary>
        /// LED Controller on a thread
        /// </summary>
        private Thread _worker;
        
        /// <summary>
        /// Signal to shutdown service at end of profile
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        
        /// <summary>
        /// Signal for when the Led Thread is paused when the sim is not running
        /// </summary>
        private readonly ManualResetEvent _pauseEvent=new ManualResetEvent(false);
        
        /// <summary>
        /// if the profile should override sim or preset control
        /// </summary>
        private bool _profileOverridesSimControl;
        
        /// <summary>
        /// RPM limit for blink color TURNED ON (changed directly for faster response)
        /// </summary>
        private float GCblinkLimit = 96f;
        
        /// <summary>
        /// RPM limit to turn on last LED (changed directly for faster response)
        /// </summary>
        private float rpmActiveMin = 80f;
        /// <summary>
        /// The setting for the Sim control mode. This is a dropdown in the ui
        /// </summary>
        private ShiftLightDropdownSettings _shiftLightDropdownSetting;
        
        /// <summary>
        /// Public toogle for if the profile takes control of the RPM Lights
        /// </summary>
        public bool ProfileOverridesSimControl
        {
            get => _profileOverridesSimControl;
            set
            {
                // Setting the same value does nothing, so the mode is not reapplied and nothing is
                // resent.
                if (value == _profileOverridesSimControl) return;
                _profileOverridesSimControl = value;
                // Any change picks the RPM mode again, which applies the profile, preset or sim
                // control values at once.
                SetRpmControlModeBasedOnRunningSim();
            }
        }
        /// <summary>
        /// Mode that dictates how Shift Lights should react to user/sim values
        /// </summary>
        private RpmLedControlMode _rpmLedControlMode;

        public bool FlashAtOsp { get; set; }
        /// <summary>
        /// Last Rev Percent value for checking movement
        /// </summary>
        private double originalRevLastVal;
        /// <summary>
        /// Last gear value for checking movement
        /// </summary>
        private int gearLastVal;
        
        /// <summary>
        /// Used to identify if the wheel UI is active or not (so color changes only get registered if it is active)
        /// </summary>
        public bool wheelUiActive;
        
        /// <summary>
        /// The setting for the Sim control mode. This is a dropdown in the ui
        /// </summary>
        public ShiftLightDropdownSettings ShiftLightDropdownSetting
        {
            get => _shiftLightDropdownSetting;
            set
            {
                // Setting the same value does nothing. Under profile override, a new setting is
                // stored but not applied.
                if (value == _shiftLightDropdownSetting) return;
                _shiftLightDropdownSetting = value;
                if (!_profileOverridesSimControl)
                {
                    SetRpmLedValues(_steeringWheel.currentProfileGuid);
                }
            }
        }
        /// <summary>
        /// Mode that dictates how Shift Lights should react to user/sim values
        /// </summary>
        public RpmLedControlMode RpmLedControlMode => _rpmLedControlMode;

        /// <summary>
        /// Current connection state for sim data.
        /// </summary>
        private ConnectionState _connectionState;
        
        /// <summary>
        /// Set to true if connectionState is changed
        /// </summary>
        private bool connectionStateChanged=false;

        /// <summary>
        /// Debug state override for faster development
        /// </summary>
        private bool debugLedStateOverride = false;

        private DateTime debugLedStateOverrideTime;
        
        /// <summary>
        /// Allows for debugging LEDs without setting LED overall state to LED State Standalone
        /// Allows for use of configured Update Subscriptions to test using the UI (such as setting LED priorities)
        /// This state is overriden after 120 seconds
        /// </summary>
        public bool GamescomJankDebugLedStateOverride
        {
            get => debugLedStateOverride;
            set
            {
                debugLedStateOverride = value;
                // Each set restarts the debug window, so the worker waits another
                // debugLedStateOverrideTimeLimit seconds before handing the LEDs back.
                debugLedStateOverrideTime = DateTime.Now;
            }
        }
        /// <summary>
        /// GamescomJank
        /// this function is just for GamesComDemo, we need a fast way to change the blinkLimit and use a fixed active limit
        /// 
        /// RPM limit for blink color TURNED ON (changed directly for faster response)
        /// </summary>
        public float GamescomJankBlinkLimit
        {
            get => GCblinkLimit;
            set
            {
                GCblinkLimit = value;
                GamescomJankSetRpmLights();
            }
        }
        /// <summary>
        /// GamescomJank
        /// this function is just for GamesComDemo, we need a fast way to change the blinkLimit and use a fixed active limit
        ///
        /// RPM limit to turn on last LED (changed directly for faster response)
        /// </summary>
        public float GamescomJankRpmActiveMin
        {
            get => rpmActiveMin;
            set
            {
                rpmActiveMin = value;
                GamescomJankSetRpmLights();
            }
        }
        //How long to keep the Led Priority Handlers on the steering wheel before sending an inactive state again
        private float debugLedStateOverrideTimeLimit=120;

        /// <summary>
        /// Creates the service for a steering wheel, prepares the priority handler lists and the worker thread
        /// </summary>
        /// <param name="communicationService">Communication service session of the wheel</param>
        /// <param name="steeringWheel">Steering wheel device object</param>
        public SteeringWheelLedControlService(SteeringWheelCommunicationService communicationService, RenroTorSteeringWheel steeringWheel)
        {
            for (int i = 0; i < _ledPriorityHandlersRpm.Length; i++)
            {
                _ledPriorityHandlersRpm[i] = new List<ILedPriorityHandler>();
            }
            for (int i = 0; i < _ledPriorityHandlersFlag.Length; i++)
            {
                _ledPriorityHandlersFlag[i] = new List<ILedPriorityHandler>();
            }
            for (int i = 0; i < _ledPriorityHandlersPush.Length; i++)
            {
                _ledPriorityHandlersPush[i] = new List<ILedPriorityHandler>();
            }
            _communicationService = communicationService;
            _steeringWheel = steeringWheel;
            // The thread is only created here. It starts in StartService.
            _worker = new Thread(new ParameterizedThreadStart(RunLedControl));
        }

        /// <summary>
        /// This is called to set up blink and active limits for the RPM LEDS
        /// Ramp up starting at the active minimum, one step per LED
        /// Blink at the blink limit and above
        ///
        /// These can be set via user interface configurations
        /// </summary>
        private void GamescomJankSetRpmLights()
        {
            for (int i = 0; i < _ledGroupRpm.Leds.Length; i++)
            {
                _ledGroupRpm.Leds[i] = new SteeringWheelRpmLed()
                {
                    LedIndex = (byte)i,
                    RpmActiveLimit = (i +rpmActiveMin),
                    BlinkActiveColor = new LedColor(new Color(0f, 0f, 0.2f), 128), //All zones have blue blinky
                    RpmBlinkLimit = GCblinkLimit
                };
                //Left zone - red
                if (i < 5)
                {
                    ((SteeringWheelRpmLed) _ledGroupRpm.Leds[i]).ActiveColor =
                        new LedColor(new Color(0.2f, 0f, 0f), 128);
                }
                //Middle zone - green
                else if (i < 10)
                {
                    ((SteeringWheelRpmLed) _ledGroupRpm.Leds[i]).ActiveColor =
                        new LedColor(greenLow, 128);
                }
                //Right zone - blue
                else if (i < 15)
                {
                    ((SteeringWheelRpmLed) _ledGroupRpm.Leds[i]).ActiveColor =
                        new LedColor(new Color(0f, 0f, 0.2f), 128);
                }
            }
            // The group is sent before its RPM LEDs, so the limits apply to the group's current
            // state.
            _communicationService.SetLedGroupWithAction(_ledGroupRpm);
            _communicationService.SetRpmLedsWithAction(_ledGroupRpm.Leds.Cast<SteeringWheelRpmLed>().ToArray());
        }
        /// <summary>
        /// Public method to set Led RPM Values
        ///
        /// Save chosen led control mode and led control values and pass to function SetRpmLedValues where logic is defined
        /// </summary>
        public void SetRpmLedControlMode(RpmLedControlMode mode, Guid profileGuid = default)
        {
            _rpmLedControlMode = mode;
            SetRpmLedValues(profileGuid);
        }
        
        /// <summary>
        /// Method for setting individual rpm values from the visual ui sliders
        /// </summary>
        public void SetRpmLedValues(int index, float activeValue, float blinkLimit)
        {
            //profileOverridesSimControl functionality is added in this function
            if(index >= _ledGroupRpm.Leds.Length) return;
            
            if (index < 0)
            {
                return;
            }
            
            SteeringWheelRpmLed rpmLed = (SteeringWheelRpmLed) _ledGroupRpm.Leds[index];
            
            //Check if previous settings differ significantly, if not then abort
            if (Math.Abs(rpmLed.RpmActiveLimit - activeValue) < 0.01 && Math.Abs(rpmLed.RpmBlinkLimit-blinkLimit) < 0.01) return;
            rpmLed.RpmActiveLimit = activeValue;
            rpmLed.RpmBlinkLimit = blinkLimit;
            // Without profile override, the value is only stored and reaches the device the next
            // time the profile is applied.
            if (_profileOverridesSimControl)
            {
                _communicationService.SetRpmLedWithAction(rpmLed);
            }
        }
        
        /// <summary>
        /// Method to check if RPM Led values are currently set to blink
        /// </summary>
        /// <returns>True if blinking is enabled, else False</returns>
        public bool IsRpmBlinkEnabled()
        {
            // Blinking counts as enabled if any LED has a blink limit of 100 or less. Any value
            // above 100, such as 255, is a limit the percent bar never reaches.
            return _ledGroupRpm.Leds.Cast<SteeringWheelRpmLed>().Any(led => led.RpmBlinkLimit <= 100);
        }
        
        /// <summary>
        /// Method to set blink values if user selects blinking/not blinking option
        /// </summary>
        public void SetRpmBlinkLimits(float blinkLimit)
        {
            //If blinkLimit is above 100, then we are disabling blinking
            SetAllRpmLedBlinkLimits(blinkLimit);
        }

        //NOTE: Any further LED groups added will need to be included in here and ClearPrioritiesForGroup
        public void ClearAllPriorities()
        {
            ClearPrioritiesForGroup(_ledGroupRpm);
            ClearPrioritiesForGroup(_ledGroupFlag);
            ClearPrioritiesForGroup(_ledGroupPush);
            ClearPrioritiesForGroup(_ledGroupSwitches[0]);
            ClearPrioritiesForGroup(_ledGroupSwitches[1]);
            //Clear existing priority id arrays to re-evaluate what to send next time the fw is updated
            ClearExistingPrioritiesArray(_existingPrioritiesForFwRpm);
            ClearExistingPrioritiesArray(_existingPrioritiesForFwFlag);
            ClearExistingPrioritiesArray(_existingPrioritiesForFwPush);
        }
        
        /// <summary>
        /// Clears all ledPriorityHandlers OnDestroy
        /// </summary>
        public void ClearAllPriorityHandlerLists()
        {
            foreach (var flag in _ledPriorityHandlersFlag)
            {
                lock (flag) flag.Clear();
            }
            foreach (var push in _ledPriorityHandlersPush)
            {
                lock (push) push.Clear();
            }
            foreach (var rpm in _ledPriorityHandlersRpm)
            {
                lock (rpm) rpm.Clear();
            }
            lock (_flagLedGroupPriorityHandlers) _flagLedGroupPriorityHandlers.Clear();
        }
        
        /// <summary>
        /// Keeps track of existing priorities that get sent to the device.
        /// This is used to store what is getting swapped out or retained every time we call args
        /// Clear out the priorities sent to the device after we send to reset them to account for changes in priorities
        /// </summary>
        /// <param name="existingPriorityHandlers"></param>
        private void ClearExistingPrioritiesArray(ILedPriorityHandler[,] existingPriorityHandlers)
        {
            for (int i = 0; i < existingPriorityHandlers.GetLength(0); i++)
            {
                for (int j = 0; j < existingPriorityHandlers.GetLength(1); j++)
                {
                    existingPriorityHandlers[i, j] = null;
                }
            }
        }
        
        /// <summary>
        /// Clears out all the simDataBuffers
        /// This means that we will define the LED cluster if we have priorities in queue (priorityHandlers) again
        /// </summary>
        public void ClearAllSimDataBuffers()
        {
            // The bar is set to zero before the buffers are emptied, so the shift lights go off
            // along with the priority data.
            _communicationService.SendRPMData(0,true);
            _simDataBufferRpm.ClearBuffer();
            _simDataBufferFlag.ClearBuffer();
            _simDataBufferPush.ClearBuffer();
            _communicationService.SendSimDataBuffersWithAction(new[]
            {
                _simDataBufferRpm,
                _simDataBufferFlag,
                _simDataBufferPush
            });

            // The flag group is reset to an empty priority and sent, so no flag stays lit after
            // the buffers are cleared.
            _ledGroupFlag.priority = new SteeringWheelFlagLedGroupPriority();
            _communicationService.SetFlagLedGroupWithAction(_ledGroupFlag);
        }
        
        /// <summary>
        /// Stop thread that is controlling the led group(s)
        /// </summary>
        public void StopWorkerThread()
        {
            // signal service to stop, waking it if it waits for a sim
            _stopEvent.Set();
            _pauseEvent.Set();
        }
        
        /// <summary>
        /// Starts the service by setting up the worker thread and setting event subscriptions
        /// </summary>
        public void StartService()
        {
            // A thread can be started only once. Later calls while it runs return here, and a
            // thread that has ended cannot be started again.
            if (_worker.IsAlive) return;
            _worker.Start();
            
            // The handler runs with the current value before it is subscribed, so a sim that was
            // already running before this service started is not missed.
            var originalValue = GlobalData.SimRunning;//check if event already sent
            OnSimRunningChangedEvent(null, originalValue);//Run event to ensure events get set if needed
            GlobalData.SimRunningChangedEvent += OnSimRunningChangedEvent;//Now use event for future sim running changes

            //Add check if an event already got sent/if sim is running
            _connectionState = GlobalData.ConnectionInfo;
            GlobalData.ConnectionStateChangedEvent += OnConnectionStateChangedEvent;
        }
        /// <summary>
        /// Checks if the worker thread is running or not
        /// </summary>
        /// <returns>value if worker thread is running</returns>
        public bool IsWorkerAlive()
        {
            return _worker.IsAlive;
        }
        
        /// <summary>
        /// Reacts to a change in if sim is running or not. This pauses/starts the worker thread
        /// </summary>
        /// <param name="sender">sender of the event. SimData</param>
        /// <param name="simID">Sim ID of the sim that changed to a running state (or none). will be None if a sim turned off</param>
        private void OnSimRunningChangedEvent(object sender, Sim_ID simID)
        {
            // Sim_ID.None pauses the worker. Any other ID resumes it and chooses the RPM mode for
            // that sim.
            if (simID == Sim_ID.None)
            {
                _pauseEvent.Reset();
            }
            else
            {
                _pauseEvent.Set();
                SetRpmControlModeBasedOnRunningSim();
            }
        }

        /// <summary>
        /// Reacts to connection state change triggering
        /// </summary>
        /// <param name="sender">sender of the event. SimData</param>
        /// <param name="connectionState">connection state as transmitted by sim data event</param>
        private void OnConnectionStateChangedEvent(object sender, ConnectionState connectionState)
        {
            _connectionState = connectionState;
            // Read by the worker thread to clear the device once after the change.
            connectionStateChanged = true;
            ErrorInformer.AddErrorMessage("Connection State Changed Event Occured");
        }


        /// <summary>
        /// Based on whether a sim is running or we have profile settings selected determines what RPM led mode to set.
        /// </summary>
        public void SetRpmControlModeBasedOnRunningSim()
        {
            // Profile override always wins. Otherwise Test is forced to sim control, and other
            // sims use sim control only if their data dictionary has OrigRevPercent. Everything
            // else falls back to Preset.
            if (_profileOverridesSimControl)
            {
                SetRpmLedControlMode(RpmLedControlMode.ProfileOverride, _steeringWheel.currentProfileGuid);
                return;
            }
            var simRunning = GlobalData.SimRunning;
            //TEST is an edge case because it uses the RPM_Bar key
            if (simRunning == Sim_ID.Test)
            {
                SetRpmLedControlMode(RpmLedControlMode.SimControl);
                return;
            }

            var availableKeysDictionary = GlobalData.GetDataDictionary(simRunning);
            // A running sim with no dictionary leaves the mode unchanged. With Sim_ID.None, the
            // check below short-circuits before the dictionary is used and Preset is chosen.
            if (availableKeysDictionary == null && simRunning != Sim_ID.None) {
                ErrorInformer.AddMessageWithTrace(
                    $"No available data dictionary for sim ID: {simRunning}",
                    Environment.StackTrace);
                return;
            }

            if (simRunning != Sim_ID.None && availableKeysDictionary.ContainsKey(KeyShort.OrigRevPercent))
            {
                SetRpmLedControlMode(RpmLedControlMode.SimControl);
                return;
            }
            
            SetRpmLedControlMode(RpmLedControlMode.Preset);
        }

        /// <summary>
        /// Method to set Rpm Led Values based on RpmLedControlMode
        /// </summary>
        /// <param name="profileGuid">
        /// Only needed if using profile mode
        /// </param>
        private void SetRpmLedValues(Guid profileGuid = default)
        {
            //profileOverridesSimControl functionality is added in this function
            switch (_rpmLedControlMode)
            {
                case RpmLedControlMode.ProfileOverride:
                    // An empty Guid does nothing in ProfileOverride mode, so the LED values are
                    // left unchanged.
                    if (profileGuid != Guid.Empty)
                    {
                        SetRpmLedValuesFromProfile(profileGuid);
                    }
                    break;
                case RpmLedControlMode.SimControl:
                    SetRpmLedValuesForSimControlMode();
                    break;
                case RpmLedControlMode.Preset:
                    SetRpmLedValuesFromPreset();
                    break;
                default:
                    // Reached only by a RpmLedControlMode value that none of the cases above
                    // handles.
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Filters shift lights across 15 led positions by converting to
        /// the format that SliderGroupRuleset is expecting so we can use SliderGroupRuleset functions
        /// </summary>
        private void SetRpmLedValuesForSimControlMode()
        {
            // The cast requires the auto-control group's Leds array to be a SteeringWheelRpmLed
            // array.
            var simRelatedLeds = (SteeringWheelRpmLed[])_ledGroupRpmAutoControl.Leds;
            
            //reset so any sim related shift light changes are re-evaluated
            for (int i = 0; i < _existingPrioritiesForFwRpm.GetLength(0); i++)
            {
                for (int j = 0; j < _existingPrioritiesForFwRpm.GetLength(1); j++)
                {
                    _existingPrioritiesForFwRpm[i, j] = null;
                }
            }

            // Spreads the bar evenly over 100 percent. With 15 LEDs each step is 6.67, so the
            // limits are 6.67, 13.33 and so on up to 100 on the last LED.
            float reDefinedStep = 100.0f / simRelatedLeds.Length;

            // Read from the user-facing group before the auto-control group is overwritten, so the
            // user's blink choice carries over.
            bool isRpmBlinkEnabled = IsRpmBlinkEnabled();//also used in switch class, same value for both
            for (int i = 0; i < simRelatedLeds.Length; i++)
            {
                // Colours are copied from _ledGroupRpm by index. Both groups must hold at least as
                // many LEDs as the auto-control group.
                simRelatedLeds[i] = new SteeringWheelRpmLed()
                {
                    LedIndex = (byte)i,
                    RpmActiveLimit = reDefinedStep * (i + 1),
                    ActiveColor = ((SteeringWheelRpmLed) _ledGroupRpm.Leds[i]).ActiveColor,
                    BlinkActiveColor = ((SteeringWheelRpmLed) _ledGroupRpm.Leds[i]).BlinkActiveColor,
                    RpmBlinkLimit = isRpmBlinkEnabled? 110 :255
                };
            }

            // The even values are treated as left-to-right limits and then reordered by the
            // ruleset of the chosen dropdown setting.
            SliderGroupRuleset sliderGroupRuleset = SliderGroupRuleset.GetRulesetFromShiftLightSetting(ShiftLightDropdownSetting);

            var convertToRuleset = simRelatedLeds.Select(x => x.RpmActiveLimit).ToList();

            convertToRuleset = sliderGroupRuleset.ConvertValuesFromLeftToRightToRuleset(convertToRuleset);
            
            for (int i = 0; i < simRelatedLeds.Length; i++)
            {
                simRelatedLeds[i].RpmActiveLimit = convertToRuleset[i];
            }

            _steeringWheel.communicationService.SetRpmLedsWithAction(simRelatedLeds, true);
        }
        /// <summary>
        /// Applies the profile's limits and colours to the user-facing group and sends them.
        /// profile.rpmLeds must have at least as many entries as the group has LEDs.
        /// </summary>
        private void SetRpmLedValuesFromProfile(Guid guid)
        {
            RenroTorSteeringWheelProfileXML profile = SteeringWheelProfileManager.GetProfile(guid);
            //Apply rpm settings
            _steeringWheel.communicationService.SetLedGroupWithAction(_ledGroupRpm);
            for (int i = 0; i < _ledGroupRpm.Leds.Length; i++)
            {
                ((SteeringWheelRpmLed)_ledGroupRpm.Leds[i]).RpmActiveLimit = profile.rpmLeds[i].activeLimit;
                ((SteeringWheelRpmLed)_ledGroupRpm.Leds[i]).RpmBlinkLimit = profile.rpmLeds[i].blinkLimit;
                ((SteeringWheelRpmLed)_ledGroupRpm.Leds[i]).ActiveColor = profile.rpmLeds[i].activeColor;
                ((SteeringWheelRpmLed)_ledGroupRpm.Leds[i]).BlinkActiveColor = profile.rpmLeds[i].blinkColor;
            }
            _steeringWheel.communicationService.SetRpmLedsWithAction(_ledGroupRpm.Leds.Cast<SteeringWheelRpmLed>().ToArray());
        }

        /// <summary>
        /// Same flow as sim control mode, but the active limits come from the linear preset instead
        /// of even steps.
        /// </summary>
        private void SetRpmLedValuesFromPreset()
        {
            var simRelatedLeds = (SteeringWheelRpmLed[]) _ledGroupRpmAutoControl.Leds;
            
            //reset so any sim related shift light changes are re-evaluated
            for (int i = 0; i < _existingPrioritiesForFwRpm.GetLength(0); i++)
            {
                for (int j = 0; j < _existingPrioritiesForFwRpm.GetLength(1); j++)
                {
                    _existingPrioritiesForFwRpm[i, j] = null;
                }
            }
            
            bool isRpmBlinkEnabled = IsRpmBlinkEnabled();
            // The preset comes from the sim that is running when this is called. Its values give
            // one percentage per LED for the auto-control group.
            ShiftLightPresetLinear linearPreset = ShiftLightPresetService.GetLinearPreset(GlobalData.SimRunning);
            var presetPercentageValues = linearPreset.GetValues(simRelatedLeds.Length);
            for (int i = 0; i < simRelatedLeds.Length; i++)
            {
                simRelatedLeds[i] = new SteeringWheelRpmLed
                {
                    LedIndex = (byte)i,
                    RpmActiveLimit = presetPercentageValues[i],
                    ActiveColor = ((SteeringWheelRpmLed) _ledGroupRpm.Leds[i]).ActiveColor,
                    BlinkActiveColor = ((SteeringWheelRpmLed) _ledGroupRpm.Leds[i]).BlinkActiveColor,
                    RpmBlinkLimit = isRpmBlinkEnabled? linearPreset.BlinkValue : 255
                };
            }

            SliderGroupRuleset sliderGroupRuleset = SliderGroupRuleset.GetRulesetFromShiftLightSetting(ShiftLightDropdownSetting);

            var convertToRuleset = simRelatedLeds.Select(x => x.RpmActiveLimit).ToList();

            convertToRuleset = sliderGroupRuleset.ConvertValuesFromLeftToRightToRuleset(convertToRuleset);
            
            for (int i = 0; i < simRelatedLeds.Length; i++)
            {
                simRelatedLeds[i].RpmActiveLimit = convertToRuleset[i];
            }

            _steeringWheel.communicationService.SetRpmLedsWithAction(simRelatedLeds, true);
        }

        /// <summary>
        /// Applies the blink settings of rpm LEDs
        /// </summary>
        /// <param name="blinkLimit">value to change led priority blink limtis to. higher than 100 means off</param>
        private void SetAllRpmLedBlinkLimits(float blinkLimit)
        {
            // The new limit is stored on the user-facing group in every mode, so IsRpmBlinkEnabled
            // reflects it right away.
            foreach (SteeringWheelLed led in _ledGroupRpm.Leds)
            {
                ((SteeringWheelRpmLed) led).RpmBlinkLimit = blinkLimit;
            }

            if (_profileOverridesSimControl)
            {
                _steeringWheel.communicationService.SetRpmLedsWithAction(_ledGroupRpm.Leds.Cast<SteeringWheelRpmLed>().ToArray(),true);
            }
            else
            {
                // Outside profile override, the auto-control group is rebuilt. It reads the blink
                // state and colours from the user-facing group.
                SetRpmLedValues();
            }
        }
        
        /// <summary>
        /// SetTestLedPriorities used for profile testing to create an RPM/Flag/Push Button Light show to test whether the
        /// existing led priorities are correct
        /// </summary>
        public void SetTestLedPriorities()
        {
            LedPriority priorityDrsOn = new LedPriority()
            {
                activeColor = new LedColor(greenLow, 127),
                activeValue = 1
            };

            LedPriority priorityOff = new LedPriority()
            {
                activeColor = new LedColor(greenLow, 127),
                activeValue = 1
            };

            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 0,
                new LedPriorityHandler<KeyShort>(KeyShort.DRS, priorityDrsOn, 10));
            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 0,
                new LedPriorityHandler<KeyShort>(KeyShort.DrsAllowed, priorityOff, 20));

            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 1,
                new LedPriorityHandler<KeyShort>(KeyShort.DRS, priorityDrsOn, 10));
            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 1,
                new LedPriorityHandler<KeyShort>(KeyShort.DrsAllowed, priorityOff, 20));

            LedPriority priorityWhite = new LedPriority()
            {
                blinkActiveColor = new LedColor(assOrange, 128),
                blinkRateMs = 100,
                blinkValue = 1
            };

            AddLedPriorityHandler(SteeringWheelLedGroupType.PushButton, 0,
                new LedPriorityHandler<KeyShort>(KeyShort.DRS, priorityDrsOn, 10));
            AddLedPriorityHandler(SteeringWheelLedGroupType.PushButton, 0,
                new LedPriorityHandler<KeyShort>(KeyShort.DrsAllowed, priorityWhite, 20));

            LedPriority priorityDrsAllowedOn = new LedPriority()
            {
                activeColor = new LedColor(greenLow, 127),
                activeValue = 1
            };

            LedPriority priorityDrsAllowedOff = new LedPriority()
            {
                activeColor = new LedColor(Color.black, 127),
                activeValue = 1
            };

            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 2,
                new LedPriorityHandler<KeyShort>(KeyShort.DRS, priorityDrsAllowedOn, 0));
            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 2,
                new LedPriorityHandler<KeyShort>(KeyShort.DrsAllowed, priorityDrsAllowedOff, 1));

            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 3,
                new LedPriorityHandler<KeyShort>(KeyShort.DRS, priorityDrsAllowedOn, 0));
            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 3,
                new LedPriorityHandler<KeyShort>(KeyShort.DrsAllowed, priorityDrsAllowedOff, 1));

            LedPriority priorityDrsAllowedBlink = new LedPriority()
            {
                activeColor = new LedColor(Color.black, 127),
                activeValue = 1
            };

            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 4,
                new LedPriorityHandler<KeyShort>(KeyShort.DRS, priorityDrsAllowedBlink, 0));
            AddLedPriorityHandler(SteeringWheelLedGroupType.RPM, 4,
                new LedPriorityHandler<KeyShort>(KeyShort.DrsAllowed, priorityDrsAllowedOff, 1));
            
            CheckActivePrioritiesAndBuildSimDataBufferForAllGroups();
        }

        
        /// <summary>
        /// Clears out the priorities. This makes sure we don't get the remnants of a priority stuck on a peripheral
        /// </summary>
        private void ClearPrioritiesForGroup(SteeringWheelLedGroup ledGroup)
        {
            // One empty priority is shared by every slot of the group, and the whole group is then
            // sent once.
            LedPriority blankPriority = new LedPriority();
            
            // Clear all priorities in the collection
            foreach (SteeringWheelLed led in ledGroup.Leds)
            {
                for (int i = 0; i < led.priorities.Length; i++)
                {
                    led.priorities[i] = blankPriority;
                }
            }
            _communicationService.SetLedsPrioritiesWithAction(ledGroup.Leds);
        }
        
        /// <summary>
        /// Adds a LED Priority Handler to the wheel device
        /// Priorities can control RPM, Flag, Rotary, Push Button, and Rocker Switch LEDS
        /// 
        /// Order of priorities are determined by Ipriority priority level. Low numbers get first dibs on 3 priority slots we have per led
        /// </summary>
        /// <param name="ledGroupType">What type of led group are you controlling</param>
        /// <param name="ledIndex">Which LED in the group you want to change</param>
        /// <param name="priorityHandler">Priority handler containing the priority, sim data, and class information to translate sim data into correct type for checking priority logic</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public void AddLedPriorityHandler(SteeringWheelLedGroupType ledGroupType, int ledIndex, ILedPriorityHandler priorityHandler)
        {
            List<ILedPriorityHandler>[] relevantHandlers;
            SteeringWheelSimDataBuffer relevantBuffer;
            switch (ledGroupType)
            {
                case SteeringWheelLedGroupType.RPM:
                    relevantHandlers = _ledPriorityHandlersRpm;
                    relevantBuffer = _simDataBufferRpm;
                    break;
                case SteeringWheelLedGroupType.Flag:
                    relevantHandlers = _ledPriorityHandlersFlag;
                    relevantBuffer = _simDataBufferFlag;
                    break;
                case SteeringWheelLedGroupType.PushButton:
                    relevantHandlers = _ledPriorityHandlersPush;
                    relevantBuffer = _simDataBufferPush;
                    break;
                // These group types are reported and ignored instead of throwing, so callers keep
                // running.
                case SteeringWheelLedGroupType.Rotary:
                    ErrorInformer.AddErrorMessage("SteeringWheelLedControlService.AddLedPriorityHandler Data- Rotary type not supported yet.");
                    return;
                case SteeringWheelLedGroupType.RockerSwitch:
                    ErrorInformer.AddErrorMessage("SteeringWheelLedControlService.AddLedPriorityHandler Data- RockerSwitch type not supported yet.");
                    return;
                case SteeringWheelLedGroupType.FlagGroup:
                    ErrorInformer.AddErrorMessage("SteeringWheelLedControlService.AddLedPriorityHandler Data- FlagGroup type not supported. Use AddFlagLedGroupPriorityHandler");
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ledGroupType), ledGroupType, null);
            }
            
            // ledIndex must be between 0 and the group's LED count minus 1. Otherwise the array
            // access throws.
            lock (relevantHandlers[ledIndex])
            {
                relevantHandlers[ledIndex].Add(priorityHandler);
            
                //Sort by Priority Level each time a new handler is added
                SortByPriorityLevel(relevantHandlers[ledIndex]);
            }
            
            //Register new priority handler with the sim data buffer. Must first have the handler check its SimDataSubscription for the correct type of LED logic check
            ISimData simData = CheckSimDataSubscriptionsForKey(priorityHandler);
            relevantBuffer.AddSimDataObject(simData);
            relevantBuffer.RegisterLedPriorityHandler(simData, priorityHandler);
        }
        /// <summary>
        /// Add flag group priority handler. This assumes the priorityHandler is of the right generic type. There can never be a mismatch with this approach
        /// </summary>
        /// <param name="ledGroupPriorityHandler">Priority handler containing the priority and generic-typed sim data for checking priority logic</param>
        /// <typeparam name="T">Generic type that is based on the type of flag being interfaced with. Ensures we can assume correct sim data generic type</typeparam>
        public void AddFlagLedGroupPriorityHandler<T>(SteeringWheelFlagLedGroupPriorityHandler<T> ledGroupPriorityHandler) where T : Enum
        {
            //Add priority handler to collection at ledIndex
            lock (_flagLedGroupPriorityHandlers)
            {
                _flagLedGroupPriorityHandlers.Add(ledGroupPriorityHandler);
                SortByPriorityLevel(_flagLedGroupPriorityHandlers);
            }
            
            //Register new priority handler with the sim data buffer. Must first have the handler check its SimDataSubscription for the correct type of LED logic check
            CheckSimDataSubscriptionsForKey(ledGroupPriorityHandler);
        }
        /// <summary>
        /// Removes the flag led group handler. This is used in changing of the priority handler to the new one
        /// You might have a dirty field of the older value which could cause the priority hanlder to populate the priority twice
        /// </summary>
        /// <param name="identifier"></param>
        /// <typeparam name="T"></typeparam>
        public void RemoveFlagLedGroupPriorityHandler<T>(T identifier) where T : Enum
        {
            // The lookup runs outside the lock and only the removal is locked. If several handlers
            // share an identifier, only the first is removed.
            var handlerToRemove = _flagLedGroupPriorityHandlers.FirstOrDefault(x => identifier.Equals(x.Identifier));
            if (handlerToRemove != null)
            {
                lock (_flagLedGroupPriorityHandlers)
                {
                    _flagLedGroupPriorityHandlers.Remove(handlerToRemove);
                }
            }
        }

        /// <summary>
        /// Manually sets Rpm Led Color of an LED
        /// </summary>
        /// <param name="index">LED to modify</param>
        /// <param name="activeColor">Active Color of Led</param>
        /// <param name="blinkColor">Blink Color of Led</param>
        public void SetRpmLedColor(int index, Color activeColor, Color blinkColor)
        {
            var rpmLeds = (SteeringWheelRpmLed[]) _ledGroupRpm.Leds;
            if(index >= rpmLeds.Length) return;
            if (index < 0)
            {
                return;
            }
            
            // Changes the colour objects in place. Outside profile override, the auto-control
            // group is rebuilt so that it copies the new colours.
            rpmLeds[index].ActiveColor.color = activeColor;
            rpmLeds[index].BlinkActiveColor.color = blinkColor;
            if (ProfileOverridesSimControl)
            {
                _communicationService.SetRpmLedWithAction(rpmLeds[index]);
            }
            else
            {
                SetRpmLedValues();
            }
        }
        /// <summary>
        /// Manually sets Push Button Led Color of an LED
        /// </summary>
        /// <param name="index">LED to modify</param>
        /// <param name="activeColor">Active Color of Led</param>
        /// <param name="inactiveColor">Inactive Color of Led</param>
        public void SetPushButtonLedColor(int index, Color activeColor, Color inactiveColor)
        {
            var pushButtonLeds = (SteeringWheelButtonLed[]) _ledGroupPush.Leds;
            if(index >= pushButtonLeds.Length) return;
            if (index < 0)
            {
                return;
            }
            
            // The colours are changed in place and only this LED's priorities are resent.
            pushButtonLeds[index].activeColor.color = activeColor;
            pushButtonLeds[index].inactiveColor.color = inactiveColor;
            _communicationService.SetLedPrioritiesWithAction(pushButtonLeds[index]);
        }
        /// <summary>
        /// Sets the switch color for both LEDs on a switch (left and right for rocker styles)
        /// </summary>
        /// <param name="index">Index of the group, which should be device specific (0 or 1)</param>
        /// <param name="activeColor">Color when digital out is high</param>
        /// <param name="inactiveColor">Color when digital is low. default is black/off</param>
        public void SetSwitchLedColor(int index, Color activeColor, Color inactiveColor = default)
        {
            // Switch groups are indexed 0 and 1. Both out-of-range cases are reported and ignored.
            if (index < 0)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Index for switch led group was negative: {index}." +
                    "This is not allowed", Environment.StackTrace);
                return;
            }
            if (index >= _ledGroupSwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Index for switch led group was too large: {index}." +
                    $"Number of groups is {_ledGroupSwitches.Length}", Environment.StackTrace);
                return;
            }
            _ledGroupSwitches[index].SetAllLedColors(activeColor, inactiveColor);
            _communicationService.SetLedsPrioritiesWithAction(_ledGroupSwitches[index].Leds);
        }
        /// <summary>
        /// Absolute encoder led groups. This should be the 3 LEDs that are part of an absolute encoder that are used for steering, left shift, right shift
        /// </summary>
        /// <returns>Absolute encoder groups that are currently present on the wheelbase</returns>
        public SteeringWheelAbsoluteEncoderLedGroup[] GetAbsoluteEncoderGroups()
        {
            return _absoluteEncoderLedGroups;
        }
        /// <summary>
        /// Switch led groups. This should be the 2 switch groups with 4 LEDs used by the left and right switch buttons
        /// </summary>
        /// <returns></returns>
        public SteeringWheelSwitchLedGroup[] GetSwitchLedGroups()
        {
            return _ledGroupSwitches;
        }
        /// <summary>
        /// RPM Leds. This is how sim data controls this group of leds
        /// </summary>
        /// <returns></returns>
        public SteeringWheelRpmLedGroup GetRpmLedGroup()
        {
            return _ledGroupRpm;
        }
        /// <summary>
        /// RPM Leds group that is used to control leds when rpm control mode is not set to custom
        /// </summary>
        /// <returns></returns>
        public SteeringWheelRpmLedGroup GetRpmLedGroupAutoControl()
        {
            return _ledGroupRpmAutoControl;
        }
        /// <summary>
        /// Push Button Led Group Leds. These LEDs can be used for push button messages (such as operations that require this button) or push buttons assigned joystick inputs
        /// </summary>
        /// <returns></returns>
        public SteeringWheelButtonLedGroup GetPushButtonLedGroup()
        {
            return _ledGroupPush;
        }
        /// <summary>
        /// Flag Led Group. This is how FIA Flags control Led State these leds
        /// </summary>
        /// <returns></returns>
        public SteeringWheelFlagLedGroup GetFlagLedGroup()
        {
            return _ledGroupFlag;
        }
        /// <summary>
        /// Flags are FIA flag style info being communicated to various systems in game
        /// This information is better represented by LEDs on the device to prevent having to divert screen space
        /// This Flag Group allows for abstraction of FIA flags into an LED that may represent a few FIA flags
        ///
        /// This determines which FIA Flags get communicated as an LED instead of on the screen
        /// </summary>
        /// <returns></returns>
        public List<ILedPriorityHandler> GetFlagLedGroupPriorityHandlers()
        {
            return _flagLedGroupPriorityHandlers;
        }
        /// <summary>
        /// Lets you Update absolute encoders to desired colors. this resets all led priorities and sends a led group
        /// </summary>
        /// <param name="index">led to change (should be 0,1,2)</param>
        /// <param name="activeColor">Color to change group's leds to when on</param>
        /// <param name="inactiveColor">Color to change group's leds to when off</param>
        public void SetAbsoluteEncoderLedsColor(int index, LedColor activeColor, LedColor inactiveColor)
        {
            // Only the upper bound is checked here. A negative index reaches the array access
            // below.
            if (index >= _absoluteEncoderLedGroups.Length)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"SetAbsoluteEncoderLedsColor - index of {index} is too large." +
                    $" Number of absolute encoders is {_absoluteEncoderLedGroups.Length}",
                    Environment.StackTrace);
                return;
            }
            _absoluteEncoderLedGroups[index].SetAllLedsToColor(activeColor, inactiveColor);
            _communicationService.SetLedGroupWithAction(_absoluteEncoderLedGroups[index]);
        }

        /// <summary>
        /// Workerthread method to make sure your data doesn't block the game UX and NA app.
        /// </summary>
        private void RunLedControl(object simIsRunningObj = null)
        {
            // The thread is started without an argument, so the first initialization sees null and
            // treats the sim as not running.
            LedControlInitialization(simIsRunningObj);

            while (true)
            {
                //When the sim is not running and the wheel state is set to custom/or not
                if (_stopEvent.WaitOne(0)) return;//If we want to end service
                // A reset pause event means no sim is running. The branch below hands the LEDs
                // back to the wheel and then waits.
                if (!_pauseEvent.WaitOne(0))
                {
                    //Set the lights back so the device can control them when its state is set to Standalone
                    if ((_steeringWheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE && !isDevelopmentBuild) ||
                        (_steeringWheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE && (!debugLedStateOverride || (DateTime.Now- debugLedStateOverrideTime).TotalSeconds>debugLedStateOverrideTimeLimit) && isDevelopmentBuild)) // this is for some special debuging cases
                    {
                        //Rainbow if UI not active
                        if (!wheelUiActive)
                        {
                            USB_SET_LED_RAINBOW_SETTINGS_TYPE rainbowSettings = new USB_SET_LED_RAINBOW_SETTINGS_TYPE
                            {
                                UsbCollection = (byte)USB_REPORT_COLLECTION_TYPE.LED,
                                UsbGroupCommand = (byte)LED_USB_GROUP_COMMAND_TYPE.SET_RAINBOW,
                                UsbLedCommand = (byte) LED_USB_LED_COMMAND_TYPE.STATE,
                                hsvValue = 64,
                                HueStart = 0,
                                HueStop = 10000,
                                Speed = -50
                            };
                            // The rainbow settings are serialized into a 64-byte report for the
                            // LED collection.
                            _communicationService.SendUsbCommandWithReturn(StructUtil.Serialize(rainbowSettings,
                                sizeof(byte) * 64));
                        _communicationService.SetGlobalLedStateWithAction(
                            LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE);
                        }
                        
                    }
                        

                    //Make sure shift lights are off - probably a redundant setting
                    _communicationService.SendRPMData(0,true);
                        
                    _communicationService.SetFlagLedGroupWithAction(new SteeringWheelFlagLedGroup());


                    // Blocks with no timeout until a sim starts or a stop request sets the pause event.
                    _pauseEvent.WaitOne(Timeout.Infinite);
                    if (_stopEvent.WaitOne(0)) return;
                    //Functionally the same as how the service starts up
                    LedControlInitialization(!(GlobalData.SimRunning == Sim_ID.None));
                }

                //Need to reinitialize the steering wheel/led state
                if (_steeringWheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_ACTIVE_STATE)
                {
                    _communicationService.SetGlobalLedStateWithAction(LED_OVERALL_STATE_TYPE.LED_ACTIVE_STATE);
                }
                
                        
                //only update when we need it        
                GetSimDataUpdatesAndUpdateDevice();

                // About 12 ms per pass, roughly 80 updates a second, plus the time the pass itself
                // takes.
                Thread.Sleep(12);//wait some time for next update
            }
        }
        
        /// <summary>
        /// Initialize LED Group State for active led state
        /// Clear all priorities and sim data buffers
        /// 
        /// 
        /// Handles NoSimIsRunning case or not (adds shift lights as etc)
        /// </summary>
        /// <param name="simIsRunningObj">bool if sim is running or not. If not then we set lights to empty</param>
        private void LedControlInitialization(object simIsRunningObj)
        {
            bool simRunning = false;
            try
            {
                // Null means not running. An object that is not a bool is reported and also
                // treated as not running.
                if (simIsRunningObj != null)
                {
                    simRunning = (bool) simIsRunningObj;
                }
            }
            catch (Exception)
            {
                ErrorInformer.AddMessageWithTrace(
                    "Incorrect parameter type. Should be a bool",
                    Environment.StackTrace);
            }

            // This is needed to check if the service starts and no OnSimRunningChange function has been fired to simData
            //Example: simrunning before entering 3D and switch to simdatafirmware
            AddCriticalSimSubscriptionsIfMissing();
            // Priorities, buffers and sim values are all reset together, so the device, the
            // existing-priority tables and the Dirty flags start from the same empty state.
            ClearAllPriorities();
            ClearAllSimDataBuffers(); 
            SimDataSubscriptionService.ClearAllSimDataValues();
            if (simRunning)
            {
                SetRpmControlModeBasedOnRunningSim();
            }

            
            // Repeats every 10 ms until the wheel reports the active state. This blocks the worker
            // for as long as the wheel does not respond.
            while (simRunning && _steeringWheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_ACTIVE_STATE)
            {
                // Set global state to LED active
                _communicationService.SetGlobalLedStateWithAction(LED_OVERALL_STATE_TYPE.LED_ACTIVE_STATE);
                Thread.Sleep(10);
            }
        }
        
        /// <summary>
        /// Makes sure that if the Led Control Service starts up, and a sim isn't running yet, that we have the subscription keys RPM_Bar and OrigRevPercent being monitored
        /// The senario this protects against is having games-control led manual priorities show up trying to access a simDataSubscription that doesn't exist
        /// This ensures the subscription will exist in this case
        /// </summary>
        private void AddCriticalSimSubscriptionsIfMissing()
        {
            //Make sure the RPM_Bar collection is available
            if (!SimDataSubscriptions.ContainsKey(KeyShort.RPM_Bar))
            {
                // ContainsKey followed by TryAdd. If another thread adds the key in between,
                // TryAdd returns false and the existing entry is kept.
                SimDataSubscriptions.TryAdd(KeyShort.RPM_Bar, new SimDataCustomDoubleAsPercent<KeyShort>(KeyShort.RPM_Bar, new CustomDouble()));
            }
            if (!SimDataSubscriptions.ContainsKey(KeyShort.OrigRevPercent))
            {
                //Add collection if missing
                //added one off, but better with a dictionary
                SimDataSubscriptions.TryAdd(KeyShort.OrigRevPercent, new SimDataCustomDoubleAsPercent<KeyShort>(KeyShort.OrigRevPercent, new CustomDouble()));
            }
            if (!SimDataSubscriptions.ContainsKey(KeyShort.Gear))
            {
                //Add collection if missing
                //added one off, but better with a dictionary
                SimDataSubscriptions.TryAdd(KeyShort.Gear, new SimDataGear<KeyShort>(KeyShort.Gear, "N"));
            }
        }

        

        /// <summary>
        /// Check sim data dirtiness and update sim data buffers accordingly
        ///
        /// </summary>
        public void GetSimDataUpdatesAndUpdateDevice()
        {
            //If Sim Data isn't connected, then don't try to use it
            if (_connectionState != ConnectionState.Connected)
            {
                //Check to see if connection state changed before exiting infinite loop
                //Without this it will clear out while simRunning and seem unresponsive
                if (!connectionStateChanged) return;
                //Reset connection state change
                connectionStateChanged = false;
                //Clear out existing priorities/sim data buffers
                ClearAllPriorities();
                ClearAllSimDataBuffers();
                return;
            }
        
            // Pulls fresh values into every subscription. This sets the Dirty flags that the RPM
            // send and the priority checks below rely on.
            SimDataSubscriptionService.UpdateAllSubscriptions();
        
        
            //get certian sim data that we watch for precense, but don't pass onto device
            SimDataGear<KeyShort> gearSimData = (SimDataGear<KeyShort>) SimDataSubscriptions[KeyShort.Gear];
            SimDataCustomDoubleAsPercent<KeyShort> rpmSimData;

            // ProfileOverride and Preset drive the bar from RPM_Bar. SimControl and any other mode
            // use the game's OrigRevPercent.
            switch (_rpmLedControlMode)
            {
                case RpmLedControlMode.ProfileOverride: //Note: this is same as Preset handling
                case RpmLedControlMode.Preset:
                    rpmSimData = (SimDataCustomDoubleAsPercent<KeyShort>) SimDataSubscriptions[KeyShort.RPM_Bar];
                    break;
                case RpmLedControlMode.SimControl:
                default:
                    // OSP is read from the global LED event dictionary, not from a subscription,
                    // so it can override the game's own rev value in this pass.
                    bool OSPBlinkOn = GlobalSimData.GetValue_LedDictionary(LED_EventNew.OSP);
                    rpmSimData = (SimDataCustomDoubleAsPercent<KeyShort>) SimDataSubscriptions[KeyShort.OrigRevPercent];

                    if(rpmSimData != null)
                    {
                        if(OSPBlinkOn)
                        {
                            // While the OSP event is on, the percent is forced to 1.1, which is
                            // 110 percent. That is the blink limit SimControl gives every LED when
                            // blinking is enabled, so the whole bar reaches its blink state
                            // whatever the game reports.
                            CustomDouble change = new CustomDouble(1.1, rpmSimData.CustomDouble.signOn, rpmSimData.CustomDouble.dec);
                            rpmSimData.UpdateSimData(KeyShort.OrigRevPercent, change);
                        }
                    }
                    break;
            }
        
            // The RPM value is sent only when it changed. Dirty is cleared right after sending so
            // the same value is not sent again on the next 12 ms pass.
            if (rpmSimData.Dirty)
            {
                ushort data = rpmSimData.GetSimDataBufferValue();
                // Sent before the sim data buffers in the same pass, so the bar and the priority
                // data reach the device in order.
                _communicationService.SendRPMData(data, true);//This needs to be synchronous with other USB commands
                rpmSimData.Dirty = false;
            }
            
            // Priorities are rebuilt before the buffers are sent, so the buffers hold the slots
            // chosen in this pass.
            CheckActivePrioritiesAndBuildSimDataBufferForAllGroups();

            _communicationService.SendSimDataBuffersWithAction(new[]
            {
                _simDataBufferRpm,
                _simDataBufferFlag,
                _simDataBufferPush
            });
        }
        /// <summary>
        /// To be able to build out the simDataBuffer, we need to check what Sim Data our current priority handlers are asking for
        /// Check for sim data subscription based on priority handler type
        /// 
        /// These return such that the caller can know whether it is a flag or key short subscription
        /// </summary>
        /// <param name="priorityHandler">led priority handler received from </param>
        /// <returns></returns>
        private ISimData CheckSimDataSubscriptionsForKey(ILedPriorityHandler priorityHandler)
        {
            // Returns null for any identifier type other than KeyShort or FIA_Flags. The caller
            // then registers a null object with the buffer.
            if (priorityHandler.GetIdentifierType() == typeof(KeyShort))
            {
                return CheckSimDataSubscriptionsForKey((ILedPriorityHandler<KeyShort>) priorityHandler);
            }

            if (priorityHandler.GetIdentifierType() == typeof(FIA_Flags))
            {
                return CheckSimDataSubscriptionsForKey((ILedPriorityHandler<FIA_Flags>) priorityHandler);
            }
            return null;
        }
        /// <summary>
        /// This priority handler uses a key short identifier. This means that this sim data TranslationsDictionary is managed by the keyShort translations dictionary
        /// </summary>
        /// <param name="priorityHandler">priority handler to register with</param>
        /// <returns>sim data dictionary the priority handler is using</returns>
        private Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects.SimDataObject<KeyShort> CheckSimDataSubscriptionsForKey(ILedPriorityHandler<KeyShort> priorityHandler)
        {
            if (!SimDataSubscriptions.ContainsKey(priorityHandler.Identifier))
            {
                // A new subscription is created from the translator for this identifier. The ?.
                // covers a translator result of null.
                if (SimDataSubscriptions.TryAdd(priorityHandler.Identifier,
                    SimDataTranslatorSimple.GetValueDataDictionary(priorityHandler.Identifier)))
                {
                    //Register the priority handler in the tracking list
                    SimDataSubscriptions[priorityHandler.Identifier]?.RegisterLedPriorityHandler(priorityHandler);
                }
                else
                {
                    ErrorInformer.AddMessageWithTrace($"AddLedPriorityHandler - failed to add sim data " +
                        $"subscription with id {priorityHandler.Identifier}",
                        Environment.StackTrace);
                }
            }
            else
            {
                //Register the priority handler in the tracking list
                SimDataSubscriptions[priorityHandler.Identifier].RegisterLedPriorityHandler(priorityHandler);
            }

            // Reading through the indexer throws if the add above failed and the key is still
            // missing.
            return SimDataSubscriptions[priorityHandler.Identifier];
        }
        /// <summary>
        /// This priority handler uses a flag as an identifier. This sim data TranslationsDictionary is managed by the flag translations dictionary
        /// </summary>
        /// <param name="priorityHandler">priority handler to register with</param>
        /// <returns>sim data dictionary the priority handler is using</returns>
        private Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects.SimDataObject<FIA_Flags> CheckSimDataSubscriptionsForKey(ILedPriorityHandler<FIA_Flags> priorityHandler)
        {
            if (!SimDataSubscriptionsFlags.ContainsKey(priorityHandler.Identifier))
            {
                if (SimDataSubscriptionsFlags.TryAdd(priorityHandler.Identifier,
                    SimDataTranslatorSimple.GetValueFlagDictionary(priorityHandler.Identifier)))
                {
                    //Register the priority handler in the tracking list
                    SimDataSubscriptionsFlags[priorityHandler.Identifier]?.RegisterLedPriorityHandler(priorityHandler);
                }
                else
                {
                    ErrorInformer.AddMessageWithTrace($"AddLedPriorityHandler - failed to add FLAG sim data " +
                        $"subscription with id {priorityHandler.Identifier}",
                        Environment.StackTrace);
                }
                
            }
            else
            {
                //Register the priority handler in the tracking list
                SimDataSubscriptionsFlags[priorityHandler.Identifier].RegisterLedPriorityHandler(priorityHandler);
            }

            return SimDataSubscriptionsFlags[priorityHandler.Identifier];
        }
        /// <summary>
        /// Iterates through the priority handlers and checks which priority to set on the device via a byte array (data buffer)
        /// </summary>
        private void CheckActivePrioritiesAndBuildSimDataBufferForAllGroups()
        {
            CheckActivePrioritiesAndBuildSimDataBuffer(_ledGroupRpm, _ledPriorityHandlersRpm, _simDataBufferRpm, _existingPrioritiesForFwRpm);
            CheckActivePrioritiesAndBuildSimDataBuffer(_ledGroupFlag, _ledPriorityHandlersFlag, _simDataBufferFlag, _existingPrioritiesForFwFlag);
            CheckActivePrioritiesAndBuildSimDataBuffer(_ledGroupPush, _ledPriorityHandlersPush, _simDataBufferPush, _existingPrioritiesForFwPush);
            CheckActivePriorityForFlagLedGroup(_ledGroupFlag, _flagLedGroupPriorityHandlers);
        }
        /// <summary>
        /// Go through all priority handlers in this LED Group
        /// Find out which ones to use in the simDataBuffer. This allows us to populate 18 priorities across all the leds
        /// This passes the priorities/sim data onto the wheel, and sends a update package to the wheel when applied
        /// 
        /// bufferLength is total number of priorities that can fit in the simDataBuffer assigned to this LED Group
        /// priorityCountPerLed is number of priorities that the LED Group can have (relevant on custom LEDS)
        /// </summary>
        private void CheckActivePrioritiesAndBuildSimDataBuffer(SteeringWheelLedGroup ledGroup, List<ILedPriorityHandler>[] ledPriorityHandlers, SteeringWheelSimDataBuffer simDataBuffer, ILedPriorityHandler[,] existingPrioritiesForFw, uint priorityCountPerLed = 3)
        {
            //Check any priority hasn't been dirtied not populated buffer or send anything over USB
            if (!simDataBuffer.GetSimDataObjectsData().Any(simDataObject => simDataObject.Dirty) 
                && !simDataBuffer.GetSimDataObjectsFlag().Any(simDataObject => simDataObject.Dirty))
            {
                return;
            }
            // A new table on each pass. Slots past prioritiesUsed stay null and are skipped when
            // they are swapped into the existing table.
            ILedPriorityHandler[,] identifiedPrioritiesForFw = new ILedPriorityHandler[ledGroup.Leds.Length, priorityCountPerLed];

            //Loop through each LED
            List<ISteeringWheelLed> changedPriorityLedsInGroup = new List<ISteeringWheelLed>();
            for (int i = 0; i < ledGroup.Leds.Length; i++)
            {
                //Priority Handlers are sorted at time added to list
                int prioritiesUsed = 0;

                lock (ledPriorityHandlers[i])
                    IdentifyRelevantPriorities(ledPriorityHandlers[i], priorityCountPerLed, i, identifiedPrioritiesForFw, ref prioritiesUsed);

                bool changedPriorityForLed = false;

                // Only slots below prioritiesUsed are compared. A slot that is no longer used
                // keeps its earlier priority on the LED and in existingPrioritiesForFw until the
                // table is cleared.
                SwapOutPrioritiesForRelevantOnes(ledGroup.Leds[i], prioritiesUsed, identifiedPrioritiesForFw, existingPrioritiesForFw, i, ref changedPriorityForLed);

                //If any priority changed, add led index to the changedPriorityLedIndices list to send over usb
                if (changedPriorityForLed)
                {
                    changedPriorityLedsInGroup.Add(ledGroup.Leds[i]);
                }
            }

            //Now populate the data buffer with any changed priorities
            BuildSimDataBuffer(simDataBuffer, priorityCountPerLed, existingPrioritiesForFw);

            //Send priorities only if they changed
            if (changedPriorityLedsInGroup.Count != 0)
            {
                _communicationService.SetLedsPrioritiesWithAction(changedPriorityLedsInGroup);
            }
        }

        /// <summary>
        /// Fills row i of identifiedPrioritiesForFw with at most priorityCountPerLed handlers taken
        /// from a list sorted by PriorityLevel. prioritiesUsed returns how many slots were filled.
        /// An empty list leaves the row untouched and prioritiesUsed at 0.
        /// </summary>
        private void IdentifyRelevantPriorities(List<ILedPriorityHandler> ledPriorityHandlers,
            uint priorityCountPerLed,
            int i, 
            ILedPriorityHandler[,] identifiedPrioritiesForFw, ref int prioritiesUsed, 
            bool includeInactivePriorities = true)
        {
            if (ledPriorityHandlers.Count == 0) return;
            
            //If the priority handler count is equal to or under our priority count per led then just pass those ones through
            if (ledPriorityHandlers.Count <= priorityCountPerLed) 
            {
                for (int j = 0; j < ledPriorityHandlers.Count; j++)
                {
                    ILedPriorityHandler priorityHandler = ledPriorityHandlers[j];
                    if (!includeInactivePriorities && !priorityHandler.IsActive) continue;
                    identifiedPrioritiesForFw[i, j] = priorityHandler;
                    prioritiesUsed++;
                }
                return;
            }
            //We need to prioritize the order of priorities to send to the wheel, since it only allows for a certain amount of priorities at a time
            
            for (int j = 0; j < priorityCountPerLed; j++)
            {
                identifiedPrioritiesForFw[i, j] = null; //We will find the handlers we need in the following code segment
            }
            
            //Add active priorities to the led state
            foreach (ILedPriorityHandler priorityHandler in ledPriorityHandlers)
            {
                //Add it to the list of priorities to apply to the led if there is a free slot in the array assigned
                if (priorityHandler.IsActive && prioritiesUsed < priorityCountPerLed)
                {
                    identifiedPrioritiesForFw[i, prioritiesUsed] = priorityHandler;
                    prioritiesUsed++;
                }
                //Loop wil report we have hit our limit
                if (prioritiesUsed == priorityCountPerLed)
                {
                    break;
                }
            }
            
            //Fill in rest of priority slots with inactive priorities if we haven't filled all 3 priority slots
            if (includeInactivePriorities && ledPriorityHandlers.Count >= prioritiesUsed && prioritiesUsed < priorityCountPerLed)
            {
                // Set only when an inactive handler took a slot. Only then can the row be out of
                // level order and need the sort below.
                bool inactiveArrayUsed = false;
                foreach (ILedPriorityHandler priorityHandler in ledPriorityHandlers)
                {
                    //No inactive priorities (yet, this is happening before the rest down below)
                    if (!priorityHandler.IsActive && prioritiesUsed < priorityCountPerLed)
                    {
                        identifiedPrioritiesForFw[i, prioritiesUsed] = priorityHandler;
                        prioritiesUsed++;
                        inactiveArrayUsed = true;
                    }
                    //Loop wil report we have hit our limit
                    if (prioritiesUsed == priorityCountPerLed)
                        break;
                }

                //swap identifiedPrioritiesForFw for inactiveArray based on this led only (this assumes new inactive priorities
                //can be added by priority level below led's active priorities)
                if (inactiveArrayUsed)
                {
                    //Sort in ascending order of priority level
                    var row = identifiedPrioritiesForFw.GetRow(i); //get copy of row
                    // Sorts the copied row by PriorityLevel so that inactive handlers added after
                    // the active ones take the slot order their level gives, instead of always
                    // sitting behind the active ones. The firmware reads slots in order, so slot
                    // order has to follow level order.
                    System.Array.Sort(row, (x, y) => x.PriorityLevel.CompareTo(y.PriorityLevel)); //sort the copy

                    //Now send back to identifiedPrioritiesForFw
                    for (int m = 0; m < row.Length; m++)
                    {
                        ILedPriorityHandler handler = row[m];
                        identifiedPrioritiesForFw[i, m] = handler;
                    }
                }
            }
        }

        private void SwapOutPrioritiesForRelevantOnes(SteeringWheelLed led, int prioritiesUsed, ILedPriorityHandler[,] identifiedPrioritiesForFw, ILedPriorityHandler[,] existingPrioritiesForFw, int i, ref bool changedPriorityForLed)
        {
            //Replace any priorities that don't match with new priorities to send
            for (int j=0; j<prioritiesUsed; j++)
            {
                ILedPriorityHandler priorityHandler = identifiedPrioritiesForFw[i, j]; //Current priority we could possibly send
                if(priorityHandler == null) continue;//No priority options available anyway!
                // Handlers used for LED slots must carry a LedPriority. Any other Ipriority type
                // makes this cast throw.
                var ledColorPriority = (LedPriority) priorityHandler.Ipriority;
                
                //If the existing priority we have at that index doesn't exist or the new priority is different, then update it
                if (existingPrioritiesForFw[i, j] == null || !led.priorities[j].Equals(ledColorPriority))
                {
                    existingPrioritiesForFw[i, j] = priorityHandler;
                    led.priorities[j] = ledColorPriority;
                    //Should send it to steering wheel
                    changedPriorityForLed = true;
                }
            }
        }

        /// <summary>
        /// The indexer throws when no subscription exists for the handler's identifier.
        /// </summary>
        private bool GetSimDataSubscriptionDirty(ILedPriorityHandler priorityHandler)
        {
            if (priorityHandler.GetIdentifierType() == typeof(KeyShort))
            {
                return SimDataSubscriptions[(KeyShort) priorityHandler.Identifier].Dirty;
            }
            if (priorityHandler.GetIdentifierType() == typeof(FIA_Flags))
            {
                return SimDataSubscriptionsFlags[(FIA_Flags) priorityHandler.Identifier].Dirty;
            }
            return false;
        }
        /// <summary>
        /// This function only checks the simDataBuffer if the specific key short you are listening for changed.
        /// Thsi approach was selected becuase it would be difficult to determine what the last value set was (you'd need a way to see the
        /// previous last value sent over usb to the led group) as opposed to what the last purely evaluated priority was.
        ///
        ///
        /// Look at each flagHandler and find the highest priority one and set the sim data buffer for FW
        /// </summary>
        /// <param name="flagLedGroup">group to update with the highest priority with the SimDataBuffer</param>
        /// <param name="priorityHandlers">list of priority handlers to consider</param>
        private void CheckActivePriorityForFlagLedGroup(SteeringWheelFlagLedGroup flagLedGroup, List<ILedPriorityHandler> priorityHandlers)
        {
            // The flag group holds a single priority for the whole group. It is re-chosen only
            // when the sim data behind at least one of its handlers is dirty.
            bool anySimDataChanged = false;
            
            //Try to identify priorities despite this run - this variable is needed to keep track of priorities across all flags
            ILedPriorityHandler[,] identifiedPrioritiesForFwFlag = new ILedPriorityHandler[1, 1]; //Using an array to keep this simple! We only need one priority per flag LED
            int prioritiesUsed = 0;
            
            //Go through priority handlers and see if simData dictionaries are dirty. If one is, then populate the indentifiedPrioritiesForFw
            lock (priorityHandlers)
            {
                foreach (var priorityHandler in priorityHandlers)
                {
                    if (priorityHandler.GetIdentifierType() == typeof(KeyShort) && SimDataSubscriptions.ContainsKey((KeyShort) priorityHandler.Identifier) && SimDataSubscriptions[(KeyShort) priorityHandler.Identifier].Dirty)
                    {
                        anySimDataChanged = true;
                        break;
                    }
                    if (priorityHandler.GetIdentifierType() == typeof(FIA_Flags) && SimDataSubscriptionsFlags.ContainsKey((FIA_Flags) priorityHandler.Identifier) && SimDataSubscriptionsFlags[(FIA_Flags) priorityHandler.Identifier].Dirty)
                    {
                        anySimDataChanged = true;
                        break;
                    }

                }

                if (anySimDataChanged)
                {
                    //We know ony of the Sim Data Dictionaries were updated, so method will check which priorities can be evaluated as true
                    IdentifyRelevantPriorities(priorityHandlers, 1, 0, identifiedPrioritiesForFwFlag, ref prioritiesUsed, false);
                }
                
            }
            bool changedPriorityForLed = false;
            var chosenPriorityHandler = identifiedPrioritiesForFwFlag[0, 0];
            
            //Pick new priority we are about to send
            if (prioritiesUsed > 0)
            {
                SteeringWheelFlagLedGroupPriority priorityFinal = (SteeringWheelFlagLedGroupPriority) chosenPriorityHandler.Ipriority;
                if (!flagLedGroup.priority.Equals(priorityFinal))//Check to see if priority changed (.Equals called)
                {
                    // Stores a copy, so later changes to the handler's own priority object do not
                    // change what counts as last sent.
                    flagLedGroup.priority = new SteeringWheelFlagLedGroupPriority(priorityFinal);
                    changedPriorityForLed = true;
                }
            }
            else if(prioritiesUsed ==0)
            {
                //no priority option available, so clear it out
                SteeringWheelFlagLedGroupPriority priorityFinal = new SteeringWheelFlagLedGroupPriority();
                if (!flagLedGroup.priority.Equals(priorityFinal))//Check to see if priority changed (.Equals called
                {
                    flagLedGroup.priority = priorityFinal;
                    changedPriorityForLed = true;
                }
            }
           
            //We will just update the only Flag priority we have, which should be the highest one due to priority levels of flags being sorted
            if(changedPriorityForLed)_communicationService.SetLedGroupWithAction(flagLedGroup);
        }

        
        /// <summary>
        /// Splits the mixed table by identifier type, because KeyShort and FIA_Flags handlers look
        /// up their data in two separate subscription dictionaries.
        /// </summary>
        private void BuildSimDataBuffer(SteeringWheelSimDataBuffer simDataBuffer, uint priorityCountPerLed, ILedPriorityHandler[,] existingPrioritiesForFw)
        {
            int priorityRows = existingPrioritiesForFw.GetLength(0);
            int priorityColumns = existingPrioritiesForFw.GetLength(1);
            
            ILedPriorityHandler<KeyShort>[,] prioritiesForFw = new ILedPriorityHandler<KeyShort>[priorityRows, priorityColumns];
            ILedPriorityHandler<FIA_Flags>[,] prioritiesForFwFlags = new ILedPriorityHandler<FIA_Flags>[priorityRows, priorityColumns];
                
            for (int i = 0; i < priorityRows; i++)
            {
                for (int j = 0; j < priorityColumns; j++)
                {
                    var absPriority = existingPrioritiesForFw[i, j];
                    // A handler whose identifier is neither KeyShort nor FIA_Flags goes into
                    // neither table and takes no buffer entry.
                    if (absPriority?.GetIdentifierType() == typeof(KeyShort))
                    {
                        prioritiesForFw[i, j] = (ILedPriorityHandler<KeyShort>) absPriority;
                    }
                    if (absPriority?.GetIdentifierType() == typeof(FIA_Flags))
                    {
                        prioritiesForFwFlags[i, j] = (ILedPriorityHandler<FIA_Flags>) absPriority;
                    }
                }
            }
            
            BuildSimDataBuffer(simDataBuffer, priorityCountPerLed, prioritiesForFw, prioritiesForFwFlags);
        }

        private void BuildSimDataBuffer(SteeringWheelSimDataBuffer simDataBuffer, uint priorityCountPerLed, ILedPriorityHandler<KeyShort>[,] prioritiesForFw, ILedPriorityHandler<FIA_Flags>[,] prioritiesForFwFlags)
        {
            //Can't populate more than the bufferLength
            
            int bufferIndexFilledWithCurrentLoop = 0;
            //Priority Level Loop Runs 3 times (if a total of 3 priorities can be sent, so once for each priority level, since we obtained the top priorities already)
            for(int j=0; j<priorityCountPerLed; j++)
            {
                //Run once for each led, that way we can populate the simDataBuffer for each led at the same time on the first round
                for (int i=0; i<prioritiesForFw.GetLength(0); i++)
                {
                    //Make sure to create default constructor to force the assumption the any simDataObject is not dirty!
                    ILedPriorityHandler<KeyShort> priorityHandler = prioritiesForFw[i, j];
                    ILedPriorityHandler<FIA_Flags> priorityHandlerFlags = prioritiesForFwFlags[i, j];
                
                    if (priorityHandler != null)
                    {
                        var simDataSubscriptionId = priorityHandler.Identifier;
                        var simDataObject = SimDataSubscriptions[simDataSubscriptionId];

                        // The count goes up only when GetIndexForSimData reports that it set a
                        // buffer index. Once the count equals BufferLength, the loops stop and the
                        // remaining, higher level slots get no buffer entry.
                        if (simDataBuffer.GetIndexForSimData(simDataObject, priorityHandler.PriorityLevel))//Data Buffer set
                        {
                            bufferIndexFilledWithCurrentLoop++;
                        }
                        //Check if we've reached our limit, which would most prioritize steering wheel lights to what is most important
                        //This assumes low priority levels are what most important methods have
                        if (bufferIndexFilledWithCurrentLoop == simDataBuffer.BufferLength)
                        {
                            break;
                        }
                    }
                    
                    
                    if (priorityHandlerFlags != null)
                    {
                        var simDataSubscriptionIdFlag = priorityHandlerFlags.Identifier;
                        var simDataObjectFlag = SimDataSubscriptionsFlags[simDataSubscriptionIdFlag];

                        if (simDataBuffer.GetIndexForSimData(simDataObjectFlag, priorityHandlerFlags.PriorityLevel))//Data Buffer set
                        {
                            bufferIndexFilledWithCurrentLoop++;
                        }
                        //Check if we've reached our limit
                        if (bufferIndexFilledWithCurrentLoop == simDataBuffer.BufferLength)
                        {
                            break;
                        }
                    }
                }
                //Check we are done
                if(bufferIndexFilledWithCurrentLoop == simDataBuffer.BufferLength)
                {
                    break;
                }
            }
            // Called even when the loops stop early, so the buffer is always rebuilt from whatever
            // entries were placed.
            simDataBuffer.BuildSimDataBuffer();
        }

        private static void SortByPriorityLevel(List<ILedPriorityHandler> handlers)
        {
            handlers.Sort((x, y) => x.PriorityLevel.CompareTo(y.PriorityLevel));
        }
    }
}
