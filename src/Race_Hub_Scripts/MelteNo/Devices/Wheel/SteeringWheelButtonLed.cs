/*
 * Holds one push-button LED's index, its active and inactive colours and three priorities, and
 * packs them into the push-button priorities USB command. ToPrioritiesUsbCommand serializes that
 * command for the general collection.
 */
using System;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;
using USB_SET_PUSH_BUTTON_PRIORITIES_STRUCT_TYPE = QuavaVex.MelteNo.Devices.Wheel.USB_SET_PUSH_BUTTON_PRIORITIES_STRUCT_TYPE;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelButtonLed : SteeringWheelLed
    {
        public const int PrioritiesCount = 3;
        public byte LedIndex;
        public LedColor activeColor = new();
        public LedColor inactiveColor = new();
        
        public SteeringWheelButtonLed()
        {
            // Exactly three entries, matching priority1 to priority3 in the command struct. A
            // shorter array would make the command builder throw.
            priorities = new LedPriority[PrioritiesCount];
            for (int i = 0; i < priorities.Length; i++)
            {
                priorities[i] = new LedPriority();
            }
        }
        
        public USB_SET_PUSH_BUTTON_PRIORITIES_STRUCT_TYPE ToButtonLedUsbCommandStruct(DeviceCollection collection = DeviceCollection.General)
        {
            // LedIndex tells the device which button LED the colours and priorities belong to. The
            // collection defaults to General, and only direct callers of this method can pick
            // another.
            var structType = new USB_SET_PUSH_BUTTON_PRIORITIES_STRUCT_TYPE
            {
                UsbCollection = (byte)collection,
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_LED_SET_PUSH_BUTTON_LED,
                LedIndex = this.LedIndex,
                Active = this.activeColor.ToStruct(),
                Inactive = this.inactiveColor.ToStruct(),
                priority1 = this.priorities[0].ToStruct(),
                priority2 = this.priorities[1].ToStruct(),
                priority3 = this.priorities[2].ToStruct(),
            };
            return structType;
        }


        public override byte[] ToPrioritiesUsbCommand(uint bufferSize)
        {
            return ToButtonLedUsbCommandStruct().Serialize(bufferSize);
        }
    }
}
