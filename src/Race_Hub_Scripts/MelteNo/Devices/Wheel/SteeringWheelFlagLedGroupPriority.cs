/*
 * Holds the settings for one flag LED group on a steering wheel: active and inactive colors, a
 * blink rate, an override flag and LED control bits. The copy constructor makes new color objects
 * and clones the bit array. Equality compares every field, with the bits compared element by
 * element, and the hash folds the bits into one integer.
 */
using System;
using System.Linq;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelFlagLedGroupPriority : ILedPriority, IEquatable<ILedPriority>
    {
        public LedColor activeGroupColor = new();
        public LedColor inactiveGroupColor = new();
        public ushort blinkRateMs;
        public bool groupPriorityOverride;
        /// <summary>
        /// Six entries by default, but the copy constructor keeps whatever length the source has,
        /// null included.
        /// </summary>
        public bool[] ledControlBits = new bool[6];

        public SteeringWheelFlagLedGroupPriority()
        {
        }

        public SteeringWheelFlagLedGroupPriority(SteeringWheelFlagLedGroupPriority other)
        {
            activeGroupColor = new LedColor(other.activeGroupColor);
            inactiveGroupColor = new LedColor(other.inactiveGroupColor);
            blinkRateMs = other.blinkRateMs;
            groupPriorityOverride = other.groupPriorityOverride;
            // A null source array stays null, and a cloned bool array holds its own values, so one
            // object's bits never change through the other.
            ledControlBits = (bool[])other.ledControlBits?.Clone();
        }

        public bool Equals(ILedPriority other)
        {
            // Only the exact runtime type passes, so a derived class or another ILedPriority
            // implementation never compares equal.
            if ((other == null) || (other.GetType() != typeof(SteeringWheelFlagLedGroupPriority)))
            {
                return false;
            }
            return Equals((SteeringWheelFlagLedGroupPriority)other);
        }

        public bool Equals(SteeringWheelFlagLedGroupPriority other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }

            // If both arrays are null, the lengths match and the loop never runs, so they count as
            // equal; if only one is null, they don't.
            var ledControlBitsEqual = ledControlBits?.Length == other.ledControlBits?.Length;
            // The control bits are compared element by element, so two separate arrays holding the
            // same bits count as equal; arrays of different lengths never do.
            for (var i = 0; ledControlBitsEqual && i < ledControlBits?.Length; i++)
            {
                if (ledControlBits[i] != other.ledControlBits[i])
                {
                    ledControlBitsEqual = false;
                }
            }

            return activeGroupColor.Equals(other.activeGroupColor) &&
                   inactiveGroupColor.Equals(other.inactiveGroupColor) &&
                   blinkRateMs == other.blinkRateMs &&
                   groupPriorityOverride == other.groupPriorityOverride &&
                   ledControlBitsEqual;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((SteeringWheelFlagLedGroupPriority)obj);
        }

        public override int GetHashCode()
        {
            // The bits are read as a binary number with the first bit highest, so
            // true,false,true,false,false,false gives 1, 2, 5, 10, 20, 40.
            return HashCode.Combine(activeGroupColor,
                                    inactiveGroupColor,
                                    blinkRateMs,
                                    groupPriorityOverride,
                                    ledControlBits?.Aggregate(0, (bits, bit) => bits * 2 + (bit ? 1 : 0)));
        }
    }
}
