/*
 * Carries one switch LED's active and inactive colours for the steering-wheel profile's left and
 * right switch arrays. The copying constructor reads both colours from a live
 * SteeringWheelSwitchLed, and the empty constructor serves XmlSerializer.
 */
namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    using Devices.Wheel;
    using System;
    using System.Xml.Serialization;

    /// <remarks>
    /// Do not confuse this class with <see cref="SteeringWheelSwitchLed"/> or <see cref="AbsoluteEncoderLed"/>
    /// </remarks>
    [Serializable]
    [XmlRoot("SwitchLed")]
    public class SwitchButtonLedXML
    {
        [XmlElement("ActiveColor")]
        public LedColor activeColor;

        [XmlElement("InactiveColor")]
        public LedColor inactiveColor;

        public SwitchButtonLedXML()
        {
        }

        public SwitchButtonLedXML(SteeringWheelSwitchLed led)
        {
            this.activeColor = led.activeColor;
            this.inactiveColor = led.inactiveColor;
        }
    }
}
