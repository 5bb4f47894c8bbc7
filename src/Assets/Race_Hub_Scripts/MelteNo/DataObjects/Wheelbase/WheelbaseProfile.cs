namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System;
    using System.Collections.Generic;

    using Assets.Race_Hub_Scripts.Utils;

    /// <summary>
    /// One force feedback profile of the wheelbase. A new profile gets a new guid, which the first 16 bytes of
    /// ByteStore carry.
    /// </summary>
    public class WheelbaseProfile
    {
        /// <summary>
        /// Slider settings of the simple mode, each of which drives several profile settings.
        /// </summary>
        public enum SimpleUISetting
        {
            Weight,
            Smoothness
        }

        public string Name { get; set; } = "";

        /// <summary>
        /// Shown in simple mode (a few combined sliders) rather than advanced mode (one slider a setting).
        /// </summary>
        public bool IsSimple { get; set; }

        /// <summary>
        /// Changed since it was last sent for saving.
        /// </summary>
        public bool Dirty { get; set; }

        public Guid guid;

        /// <summary>
        /// The guid is new and not yet saved on the device.
        /// </summary>
        public bool hasNewGuid;

        /// <summary>
        /// Extra data stored with the profile on the device; starts with the guid's 16 bytes.
        /// </summary>
        public byte[] ByteStore { get; set; }

        /// <summary>
        /// Holds every WheelbaseProfileSettings key.
        /// </summary>
        public Dictionary<WheelbaseProfileSettings, int> Settings { get; } =
            DictionaryUtil.PopulateNewWithDefault<Dictionary<WheelbaseProfileSettings, int>, WheelbaseProfileSettings, int>();

        private readonly Dictionary<SimpleUISetting, int> _simpleUISettings =
            DictionaryUtil.PopulateNewWithDefault<Dictionary<SimpleUISetting, int>, SimpleUISetting, int>();

        public WheelbaseProfile()
        {
            guid = Guid.NewGuid();
            hasNewGuid = true;
            ByteStore = guid.ToByteArray();
        }

        public void SetSetting(WheelbaseProfileSettings setting, int value)
        {
            Settings[setting] = value;
            Dirty = true;
        }

        public int GetSimpleUISetting(SimpleUISetting setting)
        {
            return _simpleUISettings[setting];
        }

        public void SetSimpleUISetting(SimpleUISetting setting, int value)
        {
            _simpleUISettings[setting] = value;
            Dirty = true;
        }
    }
}
