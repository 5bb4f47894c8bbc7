/*
 * Holds the two LEDs of one wheel switch. The constructor creates both, tagged with the switch
 * index and LED indices 0 and 1. SetAllLedColors writes the same active and inactive colours to
 * each, and ToLedGroupUsbCommand packs both LEDs' colours into one all-LEDs command for that
 * switch.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    using System;

    using QuavaVex.MelteNo;
    using QuavaVex.MelteNo.Devices.Wheel;

    [Serializable]
    public class SteeringWheelSwitchLedGroup : SteeringWheelLedGroup
    {
        public const int ledCount = 0x2;

        public const int simDataBufferLength = 10;

        public byte switchIndex;

        public override int SimDataBufferLength => simDataBufferLength;
        public override int LedCount => ledCount;

        public SteeringWheelSwitchLedGroup(byte switchIndex)
        {
            this.switchIndex = switchIndex;
            this._leds = new SteeringWheelSwitchLed[ledCount];
            // The index is a byte because it is stored as the LED's byte LedIndex; with two LEDs
            // it cannot overflow.
            for (byte ledIndex = 0; ledIndex < Leds.Length; ledIndex++)
            {
                if (Leds[ledIndex] == null)
                {
                    Leds[ledIndex] = new SteeringWheelSwitchLed
                    {
                        LedIndex = ledIndex,
                        SwitchIndex = this.switchIndex
                    };
                }
            }
        }

        public void SetAllLedColors(UnityEngine.Color activeColor, UnityEngine.Color inactiveColor)
        {
            // The foreach casts each element to SteeringWheelSwitchLed, so any other LED type in
            // _leds throws InvalidCastException.
            foreach (SteeringWheelSwitchLed led in _leds)
            {
                // Assigns into the existing LedColor objects rather than replacing them.
                led.activeColor.color = activeColor;
                led.inactiveColor.color = inactiveColor;
            }
        }

        public override byte[] ToLedGroupUsbCommand(uint bufferSize)
        {
            // Reads _leds[0] and _leds[1] by fixed index, so it depends on ledCount being 2. The
            // collection here is always USB_COLLECTION_GENERAL.
            return new USB_SET_SWITCH_LEDS_STRUCT_TYPE
            {
                UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL,
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_SWITCH_ALL_LEDS,
                SwitchIndex = switchIndex,
                Active0 = ((SteeringWheelSwitchLed)_leds[0]).activeColor.ToStruct(),
                Active1 = ((SteeringWheelSwitchLed)_leds[1]).activeColor.ToStruct(),
                Inactive0 = ((SteeringWheelSwitchLed)_leds[0]).inactiveColor.ToStruct(),
                Inactive1 = ((SteeringWheelSwitchLed)_leds[1]).inactiveColor.ToStruct(),
            }.Serialize(bufferSize);
        }
    }
}
