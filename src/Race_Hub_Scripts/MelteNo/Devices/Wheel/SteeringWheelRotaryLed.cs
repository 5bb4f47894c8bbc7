/*
 * Holds a rotary LED's index and its active and inactive colours; these are sent in the rotary
 * group's command, and asking this LED for its own priorities command throws
 * NotSupportedException.
 */
using System;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelRotaryLed : SteeringWheelLed
    {
        public byte LedIndex;
        public LedColor activeColor = new();
        public LedColor inactiveColor = new();

        public override byte[] ToPrioritiesUsbCommand(uint bufferSize)
        {
            throw new System.NotSupportedException();
        }
    }
}
