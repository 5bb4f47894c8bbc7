using System;

namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// A device profile that is saved and loaded as xml
    /// </summary>
    public interface IRenroTorDeviceProfileXML
    {
        /// <summary>
        /// File name offered when the profile is exported
        /// </summary>
        string DefaultFileName { get; }

        /// <summary>
        /// Type the xml is (de)serialized as
        /// </summary>
        Type ProfileType { get; }

        Guid guid { get; set; }

        string RaceHubVersion { get; set; }

        string FirmwareVersion { get; set; }

        /// <summary>
        /// Fixes up values of a loaded profile
        /// </summary>
        /// <param name="path">file the profile was loaded from, if any</param>
        void ValidateValues(string path = null);
    }
}
