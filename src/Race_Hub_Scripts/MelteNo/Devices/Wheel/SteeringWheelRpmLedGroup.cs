/*
 * Configures the group of 15 RPM LEDs: a shared blink rate and inactive color, plus one
 * SteeringWheelRpmLed per slot, created by the constructor. It reports a sim data buffer length of
 * 10 and builds the group-level USB command, while the per-LED settings and priorities come from
 * each SteeringWheelRpmLed.
 */
using System;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
        /// <summary>
        /// Configuration object for RPM leds
        /// </summary>
        [Serializable]
        public class SteeringWheelRpmLedGroup : SteeringWheelLedGroup
        {
                #region Setup RPM led group

                /// <summary>
                /// Sent unchanged as GroupBlinkRate in the group command.
                /// </summary>
                public ushort blinkRateMs = 100;
                public LedColor inactiveColor = new LedColor(Color.black, 127);

                public const int ledCount = 15;

                /// <summary>
                /// Reported through SimDataBufferLength and independent of ledCount.
                /// </summary>
                public const int simDataBufferLength = 10;

                public override int SimDataBufferLength => simDataBufferLength;

                public override int LedCount => ledCount;

                #endregion

                #region Setup Constructor

                /// <summary>
                /// Constructor
                /// </summary>
                public SteeringWheelRpmLedGroup()
                {
                        // The array's runtime type is SteeringWheelRpmLed[], so storing any other
                        // SteeringWheelLed subtype through Leds throws ArrayTypeMismatchException.
                        _leds = new SteeringWheelRpmLed[ledCount];

                        // A byte counter suffices because ledCount is 15; each LED's LedIndex
                        // equals its slot, 0 through 14.
                        for (byte ledIndex = 0; ledIndex < Leds.Length; ledIndex++)
                        {
                                if (Leds[ledIndex] is null)
                                {
                                        Leds[ledIndex] = new SteeringWheelRpmLed
                                        {
                                                LedIndex = ledIndex
                                        };
                                }
                        }
                }

                /// <summary>
                /// Get led group usb command
                /// </summary>
                /// <returns></returns>
                public USB_SET_LED_RPM_GROUP_TYPE ToRpmGroupUsbCommandStruct(
                        DeviceCollection collection = DeviceCollection.General)
                {
                        // Carries only group-wide values; no per-LED data is included.
                        return new USB_SET_LED_RPM_GROUP_TYPE
                        {
                                UsbCollection = (byte) collection,
                                UsbGroupCommand = (byte) USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                                UsbLedCommand = (byte) LED_COMMANDS_ENUM.USB_LED_SET_RPM_GROUP,
                                GroupBlinkRate = blinkRateMs,
                                Inactive = inactiveColor.ToStruct()
                        };
                }
                
                public override byte[] ToLedGroupUsbCommand(uint bufferSize)
                {
                       // Always uses the General collection.
                       return ToRpmGroupUsbCommandStruct().Serialize(bufferSize);
                }

                #endregion
        }
}
