/*
 * Models one LED on a wheel switch, with active and inactive colours and three priorities. It
 * turns the LED into a packed USB command struct, which is then serialized into a buffer of the
 * requested size.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    using System;

    using QuavaVex.MelteNo.Devices.Wheel;

    [Serializable]
    public class SteeringWheelSwitchLed : SteeringWheelLed
    {
        /// <summary>
        /// Three slots, matching priority1 to priority3 in the command struct.
        /// </summary>
        public const int PrioritiesCount = 0x3;

        public byte LedIndex;

        public byte SwitchIndex;

        public LedColor activeColor = new LedColor();
        public LedColor inactiveColor = new LedColor();

        public SteeringWheelSwitchLed()
        {
            // Fills every priority slot, so the fixed reads of indices 0 to 2 in
            // ToSwitchLedUsbCommandStruct find objects.
            this.priorities = new LedPriority[PrioritiesCount];
            for (int i = 0; i < this.priorities.Length; i++)
            {
                this.priorities[i] = new LedPriority();
            }
        }

        public USB_SET_SWITCH_BUTTON_PRIORIY_STRUCT_TYPE ToSwitchLedUsbCommandStruct(QuavaVex.Services.Analog.Enums.DeviceCollection collection = QuavaVex.Services.Analog.Enums.DeviceCollection.General)
        {
            var led = new SWITCH_BUTTON_LED_STRUCT_TYPE
            {
                Active = activeColor.ToStruct(),
                Inactive = inactiveColor.ToStruct(),
                priority1 = priorities[0].ToStruct(),
                priority2 = priorities[1].ToStruct(),
                priority3 = priorities[2].ToStruct()
            };

            // The collection defaults to General and is narrowed to one byte for the command.
            var command = new USB_SET_SWITCH_BUTTON_PRIORIY_STRUCT_TYPE
            {
                UsbCollection = (byte)collection,
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_SWITCH_BUTTON_LED,
                LedIndex = this.LedIndex,
                SwitchIndex = this.SwitchIndex,
                Led = led
            };

            return command;
        }

        /// <summary>
        /// Calls the struct builder with no argument, so this path always sends the General
        /// collection.
        /// </summary>
        public override byte[] ToPrioritiesUsbCommand(uint bufferSize) => StructUtil.Serialize(ToSwitchLedUsbCommandStruct(), bufferSize);
    }
}
