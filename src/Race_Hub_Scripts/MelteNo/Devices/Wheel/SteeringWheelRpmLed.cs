/*
 * Configures one RPM LED: its index in the group, two RPM limits, blink and active colors, and
 * three priority entries. ToRpmLedUsbCommandStruct packs the LED settings and
 * ToRpmPrioritiesUsbCommandStruct packs the priorities, each tagged as a dynamic LED command for
 * the given collection. ToPrioritiesUsbCommand serializes the priorities struct using the General
 * collection.
 */
using System;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel {
    /// <summary>
    /// Configuration object for RPM leds
    /// </summary>
    [Serializable]
    public class SteeringWheelRpmLed : SteeringWheelLed
    {
        #region Basic led setup

        public byte LedIndex;
        public float RpmBlinkLimit;
        public float RpmActiveLimit;
        /// <summary>
        /// Each LED gets its own LedColor instances, starting as black at intensity 127, rather
        /// than sharing one.
        /// </summary>
        public LedColor BlinkActiveColor = new LedColor();
        public LedColor ActiveColor = new LedColor();

        #endregion

        #region Setup Constructor

        /// <summary>
        /// Matches the three priority fields of the priorities struct, which reads indexes 0, 1 and
        /// 2.
        /// </summary>
        public const int PrioritiesCount = 3;

        /// <summary>
        /// Constructor
        /// </summary>
        public SteeringWheelRpmLed(){
            // A new array holds only nulls, so each of the three slots gets a fresh LedPriority
            // and, as built, the priorities command never meets a null entry.
            priorities = new LedPriority[PrioritiesCount];

            for (var index = 0; index < priorities.Length; index++)
            {
                if (priorities[index] is null)
                {
                    priorities[index] = new LedPriority();
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Get rpm led command
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public USB_SET_LED_RPM_TYPE ToRpmLedUsbCommandStruct(
            DeviceCollection collection = DeviceCollection.General)
        {
            return new USB_SET_LED_RPM_TYPE
            {
                UsbCollection = (byte) collection,
                UsbGroupCommand = (byte) USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte) LED_COMMANDS_ENUM.USB_LED_SET_RPM_LED,
                LedIndex = LedIndex,
                RpmBlinkLimit = ConverterUtil.ToUshortWithPercent(RpmBlinkLimit, true, true),
                RpmActiveLimit = ConverterUtil.ToUshortWithPercent(RpmActiveLimit, true, true),
                BlinkActive = BlinkActiveColor.ToStruct(),
                Active = ActiveColor.ToStruct()
            };
        }
        
        /// <summary>
        /// Get led priority command
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public USB_SET_LED_RPM_PRIORITIES_TYPE ToRpmPrioritiesUsbCommandStruct(
            DeviceCollection collection = DeviceCollection.General)
        {
            return new USB_SET_LED_RPM_PRIORITIES_TYPE
            {
                UsbCollection = (byte) collection,
                UsbGroupCommand = (byte) USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                UsbLedCommand = (byte) LED_COMMANDS_ENUM.USB_LED_SET_RPM_LED_PRIORITIES,
                LedIndex = LedIndex,
                priority1 = priorities[0].ToStruct(),
                priority2 = priorities[1].ToStruct(), 
                priority3 = priorities[2].ToStruct()
            };
        }
        
        public override byte[] ToPrioritiesUsbCommand(uint bufferSize)
        {
            // Always uses the General collection; callers that need another collection call
            // ToRpmPrioritiesUsbCommandStruct directly.
            return ToRpmPrioritiesUsbCommandStruct().Serialize(bufferSize);
        }
    }
}
