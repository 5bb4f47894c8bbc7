/*
 * Stores one push-button LED's active and inactive colours as the XML element ButtonLed; the
 * steering-wheel profile builds one per button LED by copying both colours from the live LED.
 */
namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    using Devices.Wheel;
    using System;
    using System.Xml.Serialization;
    
    [Serializable]
    [XmlRoot("ButtonLed")]
    public class PushButtonLedXML
    {
        [XmlElement("ActiveColor")]
        public LedColor activeColor;

        [XmlElement("InactiveColor")]
        public LedColor inactiveColor;

        public PushButtonLedXML()
        {
        }

        public PushButtonLedXML(SteeringWheelButtonLed led) 
        {
            this.activeColor = led.activeColor;
            this.inactiveColor = led.inactiveColor;
        }
    }
}
