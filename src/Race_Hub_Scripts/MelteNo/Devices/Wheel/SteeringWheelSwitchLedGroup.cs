namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    using System;

    using Race_Hub_Scripts.MelteNo.Utils;

    [Serializable]
    public class SteeringWheelSwitchLedGroup : SteeringWheelLedGroup
    {
        /// <summary>
        /// Fixed at two LEDs per switch. The constructor creates exactly this many, and LedCount
        /// reports it.
        /// </summary>
        public const int ledCount = 0x2;

        public const int simDataBufferLength = 10;

        public byte switchIndex;

        public override int SimDataBufferLength => simDataBufferLength;
        public override int LedCount => ledCount;

        public SteeringWheelSwitchLedGroup(byte switchIndex)
        {
            this.switchIndex = switchIndex;
            // Starts from a new array, so every slot is empty and gets an LED that carries this
            // group's switch index.
            this._leds = new SteeringWheelSwitchLed[ledCount];
            for (byte b = 0; b < Leds.Length; b++)
            {
                if (Leds[b] == null)
                {
                    Leds[b] = new SteeringWheelSwitchLed
                    {
                        LedIndex = b,
                        SwitchIndex = this.switchIndex
                    };
                }
            }
        }

        /// <summary>
        /// Loops over _leds directly, so it relies on the constructor having filled every slot.
        /// </summary>
        public void SetAllLedColors(UnityEngine.Color activeColor, UnityEngine.Color inactiveColor)
        {
            foreach (SteeringWheelSwitchLed led in _leds)
            {
                led.activeColor.color = activeColor;
                led.inactiveColor.color = inactiveColor;
            }
        }
    }
}
