/*
 * Turns the major, minor and build numbers a wheel reports into a System.Version and rates it
 * against the newest version, storing the result in the inherited UpdateState.
 */
namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions
{
    using System;

    using QuavaVex.MelteNo.Devices.Wheel;
    using QuavaVex.Services.SoftwareUpdate;

    /// <summary>
    /// Firmware that reports a major.minor.build version.
    /// </summary>
    public class VersionBasedFirmwareVersion : FirmwareVersion
    {
        public Version Version { get; }

        public override string PresentableString => Version.ToString();

        public VersionBasedFirmwareVersion(Version version)
        {
            Version = version;
        }

        public static VersionBasedFirmwareVersion FromWheelFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESP firmwareVersionStruct)
        {
            // Built from three parts, so the version's Revision stays undefined (-1).
            return new VersionBasedFirmwareVersion(new Version(firmwareVersionStruct.Version.MAJOR, firmwareVersionStruct.Version.MINOR, firmwareVersionStruct.Version.BUILD));
        }

        /// <summary>
        /// Older than the newest version is OutDated, the same is Official, newer is Beta.
        /// </summary>
        public UpdateState CompareAndSetUpdateState(Version newestVersion)
        {
            int comparison = Version.CompareTo(newestVersion);
            UpdateState = comparison < 0 ? UpdateState.OutDated : comparison == 0 ? UpdateState.Official : UpdateState.Beta;
            return UpdateState;
        }
    }
}
