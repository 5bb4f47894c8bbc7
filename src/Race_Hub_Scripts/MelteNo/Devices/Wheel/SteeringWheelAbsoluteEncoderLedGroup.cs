/*
 * Describes the four LEDs around one rotary switch and turns them into one USB command. The
 * constructor fills four rotary LEDs indexed 0 to 3. ToStructType reads the active and inactive
 * colour of each slot into one struct for this group's rotaryIndex, and ToLedGroupUsbCommand
 * serializes that struct to the requested buffer size. SetAllLedsToColor writes one colour pair to
 * every slot ahead of a send.
 */
using System;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;
using USB_SET_ROTARY_LEDS_STRUCT_TYPE = QuavaVex.MelteNo.Devices.Wheel.USB_SET_ROTARY_LEDS_STRUCT_TYPE;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelAbsoluteEncoderLedGroup : SteeringWheelLedGroup
    {
        /// <summary>
        /// Copied into the command's RotaryIndex field, so it picks which rotary switch the colours
        /// are sent to.
        /// </summary>
        public byte rotaryIndex;

        /// <summary>
        /// This group reads no simulation data, so its buffer length is zero.
        /// </summary>
        public override int SimDataBufferLength => 0;
        public override int LedCount => 4;

        public SteeringWheelAbsoluteEncoderLedGroup(byte rotaryIndex)
        {
            this.rotaryIndex = rotaryIndex;
            // Allocated as rotary LEDs because ToStructType and SetAllLedsToColor cast every slot
            // to SteeringWheelRotaryLed.
            _leds = new SteeringWheelRotaryLed[LedCount];
            for (byte ledIndex = 0; ledIndex < Leds.Length; ledIndex++)
            {
                if (Leds[ledIndex] == null)
                {
                    var rotaryLed = new SteeringWheelRotaryLed
                    {
                        LedIndex = ledIndex,
                    };
                    Leds[ledIndex] = rotaryLed;
                }
            }
        }

        public USB_SET_ROTARY_LEDS_STRUCT_TYPE ToStructType()
        {
            // The struct has fixed fields for exactly four LEDs, so slots 0 to 3 must all hold
            // rotary LEDs. A null slot throws when its colour is read.
            var structType = new USB_SET_ROTARY_LEDS_STRUCT_TYPE
            {
                UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL,
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_ROTARY_SWITCH_ALL_LEDS,
                RotaryIndex = rotaryIndex,
                Active0 = ((SteeringWheelRotaryLed)_leds[0]).activeColor.ToStruct(),
                Active1 = ((SteeringWheelRotaryLed)_leds[1]).activeColor.ToStruct(),
                Active2 = ((SteeringWheelRotaryLed)_leds[2]).activeColor.ToStruct(),
                Active3 = ((SteeringWheelRotaryLed)_leds[3]).activeColor.ToStruct(),
                Inactive0 = ((SteeringWheelRotaryLed)_leds[0]).inactiveColor.ToStruct(),
                Inactive1 = ((SteeringWheelRotaryLed)_leds[1]).inactiveColor.ToStruct(),
                Inactive2 = ((SteeringWheelRotaryLed)_leds[2]).inactiveColor.ToStruct(),
                Inactive3 = ((SteeringWheelRotaryLed)_leds[3]).inactiveColor.ToStruct(),
            };
            return structType;
        }
        
        public override byte[] ToLedGroupUsbCommand(uint bufferSize)
        {
            return ToStructType().Serialize(bufferSize);
        }
        
        public void SetAllLedsToColor(LedColor active, LedColor inactive)
        {
            // The cast throws if a slot holds any other LED type.
            foreach (SteeringWheelLed led in _leds)
            {
                var rotaryLed = (SteeringWheelRotaryLed)led;
                rotaryLed.activeColor = active;
                rotaryLed.inactiveColor = inactive;
            }
        }
    }
}
