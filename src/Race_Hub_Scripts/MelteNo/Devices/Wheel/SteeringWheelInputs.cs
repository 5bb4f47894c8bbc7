/*
 * Input state types for the wheel's controls; each stores its latest values, and its setter
 * reports whether anything changed. AbsoluteEncoder turns an array of position flags into a
 * position index, and also keeps two pulse flags and a mode. IncrementalEncoder keeps only the two
 * pulse flags. KinkySwitch keeps four direction flags, a push flag and two pulse flags, set either
 * from a seven-entry list or from a single hat-switch direction.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;


namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    public class AbsoluteEncoder
    {
        public int position = 0;
        public bool pulsedPlus = false;
        public bool pulsedMinus = false;

        public bool SetInputValues(bool[] positions, bool pulsedPlusVal, bool pulsedMinusVal)
        {
            bool updated = false;
            // The position result is taken first, and the pulse checks can only change it to true.
            updated = SetAbsolutePosition(positions);
            if (pulsedPlusVal != this.pulsedPlus) 
            { 
                this.pulsedPlus = pulsedPlusVal;
                updated = true;
            }
            if (pulsedMinusVal != this.pulsedMinus)
            {
                this.pulsedMinus = pulsedMinusVal;
                updated = true;
            }

            return updated;
        }

        /// <summary>
        /// The last true entry that differs from the current position wins. For example, position 0
        /// with {false,true,false,true} moves to 1 and then to 3, ending at 3. An all-false array,
        /// or one whose only true entry is the current position, leaves position as it is and
        /// returns false.
        /// </summary>
        public bool SetAbsolutePosition(bool[] positions)
        {
            bool updated = false;
            for(int i = 0; i < positions.Length; i++)
            {
                if (positions[i] && i != this.position)
                {
                    this.position = i;
                    updated = true;
                }
            }

            return updated;
        }

        public enum AbsoluteEncoderMode: byte
        {
            Incremental = 0,
            Absolute = 1,
        }

        /// <summary>
        /// Starts as Absolute. SetMode returns false when asked for the mode already set.
        /// </summary>
        public AbsoluteEncoderMode mode = AbsoluteEncoderMode.Absolute;

        public bool SetMode(AbsoluteEncoderMode mode)
        {
            if (this.mode == mode)
            {
                return false;
            }

            this.mode = mode;
            return true;
        }
    }

    public class IncrementalEncoder
    {
        public bool pulsedPlus = false;
        public bool pulsedMinus = false;

        public bool SetInputValues(bool pulsedPlusVal, bool pulsedMinusVal)
        {
            bool updated = false;
            if (pulsedPlusVal != this.pulsedPlus)
            {
                this.pulsedPlus = pulsedPlusVal;
                updated = true;
            }
            if (pulsedMinusVal != this.pulsedMinus)
            {
                this.pulsedMinus = pulsedMinusVal;
                updated = true;
            }

            return updated;
        }
    }

    public class KinkySwitch
    {
        public bool up;
        public bool down;
        public bool left;
        public bool right;
        public bool pushedIn;
        public bool pulsedPlus;
        public bool pulsedMinus;
        public HatSwitchInput hatSwitchInput;

        public bool SetInputValues(List<bool> input)
        {
            // Entries after the seventh are ignored.
            if (input.Count < 7)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Given list of inputs was too short. Count was {input.Count}, and should be 7",
                    Environment.StackTrace);
                return false;
            }

            var updated = false;
            // The list order is up, left, down, right, push, minus pulse, plus pulse, which
            // differs from the order of the fields.
            if (this.up != input[0])
            {
                this.up = input[0];
                updated = true;
            }

            if (this.left != input[1])
            {
                this.left = input[1];
                updated = true;
            }

            if (this.down != input[2])
            {
                this.down = input[2];
                updated = true;
            }

            if (this.right != input[3])
            {
                this.right = input[3];
                updated = true;
            }

            if (this.pushedIn != input[4])
            {
                this.pushedIn = input[4];
                updated = true;
            }

            if (this.pulsedMinus != input[5])
            {
                this.pulsedMinus = input[5];
                updated = true;
            }

            if (this.pulsedPlus != input[6])
            {
                this.pulsedPlus = input[6];
                updated = true;
            }

            return updated;
        }

        /// <summary>
        /// The new direction's flag is set first, and the previous direction's flag is cleared only
        /// when the direction changed. Repeating the same direction therefore keeps its flag set
        /// and returns false. For example, going from Up to Right sets right, clears up and returns
        /// true. A value outside the four directions sets nothing but still clears the previous
        /// one.
        /// </summary>
        public bool SetHatSwitchInput(HatSwitchInput input)
        {
            var updated = hatSwitchInput != input;
            switch (input)
            {
                case HatSwitchInput.Up:
                    up = true;
                    break;
                case HatSwitchInput.Down:
                    down = true;
                    break;
                case HatSwitchInput.Right:
                    right = true;
                    break;
                case HatSwitchInput.Left:
                    left = true;
                    break;
            }

            if (updated)
            {
                switch (hatSwitchInput)
                {
                    case HatSwitchInput.Up:
                        up = false;
                        break;
                    case HatSwitchInput.Down:
                        down = false;
                        break;
                    case HatSwitchInput.Right:
                        right = false;
                        break;
                    case HatSwitchInput.Left:
                        left = false;
                        break;
                }
            }

            hatSwitchInput = input;
            return updated;
        }
        
    }

}
