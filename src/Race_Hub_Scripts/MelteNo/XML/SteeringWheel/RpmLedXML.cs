namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    using Devices.Wheel;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Stores RPM Led values for an individual LED.
    /// </summary>
    [Serializable]
    [XmlRoot("RpmLed")]
    public class RpmLedXML
    {
        /// <summary>
        /// The RPM limit where the LED becomes active.
        /// </summary>
        [XmlElement("ActiveValue")]
        public float activeLimit;
        
        /// <summary>
        /// The RPM limit where the LED should start blinking.
        /// </summary>
        [XmlElement("BlinkValue")]
        public float blinkLimit;

        /// <summary>
        /// The Color of the LED during active mode.
        /// </summary>
        [XmlElement("ActiveColor")]
        public LedColor activeColor;
        
        /// <summary>
        /// The Color of the LED during blink mode.
        /// </summary>
        [XmlElement("BlinkColor")]
        public LedColor blinkColor;
        
        public RpmLedXML()
        {
        }

        /// <summary>
        /// Copies both RPM thresholds and their colours from the device-side RPM LED.
        /// </summary>
        public RpmLedXML(SteeringWheelRpmLed led)
        {
            this.activeLimit = led.RpmActiveLimit;
            this.activeColor = led.ActiveColor;
            this.blinkLimit = led.RpmBlinkLimit;
            this.blinkColor = led.BlinkActiveColor;
        }
    }
}
