/*
 * Base for a group of wheel LEDs: it exposes the LED array, LED count and sim data buffer length,
 * and leaves the group-level USB command to subclasses.
 */
using System;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.MelteNo.Devices.Wheel;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
        [Serializable]
        public abstract class SteeringWheelLedGroup
        {
                protected SteeringWheelLed[] _leds;

                public SteeringWheelLed[] Leds => _leds;

                public abstract int SimDataBufferLength { get; }
                
                public abstract int LedCount { get; }
                
                
                public abstract byte[] ToLedGroupUsbCommand(uint bufferSize);
        }
}
