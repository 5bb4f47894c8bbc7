/*
 * Captures a live steering wheel's setup as an XML profile: its identity, encoder modes, LED
 * colours, clutch paddle settings, RPM and shift-light settings, and flag-LED priorities. The
 * copying constructor names the file, assigns a fresh GUID and calls SetSettingsFromSteeringWheel.
 * That method reads each piece from the wheel's input holder and LED control service and wraps
 * every LED in its own small XML record. The parameterless constructor serves XmlSerializer on
 * load, after which ValidateValues fills in a missing app version.
 */
namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    using Devices.Wheel;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using QuavaVex.MelteNo;
    using QuavaVex.MelteNo.Devices.Wheel;
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
    using UnityEngine.Serialization;
    using DataObjects;

    [Serializable]
    [XmlRoot("RaceHubSteeringWheelProfile")]
    public class RenroTorSteeringWheelProfileXML : IRenroTorDeviceProfileXMLWithClass
    {
        [XmlElement("WheelType")]
        public SimDeviceWheelType wheelType;

        [XmlElement("WithDisplay")]
        public bool hasDisplay;
        
        /// <summary>
        /// One entry per absolute encoder, in the order the input holder returns them.
        /// </summary>
        [XmlArray("RotaryModes")]
        [XmlArrayItem("RotaryMode")]
        public AbsoluteEncoder.AbsoluteEncoderMode[] rotaryModes;

        [XmlArray("RotaryOne")]
        [XmlArrayItem("RotaryLed")]
        public AbsoluteEncoderLed[] rotaryLeds0;

        [XmlArray("RotaryTwo")]
        [XmlArrayItem("RotaryLed")]
        public AbsoluteEncoderLed[] rotaryLeds1;

        [XmlArray("RotaryThree")]
        [XmlArrayItem("RotaryLed")]
        public AbsoluteEncoderLed[] rotaryLeds2;
        
        // Raw values are saved and loaded to make sure no values are 
        // unexpectedly changed when saving & loading.
        [XmlElement("LeftClutchMode")]
        public ClutchPaddle.WheelPaddleMode clutchModeLeft;
        [XmlElement("LeftClutchBitepoint")]
        public byte clutchBitepointLeft;
        [XmlElement("RightClutchMode")]
        public ClutchPaddle.WheelPaddleMode clutchModeRight;
        [XmlElement("RightClutchBitepoint")]
        public byte clutchBitepointRight;

        [XmlArray("RPMLeds")]
        [XmlArrayItem("RPMLed")]
        public RpmLedXML[] rpmLeds;

        [XmlElement("RPMLedsBlinkRate")]
        public ushort rpmBlinkRate;
        
        [XmlElement("RPMGroupInactiveColor")]
        public LedColor rpmGroupInactiveColor;

        [XmlElement("RpmLedRuleSet")]
        public ShiftLightDropdownSettings shiftLightDropdownSetting;

        [XmlElement("ProfileOverridesSimControl")]
        public bool rpmValuesAutoOverride;

        [XmlArray("PushButtonLeds")]
        [XmlArrayItem("PushButtonLed")]
        public PushButtonLedXML[] pushButtonLeds;

        [XmlArray("SwitchLedsLeft")]
        [XmlArrayItem("SwitchLed")]
        public SwitchButtonLedXML[] switchLedsLeft;

        [XmlArray("SwitchLedsRight")]
        [XmlArrayItem("SwitchLed")]
        public SwitchButtonLedXML[] switchLedsRight;

        [XmlArray("FlagDataPriorities")]
        [XmlArrayItem("FlagLedPriorityData")]
        public List<FlagLedGroupPriorityHandlerXML> flagLedGroupPriorityHandlersXml;
        
        public RenroTorSteeringWheelProfileXML()
        {
        }

        public RenroTorSteeringWheelProfileXML(RenroTorSteeringWheel steeringWheel)
        {
            // DefaultFileName is get-only, so it is set only here. Profiles made through the
            // parameterless constructor keep it null, and XmlSerializer does not write it.
            DefaultFileName = $"{steeringWheel.GetDeviceName()} Profile";
            // Every profile built from a wheel gets a new GUID, even when it is saved from the
            // same wheel twice.
            this.guid = Guid.NewGuid();
            SetSettingsFromSteeringWheel(steeringWheel);
        }

        public void SetSettingsFromSteeringWheel(RenroTorSteeringWheel steeringWheel)
        {
            SteeringWheelInputHolder wheelHolder = steeringWheel.InputHolder;
            RenroTorSteeringWheelIdentifier identifier = steeringWheel.GetSteeringWheelIdentifier();
            
            DeviceClass = identifier.DeviceClass;
            DeviceManufacturer = identifier.DeviceManufacturer;
            wheelType = identifier.SteeringWheelType;
            hasDisplay = identifier.HasDisplay;
            RaceHubVersion = UnityEngine.Application.version;
            // This is an exact type check, so a subclass of VersionBasedFirmwareVersion, or any
            // other firmware version type, leaves FirmwareVersion unchanged.
            if (steeringWheel.FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
                FirmwareVersion = ((VersionBasedFirmwareVersion)steeringWheel.FirmwareVersion).Version.ToString();

            // Set the mode of the rotary encoders
            var encoders = wheelHolder.GetAbsoluteEncoders();
            rotaryModes = new AbsoluteEncoder.AbsoluteEncoderMode[encoders.Length];
            for (int i = 0; i < encoders.Length; i++)
            {
                var encoder = encoders[i];
                rotaryModes[i] = encoder.mode;
            }

            // Get Absolute Encoder LEDS
            var groups = steeringWheel.ledControlService.GetAbsoluteEncoderGroups();
            // All three arrays take the first group's LED count, so groups 1 and 2 need at least
            // that many LEDs. Each LED must also be a SteeringWheelRotaryLed for the casts to
            // succeed.
            rotaryLeds0 = new AbsoluteEncoderLed[groups[0].LedCount];
            rotaryLeds1 = new AbsoluteEncoderLed[groups[0].LedCount];
            rotaryLeds2 = new AbsoluteEncoderLed[groups[0].LedCount];
            for (int i = 0; i < groups[0].LedCount; i++)
            {
                this.rotaryLeds0[i] = new AbsoluteEncoderLed((SteeringWheelRotaryLed)groups[0].Leds[i]);
                this.rotaryLeds1[i] = new AbsoluteEncoderLed((SteeringWheelRotaryLed)groups[1].Leds[i]);
                this.rotaryLeds2[i] = new AbsoluteEncoderLed((SteeringWheelRotaryLed)groups[2].Leds[i]);
            }

            // Get Clutch Settings
            var paddles = wheelHolder.GetClutchPaddles();
            // Index 0 is stored as the left paddle and index 1 as the right, so the holder must
            // return at least two paddles.
            this.clutchModeLeft = paddles[0].Mode;
            this.clutchModeRight = paddles[1].Mode;
            this.clutchBitepointLeft = paddles[0].BitePoint;
            this.clutchBitepointRight = paddles[1].BitePoint;
            
            // Get RPM Leds
            var rpmGroup = steeringWheel.ledControlService.GetRpmLedGroup();
            this.rpmValuesAutoOverride = steeringWheel.ledControlService.ProfileOverridesSimControl;
            // Each RPM LED becomes an RpmLedXML; the group's blink rate and inactive colour are
            // stored once after the loop rather than per LED.
            this.rpmLeds = new RpmLedXML[rpmGroup.LedCount];
            for (int i = 0; i < rpmGroup.LedCount; i++)
            {
                this.rpmLeds[i] = new RpmLedXML((SteeringWheelRpmLed)rpmGroup.Leds[i]);
            }
            
            this.rpmBlinkRate = rpmGroup.blinkRateMs;
            this.rpmGroupInactiveColor = rpmGroup.inactiveColor;
            this.shiftLightDropdownSetting = steeringWheel.ledControlService.ShiftLightDropdownSetting;

            var buttonGroup = steeringWheel.ledControlService.GetPushButtonLedGroup();
            this.pushButtonLeds = new PushButtonLedXML[buttonGroup.LedCount];
            for (int i = 0; i < buttonGroup.LedCount; i++)
            {
                this.pushButtonLeds[i] = new PushButtonLedXML((SteeringWheelButtonLed)buttonGroup.Leds[i]);
            }
            
            var switchGroups = steeringWheel.ledControlService.GetSwitchLedGroups();
            // Group 0 fills the left array and group 1 the right, and both arrays are sized by
            // group 0's count.
            this.switchLedsLeft = new SwitchButtonLedXML[switchGroups[0].LedCount];
            this.switchLedsRight = new SwitchButtonLedXML[switchGroups[0].LedCount];
            for (int i = 0; i < switchGroups[0].LedCount; i++)
            {
                this.switchLedsLeft[i] = new SwitchButtonLedXML((SteeringWheelSwitchLed)switchGroups[0].Leds[i]);
                this.switchLedsRight[i] = new SwitchButtonLedXML((SteeringWheelSwitchLed)switchGroups[1].Leds[i]);
            }

            // The list is rebuilt on each call, so calling this again replaces earlier priorities
            // instead of adding to them. Handlers whose conversion returns null are dropped.
            this.flagLedGroupPriorityHandlersXml = new List<FlagLedGroupPriorityHandlerXML>();
            var flagPriorityHandlers = steeringWheel.ledControlService.GetFlagLedGroupPriorityHandlers();
            foreach (var priorityHandler in flagPriorityHandlers)
            {
                var priorityXml = FlagLedGroupPriorityHandlerXML.FromLedPriorityHandler(priorityHandler);
                if(priorityXml !=null)
                    this.flagLedGroupPriorityHandlersXml.Add(priorityXml);
            }
        }

        /// <summary>
        /// Only repairs an empty RaceHubVersion by stamping it with the running app version; every
        /// other field is left as loaded.
        /// </summary>
        public void ValidateValues(string path = null)
        {
            if (string.IsNullOrEmpty(this.RaceHubVersion))
            {
                this.RaceHubVersion = UnityEngine.Application.version;
            }
        }
        
        public string DefaultFileName { get; }

        /// <summary>
        /// Returns the runtime type; because it has only a getter, it is not written to XML.
        /// </summary>
        public Type ProfileType
        {
            get { return this.GetType(); }
        }

        /// <summary>
        /// Written as the GUID element; the identity properties below use their property names as
        /// element names.
        /// </summary>
        [XmlElement("GUID")]
        public Guid guid { get; set; }
        public SimDeviceClass DeviceClass { get; set; }
        public SimDeviceManufacturer DeviceManufacturer { get; set; }
        public string RaceHubVersion { get; set; }
        public string FirmwareVersion { get; set; }
    }
}
