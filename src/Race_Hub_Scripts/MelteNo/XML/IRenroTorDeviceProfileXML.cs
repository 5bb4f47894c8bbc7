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
    }
}
