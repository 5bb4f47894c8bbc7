/*
 * Holds the active and inactive colours of one rotary-encoder LED under the XML name RotaryLed;
 * the steering-wheel profile builds one per LED by copying both colours from the live LED.
 */
namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    using Devices.Wheel;
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("RotaryLed")]
    public class AbsoluteEncoderLed
    {
        [XmlElement("ActiveColor")]
        public LedColor activeColor;

        [XmlElement("InactiveColor")]
        public LedColor inactiveColor;

        public AbsoluteEncoderLed()
        {
        }

        public AbsoluteEncoderLed(SteeringWheelRotaryLed led)
        {
            this.activeColor = led.activeColor;
            this.inactiveColor = led.inactiveColor;
        }
    }
}
