namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Devices.Wheel;
    using DataObjects;
    using QuavaVex.MelteNo.Devices.Wheel;
    using UnityEngine;

    /// <summary>
    /// The default profile of one steering wheel model, set in the inspector of the profile
    /// manager. Its file is created from it when the wheel has none yet.
    /// </summary>
    [Serializable]
    public class SteeringWheelDefaultProfileXmlContainer
    {
        [SerializeField]
        private RenroTorSteeringWheelIdentifier _identifier;

        [SerializeField]
        private string _guid;

        [SerializeField]
        private RenroTorSteeringWheelProfileXML _profileXML;

        private SteeringWheelDefaultProfileXmlContainer(RenroTorSteeringWheelIdentifier identifier, Guid guid, RenroTorSteeringWheelProfileXML profileXML)
        {
            _identifier = identifier;
            _guid = guid.ToString();
            _profileXML = profileXML;
        }

        /// <summary>
        /// Wheel model the default profile is for
        /// </summary>
        public RenroTorSteeringWheelIdentifier Identifier => _identifier;

        public Guid Guid => Guid.Parse(_guid);

        /// <summary>
        /// The default profile, carrying the container's guid
        /// </summary>
        public RenroTorSteeringWheelProfileXML ProfileXML
        {
            get
            {
                _profileXML.guid = Guid;
                return _profileXML;
            }
        }

        public string GetDefaultFileName(RenroTorSteeringWheel steeringWheel)
        {
            return "Default " + steeringWheel.GetDeviceName() + " Profile.xml";
        }

        /// <summary>
        /// Default profile for a wheel model: white rotary, button and switch leds, both clutch
        /// paddles combined with the bite point in the middle, and shift lights spread evenly over
        /// the rev bar (as in sim control) in a green, red and blue zone of five leds each, all
        /// blinking blue at full bar.
        /// </summary>
        public static SteeringWheelDefaultProfileXmlContainer Create(RenroTorSteeringWheelIdentifier identifier, Guid guid)
        {
            var white = new Color(1f, 1f, 1f);
            var zoneColors = new[] {new Color(0f, 1f, 0f), new Color(1f, 0f, 0f), new Color(0f, 0f, 1f)};
            const int rpmLedCount = SteeringWheelRpmLedGroup.ledCount;
            const int ledsPerZone = rpmLedCount / 3;

            var profileXML = new RenroTorSteeringWheelProfileXML
            {
                wheelType = identifier.SteeringWheelType,
                hasDisplay = identifier.HasDisplay,
                DeviceClass = identifier.DeviceClass,
                DeviceManufacturer = identifier.DeviceManufacturer,
                RaceHubVersion = Application.version,
                rotaryModes = Enumerable.Repeat(AbsoluteEncoder.AbsoluteEncoderMode.Absolute, 3).ToArray(),
                rotaryLeds0 = CreateRotaryLeds(white),
                rotaryLeds1 = CreateRotaryLeds(white),
                rotaryLeds2 = CreateRotaryLeds(white),
                clutchModeLeft = ClutchPaddle.WheelPaddleMode.Combined,
                clutchBitepointLeft = 50,
                clutchModeRight = ClutchPaddle.WheelPaddleMode.Combined,
                clutchBitepointRight = 50,
                rpmLeds = Enumerable.Range(0, rpmLedCount).Select(i => new RpmLedXML
                {
                    activeLimit = 100f / rpmLedCount * (i + 1),
                    blinkLimit = 100f,
                    activeColor = new LedColor(zoneColors[i / ledsPerZone]),
                    blinkColor = new LedColor(zoneColors[2])
                }).ToArray(),
                rpmBlinkRate = 100,
                rpmGroupInactiveColor = new LedColor(Color.black, 127),
                shiftLightDropdownSetting = ShiftLightDropdownSettings.LEFTTORIGHT,
                rpmValuesAutoOverride = false,
                pushButtonLeds = Enumerable.Range(0, SteeringWheelButtonLedGroup.ledCount).Select(i => new PushButtonLedXML
                {
                    activeColor = new LedColor(white),
                    inactiveColor = new LedColor(white)
                }).ToArray(),
                switchLedsLeft = CreateSwitchLeds(white),
                switchLedsRight = CreateSwitchLeds(white),
                flagLedGroupPriorityHandlersXml = new List<FlagLedGroupPriorityHandlerXML>()
            };
            return new SteeringWheelDefaultProfileXmlContainer(identifier, guid, profileXML);
        }

        private static AbsoluteEncoderLed[] CreateRotaryLeds(Color color)
        {
            return Enumerable.Range(0, new SteeringWheelAbsoluteEncoderLedGroup(0).LedCount).Select(i => new AbsoluteEncoderLed
            {
                activeColor = new LedColor(color),
                inactiveColor = new LedColor(color)
            }).ToArray();
        }

        private static SwitchButtonLedXML[] CreateSwitchLeds(Color color)
        {
            return Enumerable.Range(0, SteeringWheelSwitchLedGroup.ledCount).Select(i => new SwitchButtonLedXML
            {
                activeColor = new LedColor(color),
                inactiveColor = new LedColor(color)
            }).ToArray();
        }
    }
}
