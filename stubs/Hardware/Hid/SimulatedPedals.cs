// Part of the hardware stand-in (stubs/Hardware): an Invicta pedal set (USB 2433:F100, rev 0200) as the program's
// RenroTorPedalInvicta talks to it. Collection 2 takes the commands; collection 1 is its joystick. Every report is
// 64 bytes, byte 0 being the report id 2, byte 1 the command, 16-bit values big-endian, in the layout of the
// program's packet builders (GeneralFunctionsUtilPIC, LEDUtilPIC, AnalogUtilPIC): a reply starts with the command's
// own bytes. Factory defaults, save, bootloader, the per-LED colours and the pad-data switch are not answered.
// The bootloader command starts the pedals' own (second-stage) bootloader, DFU 2433:B100, once one was flashed at
// 0x08008000, else the STM ROM bootloader, DFU 0483:DF11, which starts the second stage when manifested with one
// flashed. The firmware image goes to 0x08010000; the pedals report the build date and time it carries.
// Three analog pins (throttle, brake, clutch) each keep calibration, deadzones (counted inwards from the calibrated
// ends), a six-point response curve in percent (outputs, then inputs) and its active flag, and the input the console
// sets; the analog inputs option answers each processing stage of that input. Saving writes the settings into the
// pedals' flash, which outlives unplugging: pedals plugged in later start from it.
// Console lines ("pedals" followed by):
//   (nothing)                              the pedals' state
//   throttle|brake|clutch <0-65535>        a pin's raw input
//   clutch connected|disconnected          plugs the clutch pedal in or out
namespace Hardware.Hid
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    public class SimulatedPedals : SimulatedHidDevice
    {
        private const byte ReportIdCommands = 2;
        private const int Points = 6;
        private const string FactoryFirmwareDate = "Aug 25 202114:03:51";
        private const ulong SecondStageBootloaderAddress = 0x08008000;

        private static readonly string[] Pins = { "throttle", "brake", "clutch" };

        /// <summary>
        /// The settings last saved, as pedals powered on read them; null until the first save.
        /// </summary>
        private static Settings flash;

        private Settings settings;
        private readonly ushort[] inputs = new ushort[3];
        private bool clutchConnected = true;
        private bool padData = true;
        private string lastSave;

        public SimulatedPedals()
        {
            settings = flash?.Copy() ?? new Settings();
        }

        public override string Name => "pedals";

        protected override string HardwareId => "vid_2433&pid_f100&rev_0200";

        protected override int[] Collections => new[] { 1, 2 };

        protected override int CommandCollection => 2;

        protected override int ReportLength => 64;

        /// <summary>
        /// The build date and time of the firmware the pedals run, as they report it.
        /// </summary>
        public string Firmware => FlashedFirmwareVersion ?? FactoryFirmwareDate;

        protected override ulong FirmwareAddress => 0x08010000;

        public string Serial { get { lock (this) return settings.Serial; } }

        public byte[] Rgb { get { lock (this) return (byte[])settings.Rgb.Clone(); } }

        public byte[,] ResponseCurve(int pin)
        {
            lock (this) return (byte[,])settings.Pins[pin].Curve.Clone();
        }

        public ushort CalibrationMax(int pin)
        {
            lock (this) return settings.Pins[pin].CalibrationMax;
        }

        public void SetInput(int pin, ushort value)
        {
            lock (this)
            {
                inputs[pin] = value;
                SendJoystickReport();
            }
        }

        public void SetClutchConnected(bool connected)
        {
            lock (this) clutchConnected = connected;
        }

        /// <summary>
        /// Forgets what earlier pedals saved, as a new set from the factory.
        /// </summary>
        public static void EraseFlash()
        {
            flash = null;
        }

        public override string Console(IList<string> words)
        {
            try
            {
                if (words.Count == 0)
                    return State();
                if (words.Count == 2 && words[0] == "clutch" && (words[1] == "connected" || words[1] == "disconnected"))
                {
                    SetClutchConnected(words[1] == "connected");
                    return "";
                }

                if (words.Count == 2 && Pins.Contains(words[0]))
                {
                    SetInput(Array.IndexOf(Pins, words[0]), ushort.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
            }

            return "usage: pedals [throttle|brake|clutch <0-65535> | clutch connected|disconnected]";
        }

        protected override void OnOutputReport(int collection, byte[] report)
        {
            if (collection != CommandCollection || report[0] != ReportIdCommands)
                return;

            switch (report[1])
            {
                case 1: // factory defaults for the hardware id in byte 2; bytes 3 and 4 = 1, 255: reboot
                    settings = new Settings { HardwareId = report[2], Serial = settings.Serial };
                    flash = settings.Copy();
                    if (report[3] == 1 && report[4] == 255)
                        Task.Run(() => HidStack.Reenumerate(this, Rebooted(), 1000));
                    return;
                case 2: // firmware version: the build date as text
                    Encoding.ASCII.GetBytes(Firmware).CopyTo(report, 2);
                    break;
                case 3: // save all settings
                case 4: // save analog settings
                    flash = settings.Copy();
                    lastSave = report[1] == 3 ? "all settings" : "analog settings";
                    return;
                case 5: // set serial: 10 ASCII bytes, kept at once
                    settings.Serial = Encoding.ASCII.GetString(report, 2, 10);
                    (flash = flash ?? settings.Copy()).Serial = settings.Serial;
                    break;
                case 6: // get serial
                    Encoding.ASCII.GetBytes(settings.Serial).CopyTo(report, 2);
                    break;
                case 7: // bootloader: the pedals leave the HID list for DFU mode, no reply
                    if (Flash.ImageVersion(SecondStageBootloaderAddress) != null)
                        EnterBootloader(0x2433, 0xB100);
                    else
                        EnterBootloader(0x0483, 0xDF11);
                    return;
                case 10: // set RGB
                    Array.Copy(report, 2, settings.Rgb, 0, 3);
                    break;
                case 11: // get RGB
                    settings.Rgb.CopyTo(report, 2);
                    break;
                case 20: // per-LED colours: count, start index, then the colours
                    var start = report[3] << 8 | report[4];
                    for (int i = 0; i < report[2]; i++)
                        settings.Leds[start + i] = new[] { report[5 + 3 * i], report[6 + 3 * i], report[7 + 3 * i] };
                    return;
                case 30:
                    AnalogOption(report, false);
                    break;
                case 31:
                    AnalogOption(report, true);
                    break;
                case 32: // peripheral state
                    report[2] = (byte)(clutchConnected ? 1 : 0);
                    break;
                case 33: // pad data on or off
                    padData = report[2] != 0;
                    return;
                default:
                    return;
            }

            SendInputReport(CommandCollection, report);
        }

        /// <summary>
        /// Reads (set false) or writes (set true) the option in byte 2 of the pin in byte 3, its data from byte 4.
        /// </summary>
        private void AnalogOption(byte[] report, bool set)
        {
            var pin = settings.Pins[report[3]];
            const int data = 4;
            switch (report[2])
            {
                case 1: // sensitivity
                    settings.Sensitivity = Value(report, set, settings.Sensitivity);
                    break;
                case 3:
                    pin.CalibrationMax = Value(report, set, pin.CalibrationMax);
                    break;
                case 4:
                    pin.CalibrationMin = Value(report, set, pin.CalibrationMin);
                    break;
                case 6: // analog mode
                    pin.Mode = Value(report, set, pin.Mode);
                    break;
                case 11:
                    pin.DeadzoneMax = Value(report, set, pin.DeadzoneMax);
                    break;
                case 12:
                    pin.DeadzoneMin = Value(report, set, pin.DeadzoneMin);
                    break;
                case 13: // calibration max and min, deadzone max and min, curve active
                    pin.CalibrationMax = Value(report, set, pin.CalibrationMax, data);
                    pin.CalibrationMin = Value(report, set, pin.CalibrationMin, data + 2);
                    pin.DeadzoneMax = Value(report, set, pin.DeadzoneMax, data + 4);
                    pin.DeadzoneMin = Value(report, set, pin.DeadzoneMin, data + 6);
                    pin.CurveActive = Value(report, set, (byte)(pin.CurveActive ? 1 : 0), data + 8) != 0;
                    break;
                case 14:
                    pin.CurveActive = Value(report, set, (byte)(pin.CurveActive ? 1 : 0)) != 0;
                    break;
                case 15: // six outputs, then six inputs
                    for (int i = 0; i < Points; i++)
                    {
                        if (set)
                        {
                            pin.Curve[0, i] = report[data + i];
                            pin.Curve[1, i] = report[data + Points + i];
                        }

                        report[data + i] = pin.Curve[0, i];
                        report[data + Points + i] = pin.Curve[1, i];
                    }

                    break;
                case 16: // analog inputs: raw, linearised, calibrated, after the deadzones, after the curve
                    var stages = Stages(report[3]);
                    for (int i = 0; i < stages.Length; i++)
                        Write(report, data + 2 * i, stages[i]);
                    break;
            }
        }

        /// <summary>
        /// The STM ROM bootloader, manifested with the second stage flashed, starts that one.
        /// </summary>
        protected override void OnManifest()
        {
            if (DfuIds == (0x0483, 0xDF11) && Flash.ImageVersion(SecondStageBootloaderAddress) != null)
                EnterBootloader(0x2433, 0xB100);
            else
                base.OnManifest();
        }

        /// <summary>
        /// The settings come back from flash; the pedals' inputs and the clutch pedal stay as they are.
        /// </summary>
        protected override SimulatedHidDevice Rebooted()
        {
            var rebooted = (SimulatedPedals)base.Rebooted();
            rebooted.clutchConnected = clutchConnected;
            inputs.CopyTo(rebooted.inputs, 0);
            return rebooted;
        }

        private ushort[] Stages(int pinIndex)
        {
            var pin = settings.Pins[pinIndex];
            var raw = inputs[pinIndex];
            var calibrated = Scale(raw, pin.CalibrationMin, pin.CalibrationMax);
            var deadzoned = Scale(raw, pin.CalibrationMin + pin.DeadzoneMin, pin.CalibrationMax - pin.DeadzoneMax);
            return new[] { raw, raw, calibrated, deadzoned, pin.CurveActive ? Curve(pin.Curve, deadzoned) : deadzoned };
        }

        private static ushort Scale(int value, int from, int to)
        {
            if (to <= from)
                return value >= to ? ushort.MaxValue : (ushort)0;
            return (ushort)Math.Round(Math.Max(0, Math.Min(1, (value - from) / (double)(to - from))) * ushort.MaxValue);
        }

        /// <summary>
        /// The curve's output for the input, both 0-65535, between the two points around it.
        /// </summary>
        private static ushort Curve(byte[,] curve, ushort input)
        {
            var percent = input * 100.0 / ushort.MaxValue;
            for (int i = 1; i < Points; i++)
            {
                if (percent > curve[1, i] && i < Points - 1)
                    continue;
                double x0 = curve[1, i - 1], x1 = curve[1, i], y0 = curve[0, i - 1], y1 = curve[0, i];
                var output = x1 <= x0 ? y1 : y0 + (y1 - y0) * (Math.Max(x0, Math.Min(x1, percent)) - x0) / (x1 - x0);
                return (ushort)Math.Round(Math.Min(100, output) * ushort.MaxValue / 100);
            }

            return input;
        }

        private static ushort Value(byte[] report, bool set, ushort value, int index = 4)
        {
            if (set)
                value = (ushort)(report[index] << 8 | report[index + 1]);
            Write(report, index, value);
            return value;
        }

        private static byte Value(byte[] report, bool set, byte value, int index = 4)
        {
            if (set)
                value = report[index];
            report[index] = value;
            return value;
        }

        private static void Write(byte[] report, int index, ushort value)
        {
            report[index] = (byte)(value >> 8);
            report[index + 1] = (byte)value;
        }

        /// <summary>
        /// The joystick: report id 1, then throttle, brake and clutch after the curve, little-endian, while pad data is on.
        /// </summary>
        private void SendJoystickReport()
        {
            if (!padData)
                return;
            var report = new List<byte> { 1 };
            for (int pin = 0; pin < 3; pin++)
                report.AddRange(BitConverter.GetBytes(Stages(pin)[4]));
            SendInputReport(1, report.ToArray());
        }

        private string State()
        {
            lock (this)
            {
                var text = new StringBuilder();
                text.AppendLine($"pedals: {Presence}, hardware id {settings.HardwareId}, serial \"{settings.Serial}\", firmware {Firmware}");
                text.AppendLine($"clutch {(clutchConnected ? "connected" : "disconnected")}; pad data {(padData ? "on" : "off")}; sensitivity {settings.Sensitivity}; RGB #{settings.Rgb[0]:X2}{settings.Rgb[1]:X2}{settings.Rgb[2]:X2}; per-LED colours {Leds()}");
                text.AppendLine("saved: " + (lastSave ?? "not since plugged in") + (flash != null && flash.SameAs(settings) ? ", settings as saved" : ", settings differ from the saved ones"));
                for (int i = 0; i < Pins.Length; i++)
                {
                    var pin = settings.Pins[i];
                    var stages = Stages(i);
                    text.Append($"{Pins[i]}: calibration {pin.CalibrationMin}-{pin.CalibrationMax}, deadzones min {pin.DeadzoneMin} max {pin.DeadzoneMax}, mode {pin.Mode}, ");
                    text.Append($"curve {(pin.CurveActive ? "active" : "inactive")} {string.Join(" ", Enumerable.Range(0, Points).Select(p => pin.Curve[1, p] + ":" + pin.Curve[0, p]))}; ");
                    text.AppendLine($"input {stages[0]} -> calibrated {stages[2]}, deadzones {stages[3]}, curve {stages[4]}");
                }

                return text.ToString().TrimEnd();
            }
        }

        private string Leds()
        {
            if (settings.Leds.Count == 0)
                return "none set";
            return string.Join(" ", settings.Leds.OrderBy(led => led.Key).Select(led => $"{led.Key}:#{led.Value[0]:X2}{led.Value[1]:X2}{led.Value[2]:X2}"));
        }

        /// <summary>
        /// What the pedals keep in their flash.
        /// </summary>
        private class Settings
        {
            public byte HardwareId = 1;
            public string Serial = "IP00000001";
            public byte Sensitivity;
            public byte[] Rgb = { 255, 57, 0 };
            public Dictionary<int, byte[]> Leds = new Dictionary<int, byte[]>();
            public Pin[] Pins = { new Pin(), new Pin(), new Pin() };

            public Settings Copy()
            {
                var copy = (Settings)MemberwiseClone();
                copy.Rgb = (byte[])Rgb.Clone();
                copy.Leds = Leds.ToDictionary(led => led.Key, led => (byte[])led.Value.Clone());
                copy.Pins = Pins.Select(pin => pin.Copy()).ToArray();
                return copy;
            }

            public bool SameAs(Settings other)
            {
                return HardwareId == other.HardwareId && Serial == other.Serial && Sensitivity == other.Sensitivity && Rgb.SequenceEqual(other.Rgb)
                    && Pins.Zip(other.Pins, (a, b) => a.SameAs(b)).All(same => same);
            }
        }

        private class Pin
        {
            public ushort CalibrationMax = ushort.MaxValue;
            public ushort CalibrationMin;
            public ushort DeadzoneMax;
            public ushort DeadzoneMin;
            public byte Mode;
            public bool CurveActive = true;
            public byte[,] Curve = { { 0, 20, 40, 60, 80, 100 }, { 0, 20, 40, 60, 80, 100 } };

            public Pin Copy()
            {
                var copy = (Pin)MemberwiseClone();
                copy.Curve = (byte[,])Curve.Clone();
                return copy;
            }

            public bool SameAs(Pin other)
            {
                return CalibrationMax == other.CalibrationMax && CalibrationMin == other.CalibrationMin && DeadzoneMax == other.DeadzoneMax
                    && DeadzoneMin == other.DeadzoneMin && Mode == other.Mode && CurveActive == other.CurveActive && Curve.Cast<byte>().SequenceEqual(other.Curve.Cast<byte>());
            }
        }
    }
}
