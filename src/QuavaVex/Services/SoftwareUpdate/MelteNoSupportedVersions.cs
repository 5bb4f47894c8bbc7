namespace QuavaVex.Services.SoftwareUpdate
{
    using System;

    using QuavaVex.MelteNo;

    /// <summary>
    /// The firmware versions of a device type that this RaceHub version supports. No maximum means every
    /// version from the minimum on.
    /// </summary>
    public class MelteNoSupportedVersions
    {
        public readonly Version MinVersion;
        public readonly Version MaxVersion;
        public readonly SimDeviceType DeviceType;

        public MelteNoSupportedVersions(Version minVersion, Version maxVersion, SimDeviceType deviceType)
        {
            MinVersion = minVersion;
            MaxVersion = maxVersion;
            DeviceType = deviceType;
        }
    }
}
