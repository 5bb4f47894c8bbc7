using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// Keeps the profiles of one device type, loaded from and saved to xml files
    /// </summary>
    public interface IDeviceProfileManager
    {
        /// <summary>
        /// Whether every profile in the device type's folder is imported at start
        /// </summary>
        bool AutoImport { get; }

        bool AutoImportComplete { get; }

        /// <summary>
        /// Adds (or replaces, by guid) a profile loaded from path. Profiles of other device types
        /// are ignored.
        /// </summary>
        void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true);

        /// <summary>
        /// Writes the profile back to its file
        /// </summary>
        void SaveProfile(Guid profileId);

        IRenroTorDeviceProfileXML GetProfileGeneric(Guid guid);

        IEnumerable<IRenroTorDeviceProfileXML> GetAllProfilesGeneric();
    }
}
