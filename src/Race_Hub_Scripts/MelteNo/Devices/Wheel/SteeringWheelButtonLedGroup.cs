/*
 * Groups the twelve push-button LEDs and builds the group-wide command for them. The constructor
 * fills each slot with a button LED whose LedIndex equals its slot. The group command carries only
 * the inactive-colour mode flag and the group inactive colour. Each LED's own colours and
 * priorities go out through that LED's priorities command.
 */
using System;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;
using USB_SET_PUSH_BUTTON_GROUP_STRUCT_TYPE = QuavaVex.MelteNo.Devices.Wheel.USB_SET_PUSH_BUTTON_GROUP_STRUCT_TYPE;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelButtonLedGroup : SteeringWheelLedGroup
    {
        /// <summary>
        /// Sent as 1 (true) or 0 (false) in the command's Single field, together with
        /// inactiveGroupColor.
        /// </summary>
        public bool useIndividualInactiveColors = true;
        public LedColor inactiveGroupColor = new(Color.black, 0x7F);
        public const int ledCount = 12;
        public const int simDataBufferLength = 10;

        public override int SimDataBufferLength => simDataBufferLength;
        public override int LedCount => ledCount;

        public SteeringWheelButtonLedGroup()
        {
            // Allocated as button LEDs and indexed 0 to 11, so each LedIndex matches its position
            // in the array.
            _leds = new SteeringWheelButtonLed[ledCount];
            for (byte ledIndex = 0; ledIndex < Leds.Length; ledIndex++)
            {
                if (Leds[ledIndex] == null)
                {
                    var btnLed = new SteeringWheelButtonLed
                    {
                        LedIndex = ledIndex,
                    };
                    Leds[ledIndex] = btnLed;
                }
            }
        }

        public USB_SET_PUSH_BUTTON_GROUP_STRUCT_TYPE ToPushButtonGroupUsbCommandStruct(DeviceCollection collection = DeviceCollection.General)
        {
            // No per-LED data goes into this struct, so the command is the same whatever the LEDs
            // hold.
            var structType = new USB_SET_PUSH_BUTTON_GROUP_STRUCT_TYPE
            {
                UsbCollection = (byte)collection,
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_LED_SET_PUSH_BUTTON_GROUP,
                Single = Convert.ToByte(useIndividualInactiveColors),
                Inactive = inactiveGroupColor.ToStruct(),
            };
            return structType;
        }

        public override byte[] ToLedGroupUsbCommand(uint bufferSize)
        {
            return ToPushButtonGroupUsbCommandStruct().Serialize(bufferSize);
        }
    }
}
