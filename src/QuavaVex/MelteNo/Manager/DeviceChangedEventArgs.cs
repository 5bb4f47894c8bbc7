namespace QuavaVex.MelteNo.Manager
{
    using System;

    using Race_Hub_Scripts.MelteNo.DataObjects;

    /// <summary>
    /// Carries the identifier and name of the device, so handlers can use them after the device
    /// object itself is gone.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        public readonly DeviceChangedEventType eventType;
        public readonly RenroTorDeviceIdentifier deviceIdentifier;
        public readonly string deviceName;

        public DeviceChangedEventArgs(DeviceChangedEventType eventType, RenroTorDeviceIdentifier deviceIdentifier, string deviceName)
        {
            this.eventType = eventType;
            this.deviceIdentifier = deviceIdentifier;
            this.deviceName = deviceName;
        }
    }
}
