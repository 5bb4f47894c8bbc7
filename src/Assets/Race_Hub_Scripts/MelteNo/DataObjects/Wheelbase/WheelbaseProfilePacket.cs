namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// One profile slot of the wheelbase: each WheelbaseProfileSettings at the index of its address, each
    /// SimpleUISetting at the index of its value, the name (UTF-8, zero padded) and the extra data (the guid's
    /// bytes). The extra data is written only when the flags say it is included.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseProfilePacket
    {
        public const int SettingsCount = 8;
        public const int SimpleSettingsCount = 4;
        public const int NameLength = 16;
        public const int ExtraDataLength = 16;
        public const byte FlagSimple = 1 << 0;
        public const byte FlagExtraDataIncluded = 1 << 1;

        public byte Index;
        public byte Flags;
        public fixed ushort SimpleSettings[SimpleSettingsCount];
        public fixed short Settings[SettingsCount];
        public fixed byte Name[NameLength];
        public fixed byte ExtraData[ExtraDataLength];

        public static WheelbaseProfilePacket FromProfile(WheelbaseProfile profile, int index, bool includeExtraData)
        {
            var packet = new WheelbaseProfilePacket
            {
                Index = (byte)index,
                Flags = (byte)((profile.IsSimple ? FlagSimple : 0) | (includeExtraData ? FlagExtraDataIncluded : 0)),
            };
            foreach (var setting in profile.Settings)
                packet.Settings[(int)setting.Key] = (short)setting.Value;
            foreach (WheelbaseProfile.SimpleUISetting setting in Enum.GetValues(typeof(WheelbaseProfile.SimpleUISetting)))
                packet.SimpleSettings[(int)setting] = (ushort)profile.GetSimpleUISetting(setting);
            var name = Encoding.UTF8.GetBytes(profile.Name ?? "");
            for (int i = 0; i < Math.Min(name.Length, NameLength); i++)
                packet.Name[i] = name[i];
            for (int i = 0; includeExtraData && i < Math.Min(profile.ByteStore?.Length ?? 0, ExtraDataLength); i++)
                packet.ExtraData[i] = profile.ByteStore[i];
            return packet;
        }

        /// <summary>
        /// The profile as the device keeps it: not dirty, its guid from the extra data.
        /// </summary>
        public WheelbaseProfile ToWheelbaseProfile()
        {
            var profile = new WheelbaseProfile { IsSimple = (Flags & FlagSimple) != 0 };
            foreach (WheelbaseProfileSettings setting in Enum.GetValues(typeof(WheelbaseProfileSettings)))
                profile.SetSetting(setting, Settings[(int)setting]);
            foreach (WheelbaseProfile.SimpleUISetting setting in Enum.GetValues(typeof(WheelbaseProfile.SimpleUISetting)))
                profile.SetSimpleUISetting(setting, SimpleSettings[(int)setting]);
            var name = new byte[NameLength];
            for (int i = 0; i < NameLength; i++)
                name[i] = Name[i];
            profile.Name = Encoding.UTF8.GetString(name.TakeWhile(b => b != 0).ToArray());
            var extraData = new byte[ExtraDataLength];
            for (int i = 0; i < ExtraDataLength; i++)
                extraData[i] = ExtraData[i];
            profile.ByteStore = extraData;
            profile.guid = new Guid(extraData);
            profile.hasNewGuid = false;
            profile.Dirty = false;
            return profile;
        }
    }
}
