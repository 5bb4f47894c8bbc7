/*
 * Groups the six flag LEDs and builds the flag-group USB command from one priority object. The
 * constructor creates one flag LED per slot, with LedIndex equal to its slot.
 * ToFlagGroupUsbCommandStruct copies the per-LED control bits, group override, blink timing and
 * both group colours from priority. ToLedGroupUsbCommand then serializes the result to the
 * requested size.
 */
using System;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;
using USB_SET_LED_GROUP_FLAG_TYPE = QuavaVex.MelteNo.Devices.Wheel.USB_SET_LED_GROUP_FLAG_TYPE;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelFlagLedGroup : SteeringWheelLedGroup
    {
        /// <summary>
        /// Source of every group-level field in the command, so replacing or editing it changes
        /// what the next command sends.
        /// </summary>
        public SteeringWheelFlagLedGroupPriority priority = new();
        public const int ledCount = 6;
        /// <summary>
        /// Reported through SimDataBufferLength: 18 here, against 10 for the button group.
        /// </summary>
        public const int simDataBufferLength = 18;
        
        public override int SimDataBufferLength => simDataBufferLength;
        public override int LedCount => ledCount;

        public SteeringWheelFlagLedGroup()
        {
            _leds = new SteeringWheelFlagLed[ledCount];
            for (byte ledIndex = 0; ledIndex < Leds.Length; ledIndex++)
            {
                if (Leds[ledIndex] == null)
                {
                    var flagLed = new SteeringWheelFlagLed
                    {
                        LedIndex = ledIndex,
                    };
                    Leds[ledIndex] = flagLed;
                }
            }
        }

        public USB_SET_LED_GROUP_FLAG_TYPE ToFlagGroupUsbCommandStruct(DeviceCollection collection = DeviceCollection.General)
        {
            // ledControlBits must hold at least six entries, one per flag LED, and each bool
            // becomes 1 or 0. For example, {true,false,false,false,false,true} gives Flag0 = 1,
            // Flag5 = 1 and the rest 0. blinkRateMs is sent unchanged as GroupBlinkTimeout.
            var structType = new USB_SET_LED_GROUP_FLAG_TYPE
            {
                UsbCollection = (byte)collection,
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_LED_SET_FLAG_GROUP,
                Flag0 = Convert.ToByte(this.priority.ledControlBits[0]),
                Flag1 = Convert.ToByte(this.priority.ledControlBits[1]),
                Flag2 = Convert.ToByte(this.priority.ledControlBits[2]),
                Flag3 = Convert.ToByte(this.priority.ledControlBits[3]),
                Flag4 = Convert.ToByte(this.priority.ledControlBits[4]),
                Flag5 = Convert.ToByte(this.priority.ledControlBits[5]),
                GroupOverPriority = Convert.ToByte(this.priority.groupPriorityOverride),
                GroupBlinkTimeout = this.priority.blinkRateMs,
                ActiveFlagColor =  this.priority.activeGroupColor.ToStruct(),
                InactiveFlagColor = this.priority.inactiveGroupColor.ToStruct(),
            };
            return structType;
        }

        public override byte[] ToLedGroupUsbCommand(uint bufferSize)
        {
            return ToFlagGroupUsbCommandStruct().Serialize(bufferSize);
        }
    }
}
