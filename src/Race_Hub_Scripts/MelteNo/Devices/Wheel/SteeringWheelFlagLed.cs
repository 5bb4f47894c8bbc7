/*
 * Holds one flag LED's index, inactive colour and three priorities, and packs them into the
 * flag-priorities USB command. Unlike the button LED it has no active colour, so the struct
 * carries only the inactive colour and the priorities.
 */
using System;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelFlagLed : SteeringWheelLed
    {
        public const int PrioritiesCount = 3;
        public byte LedIndex;
        public LedColor inactiveColor = new();

        public SteeringWheelFlagLed()
        {
            // Three entries fill priority1 to priority3. Fewer would throw when the command is
            // built.
            priorities = new LedPriority[PrioritiesCount];
            for (int i = 0; i < priorities.Length; i++)
            {
                priorities[i] = new LedPriority();
            }
        }
        
        public USB_SET_LED_FLAG_PRIORITIES_TYPE ToFlagLedUsbCommandStruct(DeviceCollection collection = DeviceCollection.General)
        {
            // The collection defaults to General, and ToPrioritiesUsbCommand always uses that
            // default.
            var structType = new USB_SET_LED_FLAG_PRIORITIES_TYPE
            {
                UsbCollection = (byte)collection,
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_LED_FLAG_SET_FLAG_PRIORITIES,
                LedIndex = this.LedIndex,
                Inactive = this.inactiveColor.ToStruct(),
                priority1 = this.priorities[0].ToStruct(),
                priority2 = this.priorities[1].ToStruct(),
                priority3 = this.priorities[2].ToStruct(),
            };
            return structType;
        }


        public override byte[] ToPrioritiesUsbCommand(uint bufferSize)
        {
            return ToFlagLedUsbCommandStruct().Serialize(bufferSize);
        }
    }
}
