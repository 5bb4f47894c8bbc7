/*
 * Describes one LED rule made of a game-data buffer index, blink and active values, a blink rate,
 * and a blink colour and an active colour. The rule can be turned into a
 * LED_CONTROL_DEPENDENCY_TYPE struct and is compared by value. Equals and GetHashCode use the same
 * six fields, so instances that are changed after being put in a hashed collection may no longer
 * be found.
 */
using System;
using QuavaVex.MelteNo.Devices.Wheel;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [System.Serializable]
    public class LedPriority : ILedPriority, IEquatable<ILedPriority>
    {
        /// <summary>
        /// Copies each field into the struct: blinkRateMs becomes BlinkTimeOut, and each colour is
        /// converted through its own ToStruct.
        /// </summary>
        public LED_CONTROL_DEPENDENCY_TYPE ToStruct()
        {
            return new LED_CONTROL_DEPENDENCY_TYPE
            {
                DependencyIndex = gameDataBufferIndex,
                BlinkValue = blinkValue,
                ActiveValue = activeValue,
                BlinkTimeOut = blinkRateMs,
                BlinkActive = blinkActiveColor.ToStruct(),
                Active = activeColor.ToStruct()
            };
        }

        public bool Equals(ILedPriority other)
        {
            // Only an exact LedPriority can be equal; another ILedPriority implementation or a
            // subclass gives false even if its values match.
            if (other == null || other.GetType() != typeof(LedPriority))
            {
                return false;
            }

            return Equals((LedPriority)other);
        }

        public bool Equals(LedPriority other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return gameDataBufferIndex == other.gameDataBufferIndex
                && blinkValue == other.blinkValue
                && activeValue == other.activeValue
                && blinkRateMs == other.blinkRateMs
                && blinkActiveColor.Equals(other.blinkActiveColor)
                && activeColor.Equals(other.activeColor);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LedPriority)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same six fields that Equals compares, so equal instances always get equal
            // hashes.
            return HashCode.Combine(gameDataBufferIndex, blinkValue, activeValue, blinkRateMs, blinkActiveColor, activeColor);
        }

        /// <summary>
        /// The index and both values default to the largest value of their types.
        /// </summary>
        public byte gameDataBufferIndex = 0xff;
        public UInt16 blinkValue = 0xffff;
        public UInt16 activeValue = 0xffff;
        public UInt16 blinkRateMs = 100;
        public LedColor blinkActiveColor = new LedColor();
        public LedColor activeColor = new LedColor();
    }
}
