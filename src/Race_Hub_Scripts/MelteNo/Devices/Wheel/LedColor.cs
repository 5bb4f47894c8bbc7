/*
 * Holds one LED's color and intensity byte, turns them into the USB color struct on demand, and
 * defines value equality over just those two fields, so separately built instances with the same
 * values compare equal and hash alike.
 */
using System;
using QuavaVex.MelteNo.Devices.Wheel;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Color and intensity of a led
    /// </summary>
    [Serializable]
    public class LedColor : IEquatable<LedColor>
    {
        #region Color setup

        public Color color = Color.black;
        public byte intensity = 127;

        #endregion

        #region Constructors

        public LedColor()
        {
        }

        /// <summary>
        /// Omitting intensity gives 128, while the parameterless constructor leaves black at 127.
        /// </summary>
        public LedColor(Color color, byte intensity = 128)
        {
            this.color = color;
            this.intensity = intensity;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public LedColor(LedColor other)
        {
            // Color is a struct, so the copy shares no state with other; a null other throws here.
            color = other.color;
            intensity = other.intensity;
        }

        #endregion

        /// <summary>
        /// Get the color as a usb struct
        /// </summary>
        /// <returns></returns>
        public COLOR_LED_STRUCT_TYPE ToStruct()
        {
            return new COLOR_LED_STRUCT_TYPE(color, intensity);
        }

        #region Equality

        public bool Equals(LedColor other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Color.Equals compares the four float components exactly, so values that differ only
            // by rounding count as different.
            return color.Equals(other.color) && intensity == other.intensity;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so an instance of a derived type never equals a plain
            // LedColor even with the same fields.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LedColor) obj);
        }

        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares; changing either public field
            // changes the hash.
            return HashCode.Combine(color, intensity);
        }

        #endregion
    }
}
