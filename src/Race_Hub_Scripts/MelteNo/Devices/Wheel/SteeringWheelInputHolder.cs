/*
 * Keeps the latest input state of a steering wheel: buttons, absolute and incremental encoders,
 * kinky switches and clutch paddles. Each kind sits in an array whose size the constructor fixes
 * once. Every setter checks the index, hands the new values to the element and returns true only
 * when something changed. An index past the end is reported through ErrorInformer with the stack
 * trace and returns false, the same result as an unchanged value. The getters return the internal
 * arrays themselves, so changes made through them alter this state.
 */
using System;
using System.Collections.Generic;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.Utils;
using QuavaVex.Services;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    public class SteeringWheelInputHolder
    {
        private bool[] _buttons;
        private AbsoluteEncoder[] _absoluteEncoders;
        private IncrementalEncoder[] _incrementalEncoders;
        private KinkySwitch[] _kinkySwitches;
        private ClutchPaddle[] _clutchPaddles;
        private RenroTorSteeringWheel _steeringWheel;
        /// <summary>
        /// Three slots, each null until a caller assigns a packet.
        /// </summary>
        public byte[][] latestPackets = new byte[3][];
        
        public SteeringWheelInputHolder(RenroTorSteeringWheel steeringWheel, int buttonCount, int absoluteEncoderCount, int incrementalEncoderCount, int kinkySwitchCount, int clutchCount)
        {
            _steeringWheel = steeringWheel;
            _buttons = new bool[buttonCount];
            // The counts come from the caller. A count of zero gives an empty array, and every
            // index of that kind is then rejected as too large.
            _absoluteEncoders = new AbsoluteEncoder[absoluteEncoderCount].PopulateWithDefault();
            _incrementalEncoders = new IncrementalEncoder[incrementalEncoderCount].PopulateWithDefault();
            _kinkySwitches = new KinkySwitch[kinkySwitchCount].PopulateWithDefault();
            _clutchPaddles = new ClutchPaddle[clutchCount].PopulateWithDefault();
        }

        /// <summary>
        /// Copies buttonsUpdate into _buttons starting at startIndex and stops at the end of
        /// _buttons. For example, with 12 buttons, startIndex 8 and 6 values, entries 8 to 11 are
        /// written and the last two values are dropped. Returns true if any written entry changed.
        /// </summary>
        public bool SetRangeOfButtons(bool[] buttonsUpdate, int startIndex = 0)
        {
            bool updated = false;
            for (var i = 0; i < buttonsUpdate.Length; i++)
            {
                var buttonToUpdateIndex = i + startIndex;
                if (buttonToUpdateIndex >= _buttons.Length)
                {
                    break;
                }
                if (_buttons[buttonToUpdateIndex] != buttonsUpdate[i])
                {
                    _buttons[buttonToUpdateIndex] = buttonsUpdate[i];
                    updated = true;
                }
            }

            return updated;
        }

        public bool SetAbsoluteEncoderValues(int encoderIndex, bool[] absolutePositions, bool pulsedPlus, bool pulsedMinus)
        {
            // Only the upper bound is checked here, so the index must also not be negative.
            if (encoderIndex >= _absoluteEncoders.Length)
            {
                ErrorInformer.AddMessageWithTrace(string.Format("encoder Index of {0} is too large. Encoder count is {1}", encoderIndex, _absoluteEncoders.Length), Environment.StackTrace);
                return false;
            }

            return _absoluteEncoders[encoderIndex].SetInputValues(absolutePositions, pulsedPlus, pulsedMinus);
        }
        
        public bool SetAbsoluteEncoderMode(int encoderIndex, AbsoluteEncoder.AbsoluteEncoderMode mode)
        {
            if (encoderIndex >= _absoluteEncoders.Length)
            {
                ErrorInformer.AddMessageWithTrace(string.Format("encoder Index of {0} is too large. Encoder count is {1}", encoderIndex, _absoluteEncoders.Length), Environment.StackTrace);
                return false;
            }
            
            return _absoluteEncoders[encoderIndex].SetMode(mode);
        }

        public bool SetClutchValue(int clutchIndex, ushort val)
        {
            if (clutchIndex >= _clutchPaddles.Length)
            {
                ErrorInformer.AddMessageWithTrace(string.Format("clutch Index of {0} is too large. Clutch count is {1}", clutchIndex, _clutchPaddles.Length), Environment.StackTrace);
                return false;
            }

            return _clutchPaddles[clutchIndex].SetInputValues(val);
        }

        public bool SetKinkySwitchValues(int kinkyIndex, List<bool> values)
        {
            if (kinkyIndex >= _kinkySwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace(string.Format("kinky Index of {0} is too large. Kinky count is {1}", kinkyIndex, _kinkySwitches.Length), Environment.StackTrace);
                return false;
            }

            // The switch itself rejects lists shorter than seven entries and returns false.
            return _kinkySwitches[kinkyIndex].SetInputValues(values);
        }
        
        public bool SetKinkySwitchHatSwitchInput(int kinkyIndex, HatSwitchInput input)
        {
            if (kinkyIndex >= _kinkySwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace(string.Format("kinky Index of {0} is too large. Kinky count is {1}", kinkyIndex, _kinkySwitches.Length), Environment.StackTrace);
                return false;
            }

            // When the direction changes, the switch clears the previous direction's flag.
            return _kinkySwitches[kinkyIndex].SetHatSwitchInput(input);
        }

        public bool SetIncrementalEncoderValues(int encoderIndex, bool[] values)
        {
            if (encoderIndex >= _incrementalEncoders.Length)
            {
                ErrorInformer.AddMessageWithTrace(string.Format("encoder Index of {0} is too large. Incremental encoder count is {1}", encoderIndex, _incrementalEncoders.Length), Environment.StackTrace);
                return false;
            }
            
            // values needs at least two entries: values[1] is passed as the plus pulse and
            // values[0] as the minus pulse.
            return _incrementalEncoders[encoderIndex].SetInputValues(values[1], values[0]);
        }

        public ClutchPaddle[] GetClutchPaddles()
        {
            return _clutchPaddles;
        }

        public AbsoluteEncoder[] GetAbsoluteEncoders()
        {
            return _absoluteEncoders;
        }

        public IncrementalEncoder[] GetIncrementalEncoders()
        {
            return _incrementalEncoders;
        }
        
        public bool[] GetButtons()
        {
            return _buttons;
        }

        public KinkySwitch[] GetKinkySwitches()
        {
            return _kinkySwitches;
        }
    }

}
