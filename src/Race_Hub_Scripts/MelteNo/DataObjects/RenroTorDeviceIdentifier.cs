/*
 * Identifies a device by its type, class and manufacturer, kept in Unity-serialized private fields
 * behind read-only properties and compared by value across all three.
 */
namespace Race_Hub_Scripts.MelteNo.DataObjects
{
    using System;

    using QuavaVex.MelteNo;

    using UnityEngine;

    [Serializable]
    public class RenroTorDeviceIdentifier : IEquatable<RenroTorDeviceIdentifier>
    {
        [SerializeField]
        private SimDeviceType deviceType;

        public SimDeviceType DeviceType => deviceType;

        [SerializeField]
        private SimDeviceClass deviceClass;

        public SimDeviceClass DeviceClass => deviceClass;

        [SerializeField]
        private SimDeviceManufacturer deviceManufacturer;

        public SimDeviceManufacturer DeviceManufacturer => deviceManufacturer;

        public RenroTorDeviceIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer)
        {
            this.deviceType = deviceType;
            this.deviceClass = deviceClass;
            this.deviceManufacturer = deviceManufacturer;
        }

        public bool Equals(RenroTorDeviceIdentifier other)
        {
            // No == operator is overloaded, so this is a reference comparison; a null other is
            // never equal.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return this.deviceType == other.deviceType && this.deviceClass == other.deviceClass && this.deviceManufacturer == other.deviceManufacturer;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The exact type check keeps a subclass instance from equalling a base instance, so
            // equality stays symmetric.
            if (obj.GetType() != GetType())
                return false;

            return Equals((RenroTorDeviceIdentifier)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal identifiers land in the
            // same dictionary bucket.
            return HashCode.Combine(deviceType, deviceClass, deviceManufacturer);
        }
    }
}
