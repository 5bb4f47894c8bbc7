namespace Race_Hub_Scripts.MelteNo.DataObjects
{
    using System;

    using QuavaVex.MelteNo;

    using UnityEngine;

    /// <summary>
    /// A wheel's identity adds its wheel type and whether it has a display to the device
    /// identity, so a Formula and a GT wheel of the same class compare unequal.
    /// </summary>
    [Serializable]
    public class RenroTorSteeringWheelIdentifier : RenroTorDeviceIdentifier, IEquatable<RenroTorSteeringWheelIdentifier>
    {
        [SerializeField]
        private SimDeviceWheelType steeringWheelType;

        public SimDeviceWheelType SteeringWheelType => steeringWheelType;

        [SerializeField]
        private bool hasDisplay;

        public bool HasDisplay => hasDisplay;

        public RenroTorSteeringWheelIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, SimDeviceWheelType steeringWheelType, bool hasDisplay = false)
            : base(deviceType, deviceClass, deviceManufacturer)
        {
            this.steeringWheelType = steeringWheelType;
            this.hasDisplay = hasDisplay;
        }

        public bool Equals(RenroTorSteeringWheelIdentifier other)
        {
            if (!base.Equals(other))
                return false;

            return this.steeringWheelType == other.steeringWheelType && this.hasDisplay == other.hasDisplay;
        }

        /// <summary>
        /// The base checks null, the exact runtime type and the device fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj) && Equals((RenroTorSteeringWheelIdentifier)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(DeviceType, DeviceClass, DeviceManufacturer, steeringWheelType, hasDisplay);
        }

        public override string ToString()
        {
            return $"{DeviceType} {DeviceClass} {DeviceManufacturer} {SteeringWheelType}{(HasDisplay ? " with display" : string.Empty)}";
        }
    }
}
