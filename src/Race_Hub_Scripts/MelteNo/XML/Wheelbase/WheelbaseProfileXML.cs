/*
 * Converts one of a wheelbase's stored profiles to and from an XML preset made of a name, a
 * setting-to-value list and a raw byte store. The first 16 bytes of that store hold the profile
 * GUID. The copying constructor checks the index, takes the GUID from those bytes and calls
 * SetSettingsFromProfile. After loading, ValidateValues writes the GUID back into the bytes when
 * they disagree, and ToWheelbaseProfile rebuilds a WheelbaseProfile from the result.
 */
namespace Race_Hub_Scripts.MelteNo.XML.Wheelbase
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using QuavaVex.MelteNo;
    using QuavaVex.Services;
    using QuavaVex.Utils;
    using Assets.Race_Hub_Scripts.MelteNo;
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
    using Assets.Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
    using Race_Hub_Scripts.MelteNo.Devices.Wheel;
    using Race_Hub_Scripts.MelteNo.DataObjects;

    /// <summary>
    /// Xml class for saving and loading device profile data.
    /// </summary>
    [Serializable]
    [XmlRoot("RaceHubWheelbasePreset")]
    public class WheelbaseProfileXML : IRenroTorDeviceProfileXMLWithClass
    {
        #region Fields

        [XmlElement("Name")]
        public string name;

        [XmlArray("ProfileSettings")]
        [XmlArrayItem("Setting")]
        public List<SerializableKeyValuePair<WheelbaseProfileSettings, int>> settings;

        [XmlArray("ExtraData")]
        [XmlArrayItem("Data")]
        public byte[] byteStore;

        #endregion

        #region Properties

        /// <inheritdoc />
        [XmlIgnore]
        public string DefaultFileName { get; set; }

        /// <inheritdoc />
        public Type ProfileType
        {
            get { return this.GetType(); }
        }

        public SimDeviceClass DeviceClass { get; set; }

        public SimDeviceManufacturer DeviceManufacturer { get; set; }

        public Guid guid { get; set; }

        public string RaceHubVersion { get; set; }
        public string FirmwareVersion { get; set; }

        #endregion

        #region Constructor

        public WheelbaseProfileXML()
        {
        }

        public WheelbaseProfileXML(int profileIndex, RenroTorWheelbase wheelbase)
        {
            // An out-of-range index is logged and the object is left with default fields, so guid
            // is empty and settings is null.
            if (profileIndex < 0 || profileIndex >= wheelbase.profiles.Count)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Incorrect profile index: {profileIndex} | Max is {wheelbase.profiles.Count}",
                    Environment.StackTrace);
                return;
            }

            var parsedGuid = new Guid(wheelbase.profiles[profileIndex].ByteStore[..16]);
            // If the first 16 bytes give Guid.Empty, a new GUID is created instead.
            this.guid = parsedGuid.Equals(Guid.Empty) ? Guid.NewGuid() : parsedGuid;
            this.SetSettingsFromProfile(profileIndex, wheelbase);
        }

        #endregion

        #region Methods

        public void SetSettingsFromProfile(int profileIndex, RenroTorWheelbase wheelbase)
        {
            WheelbaseProfile profile = wheelbase.profiles[profileIndex];
            RenroTorDeviceIdentifier identifier = wheelbase.GetDeviceIdentifier();
            DefaultFileName = "Wheelbase Preset - " + profile.Name;
            DeviceClass = identifier.DeviceClass;
            DeviceManufacturer = identifier.DeviceManufacturer;
            name = profile.Name;
            // Assigns the profile's own array, so later writes through byteStore, as in
            // ValidateValues, also change the profile's bytes.
            byteStore = profile.ByteStore;
            RaceHubVersion = UnityEngine.Application.version;
            // The cast is unconditional, so the firmware version must be a
            // VersionBasedFirmwareVersion or this line throws.
            FirmwareVersion = ((VersionBasedFirmwareVersion)wheelbase.FirmwareVersion).Version.ToString();
            settings = SerializableKeyValuePair<WheelbaseProfileSettings, int>.ListFromDictionary(profile.Settings);
        }

        public void ValidateValues(string path = null)
        {
            // byteStore must hold at least 16 bytes. When they do not already equal guid, the
            // guid's ToByteArray bytes are written into it with ArrayUtil.Set.
            var byteGuid = new Guid(byteStore[..16]);
            if (!guid.Equals(byteGuid))
            {
                ArrayUtil.Set(byteStore, guid.ToByteArray());
            }
        }
        
        public WheelbaseProfile ToWheelbaseProfile()
        {
            var profile = new WheelbaseProfile();
            // settings must not be null here; a loaded file without a ProfileSettings element
            // leaves it null.
            foreach (var setting in settings)
            {
                profile.SetSetting(setting.Key, setting.Val);
            }

            profile.ByteStore = byteStore;
            profile.guid = this.guid;
            // Important to set this to false because we have the intended guid for comparisons!
            profile.hasNewGuid = false;
            profile.Name = name;
            // The new profile shares its byteStore array with this object and starts out marked
            // clean.
            profile.Dirty = false;
            return profile;
        }

        #endregion
    }
}
