// Part of the hardware stand-in (stubs/Hardware): an Invicta wheelbase (USB 2433:F300) as the program's
// RenroTorWheelbaseInvicta talks to it. Its one collection takes the commands; every report is 61 bytes: the command
// report id 2, the command byte, the result (0 done, 1 refused, 2 unknown command), then the command's payload, and
// the reply the same with the reply's payload, in the layout of the program's structs
// (src/Assets/Race_Hub_Scripts/MelteNo/DataObjects/Wheelbase: WheelbaseCommand and the packets it names).
// It keeps its profiles (the first two read-only), the active and the default profile, the hardware settings, the
// LED setting and colour and the centre in its settings, and a copy of them in flash: a save writes the flash, a
// reload from flash reads it back, and any change sets the unsaved-settings bit until one of them. High torque mode
// is unlocked with the challenge value 0x17B7. Faults are set from the console; the wheel's angle is turned there and
// read back relative to the centre, which "set wheel center here" moves to where the wheel stands.
// The bootloader command (0x7F, no reply) starts its bootloader, DFU 2433:B300, which takes the firmware image at
// 0x90000000 and the serial number (ASCII) at 0x90100000 (see SimulatedHidDevice). It reports the version of the image
// it runs and the serial written there; a reboot keeps the saved settings, the wheel's angle and the faults.
// Console lines ("wheelbase" followed by):
//   (nothing)                    the wheelbase's state: plugged in, in DFU mode or unplugged, firmware, serial, status,
//                                faults, angle, hardware settings, LED, profiles, flash
//   bootloader                   starts the bootloader, as the bootloader command does
//   angle <degrees>              turns the wheel to that angle (-1440 to 1440)
//   fault <fault> on|off         standby, followerror, pstageoff, overtemp, overvoltage, undervoltage, smpovertemp
namespace Hardware.Hid
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    public class SimulatedWheelbase : SimulatedHidDevice
    {
        private const byte ReportIdCommands = 2;
        private const int PayloadOffset = 3;
        private const byte Done = 0, Refused = 1, UnknownCommand = 2, NoReply = 0xFF;
        private const int SerialLength = 10;
        private const int ReadOnlyProfiles = 2;
        private const int MaxProfiles = 25;
        private const ushort HighTorqueChallenge = 0x17B7;

        // WheelbaseProfilePacket: index, flags, 4 simple settings (ushort), 8 settings (short), name (16), extra data (16).
        private const int ProfileLength = 58;
        private const int SimpleOffset = 2, SettingsOffset = 10, NameOffset = 26, ExtraDataOffset = 42;
        private const byte FlagSimple = 1, FlagExtraData = 2;

        private static readonly Version FactoryFirmwareVersion = new Version(1, 0, 0);
        private const string FactorySerialNumber = "D26-000123";
        private const ulong SerialNumberAddress = 0x90100000;
        private static readonly string[] SettingNames = { "main gain", "max angle", "slew rate", "damping", "friction", "inertia" };
        private static readonly string[] SimpleSettingNames = { "weight", "smoothness" };
        // Status bits, motor fault bits and SMP fault bits as in the program's WheelbaseSimucubeStatusBits,
        // WheelbaseMotorFaultBits and WheelbaseSMPFaults.
        private static readonly Dictionary<string, (int field, int bit)> Faults = new Dictionary<string, (int, int)>
        {
            { "standby", (0, 0) }, { "followerror", (1, 0) }, { "pstageoff", (1, 1) }, { "overtemp", (1, 2) },
            { "overvoltage", (2, 0) }, { "undervoltage", (2, 1) }, { "smpovertemp", (2, 2) },
        };

        private Settings settings = Settings.Factory();
        private Settings flash = Settings.Factory();
        private bool unsaved;
        private bool highTorque;
        private readonly uint[] faults = new uint[3]; // status (standby), motor faults, SMP faults
        private int angle;

        public override string Name => "wheelbase";

        protected override string HardwareId => "vid_2433&pid_f300&rev_0100";

        protected override int[] Collections => new[] { 1 };

        protected override int CommandCollection => 1;

        protected override int ReportLength => 61;

        protected override ulong FirmwareAddress => 0x90000000;

        public Version FirmwareVersion => RunningFirmwareVersion(FactoryFirmwareVersion);

        /// <summary>
        /// The factory serial number, or the one written at its address in flash.
        /// </summary>
        public string SerialNumber => Flash.ImageVersion(SerialNumberAddress) ?? FactorySerialNumber;

        public bool Unsaved { get { lock (this) return unsaved; } }

        public bool HighTorque { get { lock (this) return highTorque; } }

        public int ActiveProfile { get { lock (this) return settings.Active; } }

        public int Centre { get { lock (this) return settings.Centre; } }

        public int ProfileSetting(int profile, int setting)
        {
            lock (this) return (short)U16(settings.Profiles[profile], SettingsOffset + 2 * setting);
        }

        public string ProfileName(int profile)
        {
            lock (this) return NameOf(settings.Profiles[profile]);
        }

        public uint HardwareSetting(int address)
        {
            lock (this) return settings.Hardware[address];
        }

        public void SetAngle(int degrees)
        {
            lock (this) angle = degrees;
        }

        public void SetFault(string fault, bool on)
        {
            lock (this)
            {
                var (field, bit) = Faults[fault];
                faults[field] = on ? faults[field] | 1u << bit : faults[field] & ~(1u << bit);
            }
        }

        public override string Console(IList<string> words)
        {
            try
            {
                switch (words.Count == 0 ? "" : words[0])
                {
                    case "":
                        return State();
                    case "bootloader":
                        if (!PluggedIn)
                            break;
                        EnterBootloader(0x2433, 0xB300);
                        return "";
                    case "angle":
                        var degrees = int.Parse(words[1], CultureInfo.InvariantCulture);
                        if (Math.Abs(degrees) > 1440)
                            break;
                        SetAngle(degrees);
                        return "";
                    case "fault":
                        if (!Faults.ContainsKey(words[1]) || (words[2] != "on" && words[2] != "off"))
                            break;
                        SetFault(words[1], words[2] == "on");
                        return "";
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
            }

            return "usage: wheelbase [bootloader (plugged in) | angle <degrees> | fault " + string.Join("|", Faults.Keys) + " on|off]";
        }

        protected override void OnOutputReport(int collection, byte[] report)
        {
            if (report[0] != ReportIdCommands)
                return;

            var reply = new byte[ReportLength];
            Array.Copy(report, reply, PayloadOffset);
            reply[2] = Command(report[1], report, reply);
            if (reply[2] != NoReply)
                SendInputReport(CommandCollection, reply);
        }

        private byte Command(byte command, byte[] report, byte[] reply)
        {
            var index = report[PayloadOffset];
            switch (command)
            {
                case 0x01: // status
                    Status(reply);
                    return Done;
                case 0x02: // Calvelin status: firmware version, serial number
                    reply[PayloadOffset] = (byte)FirmwareVersion.Major;
                    reply[PayloadOffset + 1] = (byte)FirmwareVersion.Minor;
                    reply[PayloadOffset + 2] = (byte)FirmwareVersion.Build;
                    Encoding.ASCII.GetBytes(SerialNumber).Take(SerialLength).ToArray().CopyTo(reply, PayloadOffset + 3);
                    return Done;
                case 0x10: // get profile
                    if (index >= settings.Profiles.Count)
                        return Refused;
                    settings.Profiles[index].CopyTo(reply, PayloadOffset);
                    reply[PayloadOffset] = index;
                    return Done;
                case 0x11: // set profile
                    if (index < ReadOnlyProfiles || index >= settings.Profiles.Count)
                        return Refused;
                    settings.Profiles[index] = Profile(report, settings.Profiles[index]);
                    settings.Profiles[index].CopyTo(reply, PayloadOffset);
                    return Changed();
                case 0x12: // add profile, as the active one
                    if (settings.Profiles.Count >= MaxProfiles)
                        return Refused;
                    settings.Profiles.Add(Profile(report, new byte[ProfileLength]));
                    settings.Active = reply[PayloadOffset] = (byte)(settings.Profiles.Count - 1);
                    return Changed();
                case 0x13: // delete profile: the later ones move down, the active one stays active
                    if (index < ReadOnlyProfiles || index >= settings.Profiles.Count)
                        return Refused;
                    settings.Profiles.RemoveAt(index);
                    settings.Default = settings.Default == index ? 0 : settings.Default > index ? settings.Default - 1 : settings.Default;
                    settings.Active = settings.Active == index ? settings.Default : settings.Active > index ? settings.Active - 1 : settings.Active;
                    return Changed();
                case 0x14: // active profile
                case 0x15: // default profile
                    if (index >= settings.Profiles.Count)
                        return Refused;
                    if (index == (command == 0x14 ? settings.Active : settings.Default))
                        return Done;
                    if (command == 0x14)
                        settings.Active = index;
                    else
                        settings.Default = index;
                    return Changed();
                case 0x20: // get hardware settings
                    Hardware(reply);
                    return Done;
                case 0x21: // set hardware settings
                    for (int i = 0; i < settings.Hardware.Length; i++)
                        settings.Hardware[i] = BitConverter.ToUInt32(report, PayloadOffset + 4 * i);
                    Hardware(reply);
                    return Changed();
                case 0x30: // HID input: the X axis, 0x8000 at the centre and the ends at half the active profile's range
                    var halfRange = Math.Max(1, (short)U16(settings.Profiles[settings.Active], SettingsOffset + 2) / 2.0);
                    var x = (int)Math.Round(0x8000 + (angle - settings.Centre) / halfRange * 0x8000);
                    BitConverter.GetBytes((ushort)Math.Max(0, Math.Min(0xFFFF, x))).CopyTo(reply, PayloadOffset);
                    return Done;
                case 0x40: // get LEDs
                    settings.Led.CopyTo(reply, PayloadOffset);
                    return Done;
                case 0x41: // set LEDs: setting, red, green, blue
                    Array.Copy(report, PayloadOffset, settings.Led, 0, settings.Led.Length);
                    settings.Led.CopyTo(reply, PayloadOffset);
                    return Changed();
                case 0x50: // USB command: 1 reload from flash, 2 set the wheel's centre here
                    if (index == 1)
                    {
                        settings = flash.Copy();
                        unsaved = false;
                        return Done;
                    }

                    if (index != 2)
                        return Refused;
                    settings.Centre = angle;
                    return Changed();
                case 0x51: // save to flash
                    flash = settings.Copy();
                    unsaved = false;
                    return Done;
                case 0x60: // high torque on, with the challenge value
                    if (BitConverter.ToUInt16(report, PayloadOffset) != HighTorqueChallenge)
                        return Refused;
                    highTorque = true;
                    return Done;
                case 0x61:
                    highTorque = false;
                    return Done;
                case 0x7F: // bootloader: the wheelbase leaves the HID list for DFU mode, no reply
                    EnterBootloader(0x2433, 0xB300);
                    return NoReply;
            }

            return UnknownCommand;
        }

        private byte Changed()
        {
            unsaved = true;
            return Done;
        }

        // WheelbaseStatusReplyPacket: status bits, motor faults, SMP faults, fault location, system status, angle,
        // active profile, default profile, number of profiles.
        private void Status(byte[] reply)
        {
            var status = faults[0] | (unsaved ? 1u << 1 : 0) | (highTorque ? 1u << 2 : 0) | (faults[2] != 0 ? 1u << 3 : 0);
            BitConverter.GetBytes(status).CopyTo(reply, PayloadOffset);
            BitConverter.GetBytes(faults[1]).CopyTo(reply, PayloadOffset + 4);
            BitConverter.GetBytes(faults[2]).CopyTo(reply, PayloadOffset + 8);
            BitConverter.GetBytes((faults[1] & 4) != 0 ? 1u : 0u).CopyTo(reply, PayloadOffset + 12);
            reply[PayloadOffset + 16] = (byte)(faults[1] != 0 || faults[2] != 0 ? 2 : 1);
            BitConverter.GetBytes((short)(angle - settings.Centre)).CopyTo(reply, PayloadOffset + 17);
            reply[PayloadOffset + 19] = (byte)settings.Active;
            BitConverter.GetBytes((ushort)settings.Default).CopyTo(reply, PayloadOffset + 20);
            reply[PayloadOffset + 22] = (byte)settings.Profiles.Count;
        }

        private void Hardware(byte[] reply)
        {
            for (int i = 0; i < settings.Hardware.Length; i++)
                BitConverter.GetBytes(settings.Hardware[i]).CopyTo(reply, PayloadOffset + 4 * i);
        }

        // The sent profile; its extra data only when the flags say it is included, else the kept one.
        private static byte[] Profile(byte[] report, byte[] kept)
        {
            var profile = new byte[ProfileLength];
            Array.Copy(report, PayloadOffset, profile, 0, ProfileLength);
            if ((profile[1] & FlagExtraData) == 0)
                Array.Copy(kept, ExtraDataOffset, profile, ExtraDataOffset, ProfileLength - ExtraDataOffset);
            profile[1] &= FlagSimple;
            return profile;
        }

        private string State()
        {
            lock (this)
            {
                var text = new StringBuilder();
                var options = settings.Hardware[0];
                text.AppendLine($"wheelbase: {Presence}, firmware {FirmwareVersion.ToString(3)}, serial {SerialNumber}");
                text.AppendLine($"active profile {settings.Active}, default profile {settings.Default}, unsaved settings {(unsaved ? "yes" : "no")}, high torque {(highTorque ? "on" : "off")}");
                text.AppendLine($"faults: {string.Join(" ", Faults.Where(f => (faults[f.Value.field] & 1u << f.Value.bit) != 0).Select(f => f.Key).DefaultIfEmpty("none"))}");
                text.AppendLine($"angle {angle}, centre {settings.Centre}, reported angle {angle - settings.Centre}");
                text.AppendLine($"hardware: hands-off sensitivity {options & 3}, torque saturation sound {OnOff(options, 2)}, resonance reduction {OnOff(options, 3)}, tracking center damping {OnOff(options, 4)}, audible notifications {OnOff(settings.Hardware[2], 0)}, automatic centering {settings.Hardware[3]}, max motor current {settings.Hardware[4]} mA");
                text.AppendLine($"LED {(settings.Led[0] == 0 ? "on" : "off")}, colour #{settings.Led[1]:X2}{settings.Led[2]:X2}{settings.Led[3]:X2}");
                for (int i = 0; i < settings.Profiles.Count; i++)
                    text.AppendLine(ProfileLine(settings.Profiles[i], i));
                text.Append($"flash ({(flash.SameAs(settings) ? "same as the settings" : "differs from the settings")}): active profile {flash.Active}, default profile {flash.Default}, centre {flash.Centre}, LED {(flash.Led[0] == 0 ? "on" : "off")} #{flash.Led[1]:X2}{flash.Led[2]:X2}{flash.Led[3]:X2}, profiles {string.Join(", ", flash.Profiles.Select(p => $"\"{NameOf(p)}\" (main gain {(short)U16(p, SettingsOffset)})"))}");
                return text.ToString();
            }
        }

        /// <summary>
        /// The settings come back from flash; the wheel's angle and the faults stay as they are.
        /// </summary>
        protected override SimulatedHidDevice Rebooted()
        {
            var rebooted = (SimulatedWheelbase)base.Rebooted();
            rebooted.flash = flash.Copy();
            rebooted.settings = flash.Copy();
            rebooted.angle = angle;
            faults.CopyTo(rebooted.faults, 0);
            return rebooted;
        }

        private static string ProfileLine(byte[] profile, int index)
        {
            var values = SettingNames.Select((name, i) => $"{name} {(short)U16(profile, SettingsOffset + 2 * i)}");
            var simple = SimpleSettingNames.Select((name, i) => $"{name} {U16(profile, SimpleOffset + 2 * i)}");
            return $"profile {index} \"{NameOf(profile)}\"{(index < ReadOnlyProfiles ? " (read-only)" : "")}: {((profile[1] & FlagSimple) != 0 ? "simple" : "advanced")}, {string.Join(", ", values)}; simple {string.Join(", ", simple)}";
        }

        private static string NameOf(byte[] profile)
        {
            return Encoding.UTF8.GetString(profile, NameOffset, 16).TrimEnd('\0');
        }

        private static string OnOff(uint field, int bit)
        {
            return (field & 1u << bit) != 0 ? "on" : "off";
        }

        private static int U16(byte[] bytes, int offset)
        {
            return bytes[offset] | bytes[offset + 1] << 8;
        }

        // What the settings and the flash hold.
        private sealed class Settings
        {
            public List<byte[]> Profiles = new List<byte[]>();
            public int Active;
            public int Default;
            public uint[] Hardware = new uint[8];
            public byte[] Led = new byte[4];
            public int Centre;

            // Two read-only profiles and one of the user's; hands-off sensitivity 2, audible notifications on,
            // automatic centering 50, 18 A rated current; LED on in orange.
            public static Settings Factory()
            {
                var settings = new Settings
                {
                    Hardware = new uint[] { 2, 0, 1, 50, 18000, 0, 0, 0 },
                    Led = new byte[] { 0, 255, 123, 0 },
                };
                settings.Profiles.Add(NewProfile("Default", 1, 40, 900, 8000, 10, 5, 10));
                settings.Profiles.Add(NewProfile("GT3", 2, 60, 540, 9500, 15, 10, 5));
                settings.Profiles.Add(NewProfile("My profile", 3, 50, 900, 8000, 10, 5, 10));
                return settings;
            }

            public Settings Copy()
            {
                return new Settings
                {
                    Profiles = Profiles.Select(p => (byte[])p.Clone()).ToList(),
                    Active = Active,
                    Default = Default,
                    Hardware = (uint[])Hardware.Clone(),
                    Led = (byte[])Led.Clone(),
                    Centre = Centre,
                };
            }

            public bool SameAs(Settings other)
            {
                return Profiles.Count == other.Profiles.Count && Profiles.Zip(other.Profiles, (a, b) => a.SequenceEqual(b)).All(same => same)
                    && Active == other.Active && Default == other.Default && Hardware.SequenceEqual(other.Hardware) && Led.SequenceEqual(other.Led) && Centre == other.Centre;
            }

            private static byte[] NewProfile(string name, byte guid, params short[] values)
            {
                var profile = new byte[ProfileLength];
                for (int i = 0; i < values.Length; i++)
                    BitConverter.GetBytes(values[i]).CopyTo(profile, SettingsOffset + 2 * i);
                Encoding.UTF8.GetBytes(name).CopyTo(profile, NameOffset);
                profile[ExtraDataOffset] = guid;
                return profile;
            }
        }
    }
}
