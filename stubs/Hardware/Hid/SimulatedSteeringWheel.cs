// Part of the hardware stand-in (stubs/Hardware): a Forte Formula steering wheel (USB 2433:F200, rev 0200) as the
// program's RenroTorSteeringWheelForteFormula talks to it. Collection 2 takes the commands; collections 1, 3 and 4
// are gamepads. Every report is 64 bytes, byte 0 being the report id (2 for commands and their replies).
// It keeps its state in the byte layout of the program's USB structs (src/QuavaVex/MelteNo/Devices/Wheel) and
// answers every command from it. A reply to a command that sets something echoes it. The program reads the
// firmware version (USB_FIRMWARE_VERSION_RESP) and the descriptor type from the byte after the report id, so those
// replies follow the group byte; it reads the status (USB_GET_STATUS_RESP_TYPE), a rotary mode
// (USB_SET_ROTARY_STATE_TYPE) and the LED state (USB_SET_LED_OVERALL_STATE_TYPE) as a whole command struct from the
// byte after the report id, so those replies are the report id followed by the command with its data filled in.
// The wheel powers on in the LED init state and takes the active state once it is given LED settings. Setting the HID
// descriptor type reboots it with the new layout; the bootloader command starts its bootloader (DFU 2433:B200), which
// takes the firmware image at 0x08008000 (see SimulatedHidDevice). It reports the version of the image it runs.
// Console lines ("wheel" followed by):
//   (nothing)                    the wheel's state
//   press|release <0-19>         a button
//   turn <0-5> +|-               one step of an incremental encoder
//   rotary <0-2> <0-11>          an absolute encoder's position
//   hat <direction>              switch 1's hat: center, up, upright, right, downright, down, downleft, left, upleft
//   paddle left|right <0-100>    how far a clutch paddle is pulled, in percent (in button mode, past the bite point
//                                presses the paddle's button)
namespace Hardware.Hid
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    public class SimulatedSteeringWheel : SimulatedHidDevice
    {
        private const byte ReportIdCommands = 2;
        private const byte LedInitState = 1;
        private const byte LedActiveState = 2;
        private const int PriorityLength = 15;
        private const byte NoSimData = 255;
        private const int EncoderPulseMs = 100;

        private static readonly Version FactoryFirmwareVersion = new Version(1, 0, 0);
        private static readonly string[] LedStates = { "none", "init", "active", "standalone" };
        private static readonly string[] Connections = { "checking", "connected", "disconnected" };
        private static readonly string[] PaddleModes = { "combined", "split", "button" };
        private static readonly string[] HatDirections = { "center", "up", "upright", "right", "downright", "down", "downleft", "left", "upleft" };
        private static readonly string[] SimDataNames = { "rpm", "flag", "push-button", "switch" };

        // LED and control settings, each as the bytes the command carries after its LED or button command byte.
        private byte ledState = LedInitState;
        private readonly byte[] rainbow = new byte[6];
        private ushort rpm;
        private readonly byte[] rpmGroup = new byte[6];
        private readonly byte[][] rpmLeds = New(15, 12);
        private readonly byte[][] rpmPriorities = New(15, 3 * PriorityLength);
        private readonly byte[] flagGroup = new byte[17];
        private readonly byte[][] flagLeds = New(6, 4 + 3 * PriorityLength);
        private readonly byte[] pushButtonGroup = new byte[5];
        private readonly byte[][] pushButtonLeds = New(12, 8 + 3 * PriorityLength);
        private readonly byte[][] switchLeds = New(4, 8 + 3 * PriorityLength);
        private readonly byte[][] rotaryLeds = New(3, 32);
        private readonly byte[] rotaryModes = { 1, 1, 1 };
        private readonly byte[][] clutches = New(2, 3);
        private readonly ushort[][] simData = new ushort[4][];
        private byte descriptorType;

        // Inputs.
        private readonly bool[] buttons = new bool[20];
        private readonly int[] rotaryPositions = new int[3];
        private int hat;
        private readonly ushort[] paddles = new ushort[2];

        public override string Name => "wheel";

        protected override string HardwareId => "vid_2433&pid_f200&rev_0200";

        protected override int[] Collections => new[] { 1, 2, 3, 4 };

        protected override int CommandCollection => 2;

        protected override int ReportLength => 64;

        protected override ulong FirmwareAddress => 0x08008000;

        public Version FirmwareVersion => RunningFirmwareVersion(FactoryFirmwareVersion);

        public byte LedState { get { lock (this) return ledState; } }

        public byte RotaryMode(int encoder)
        {
            lock (this) return rotaryModes[encoder];
        }

        public byte ClutchBitePoint(int paddle)
        {
            lock (this) return clutches[paddle][2];
        }

        public void Press(int button, bool pressed)
        {
            lock (this)
            {
                buttons[button] = pressed;
                SendGamepadReports(0);
            }
        }

        /// <summary>
        /// One step: the encoder's plus or minus bit is set in one report and cleared in a report a pulse later, as a
        /// real encoder holds its step's button for a short pulse.
        /// </summary>
        public void Turn(int encoder, bool plus)
        {
            lock (this)
            {
                SendGamepadReports(1u << (16 + 2 * encoder + (plus ? 1 : 0)));
                Task.Delay(EncoderPulseMs).ContinueWith(_ => { lock (this) SendGamepadReports(0); });
            }
        }

        public void SetRotaryPosition(int encoder, int position)
        {
            lock (this)
            {
                rotaryPositions[encoder] = position;
                SendGamepadReports(0);
            }
        }

        public void SetHat(int direction)
        {
            lock (this)
            {
                hat = direction;
                SendGamepadReports(0);
            }
        }

        public void SetPaddle(int paddle, ushort value)
        {
            lock (this)
            {
                paddles[paddle] = value;
                SendGamepadReports(0);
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
                    case "press":
                    case "release":
                        Press(Number(words[1], buttons.Length), words[0] == "press");
                        return "";
                    case "turn":
                        if (words[2] != "+" && words[2] != "-")
                            break;
                        Turn(Number(words[1], 6), words[2] == "+");
                        return "";
                    case "rotary":
                        SetRotaryPosition(Number(words[1], 3), Number(words[2], 12));
                        return "";
                    case "hat":
                        if (!HatDirections.Contains(words[1]))
                            break;
                        SetHat(Array.IndexOf(HatDirections, words[1]));
                        return "";
                    case "paddle":
                        if (words[1] != "left" && words[1] != "right")
                            break;
                        SetPaddle(words[1] == "left" ? 0 : 1, (ushort)Math.Round(Number(words[2], 101) * 655.35));
                        return "";
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
            }

            return "usage: wheel [press|release <0-19> | turn <0-5> +|- | rotary <0-2> <0-11> | hat <direction> | paddle left|right <0-100>]";
        }

        protected override void OnOutputReport(int collection, byte[] report)
        {
            if (collection != CommandCollection || report[0] != ReportIdCommands)
                return;

            switch (report[1])
            {
                case 0x10: // firmware version
                    report[2] = (byte)FirmwareVersion.Major;
                    report[3] = (byte)FirmwareVersion.Minor;
                    report[4] = (byte)FirmwareVersion.Build;
                    break;
                case 113: // set HID descriptor type: the wheel reboots with it, no reply
                    var rebooted = (SimulatedSteeringWheel)Rebooted();
                    rebooted.descriptorType = report[2];
                    Task.Run(() => HidStack.Reenumerate(this, rebooted, 1000));
                    return;
                case 114: // get HID descriptor type
                    report[2] = descriptorType;
                    break;
                case 0x50: // status
                    report = WithReportId(report);
                    report[3] = ledState;
                    report[4] = report[5] = 1; // both clutch paddles connected
                    break;
                case 0x51:
                    report = ButtonCommand(report);
                    break;
                case 0x52:
                    LedCommand(report);
                    break;
                case 83: // get LED state
                    report = WithReportId(report);
                    report[4] = ledState;
                    break;
                case 0x54:
                    rpm = (ushort)(report[3] << 8 | report[4]);
                    break;
                case 0x7F: // bootloader: the wheel leaves the HID list for DFU mode, no reply
                    EnterBootloader(0x2433, 0xB200);
                    return;
            }

            SendInputReport(CommandCollection, report);
        }

        private byte[] ButtonCommand(byte[] report)
        {
            var unit = report[3] == 2 ? 0 : report[3] == 5 ? 1 : -1;
            switch (report[2])
            {
                case 0: // set rotary mode: index, mode
                    rotaryModes[report[3]] = report[4];
                    return report;
                case 1: // set unit state: unit, connection, mode, bite point
                    Array.Copy(report, 4, clutches[unit], 0, 3);
                    return report;
                case 5: // get rotary mode
                    report = WithReportId(report);
                    report[5] = rotaryModes[report[4]];
                    return report;
                case 8: // get clutch bite point
                    report = WithReportId(report);
                    report[5] = clutches[unit][2];
                    return report;
            }

            return report;
        }

        private void LedCommand(byte[] report)
        {
            var command = report[2];
            var index = report[3];
            switch (command)
            {
                case 0:
                    ledState = index;
                    return;
                case 1:
                    Array.Copy(report, 3, rainbow, 0, rainbow.Length);
                    return;
                case 3:
                    Array.Copy(report, 3, rpmGroup, 0, rpmGroup.Length);
                    break;
                case 4:
                    Array.Copy(report, 4, rpmLeds[index], 0, rpmLeds[index].Length);
                    break;
                case 5:
                    Array.Copy(report, 4, rpmPriorities[index], 0, rpmPriorities[index].Length);
                    break;
                case 6:
                    Array.Copy(report, 3, flagGroup, 0, flagGroup.Length);
                    break;
                case 8:
                    Array.Copy(report, 4, flagLeds[index], 0, flagLeds[index].Length);
                    break;
                case 9:
                    Array.Copy(report, 3, pushButtonGroup, 0, pushButtonGroup.Length);
                    break;
                case 10:
                    Array.Copy(report, 4, pushButtonLeds[index], 0, pushButtonLeds[index].Length);
                    break;
                case 11: // one LED of a switch: LED index, switch index, then its colours and priorities
                    Array.Copy(report, 5, switchLeds[report[4] * 2 + index], 0, switchLeds[0].Length);
                    break;
                case 13: // the four LEDs of an absolute encoder
                    Array.Copy(report, 4, rotaryLeds[index], 0, rotaryLeds[index].Length);
                    break;
                case 14:
                case 15:
                case 16:
                case 17: // sim data of the LED priorities, big-endian values
                    simData[command - 14] = Enumerable.Range(0, 30).Select(i => (ushort)(report[3 + 2 * i] << 8 | report[4 + 2 * i])).ToArray();
                    break;
                case 19: // both LEDs of a switch: active 0 and 1, inactive 0 and 1
                    for (int led = 0; led < 2; led++)
                    {
                        Array.Copy(report, 4 + 4 * led, switchLeds[index * 2 + led], 0, 4);
                        Array.Copy(report, 12 + 4 * led, switchLeds[index * 2 + led], 4, 4);
                    }

                    break;
            }

            if (ledState == LedInitState)
                ledState = LedActiveState;
        }

        private void SendGamepadReports(uint pulses)
        {
            uint buttons1 = pulses, buttons3 = 0, buttons4 = 0;
            for (int i = 0; i < buttons.Length; i++)
                buttons1 |= buttons[i] ? 1u << (i < 16 ? i : i + 12) : 0;
            buttons3 |= 1u << rotaryPositions[0] | 1u << (14 + rotaryPositions[1]);
            for (int paddle = 0; paddle < 2; paddle++) // in button mode a paddle pulled past its bite point presses its button
                buttons3 |= clutches[paddle][1] == 2 && paddles[paddle] > clutches[paddle][2] * 655.35 ? 1u << (28 + paddle) : 0;
            buttons4 |= 1u << rotaryPositions[2];

            var col1 = new List<byte> { 1 };
            col1.AddRange(BitConverter.GetBytes(buttons1));
            col1.AddRange(BitConverter.GetBytes(paddles[0]));
            col1.AddRange(BitConverter.GetBytes(paddles[1]));
            var col3 = new List<byte> { 3 };
            col3.AddRange(BitConverter.GetBytes(buttons3));
            var col4 = new List<byte> { 4 };
            col4.AddRange(BitConverter.GetBytes(buttons4));
            col4.Add((byte)hat);

            if (descriptorType == 1) // one gamepad: every input in collection 1's report
            {
                col1.AddRange(col3.Skip(1));
                col1.AddRange(col4.Skip(1));
                SendInputReport(1, col1.ToArray());
                return;
            }

            SendInputReport(1, col1.ToArray());
            SendInputReport(3, col3.ToArray());
            SendInputReport(4, col4.ToArray());
        }

        private string State()
        {
            lock (this)
            {
                var text = new StringBuilder();
                text.AppendLine($"wheel: {Presence}, firmware {FirmwareVersion.ToString(3)}, HID descriptor {(descriptorType == 1 ? "one gamepad" : "three gamepads")}");
                text.AppendLine($"LED state {Label(LedStates, ledState)}; standalone rainbow: value {rainbow[0]}, hue {U16(rainbow, 1)}-{U16(rainbow, 3)}, speed {(sbyte)rainbow[5]}");
                text.AppendLine($"RPM {rpm}; shift light group: blink rate {U16(rpmGroup, 0)}, inactive {Color(rpmGroup, 2)}");
                for (int i = 0; i < rpmLeds.Length; i++)
                    text.AppendLine($"shift light {i}: active {Color(rpmLeds[i], 8)} from {U16(rpmLeds[i], 2)}, blink {Color(rpmLeds[i], 4)} from {U16(rpmLeds[i], 0)}; {Priorities(rpmPriorities[i], 0)}");
                text.AppendLine($"flag group: flags {string.Join("", flagGroup.Take(6))}, over priority {flagGroup[6]}, blink timeout {U16(flagGroup, 7)}, active {Color(flagGroup, 9)}, inactive {Color(flagGroup, 13)}");
                for (int i = 0; i < flagLeds.Length; i++)
                    text.AppendLine($"flag led {i}: inactive {Color(flagLeds[i], 0)}; {Priorities(flagLeds[i], 4)}");
                text.AppendLine($"push-button group: single {pushButtonGroup[0]}, inactive {Color(pushButtonGroup, 1)}");
                for (int i = 0; i < pushButtonLeds.Length; i++)
                    text.AppendLine($"push-button led {i}: active {Color(pushButtonLeds[i], 0)}, inactive {Color(pushButtonLeds[i], 4)}; {Priorities(pushButtonLeds[i], 8)}");
                for (int i = 0; i < switchLeds.Length; i++)
                    text.AppendLine($"switch {i / 2} led {i % 2}: active {Color(switchLeds[i], 0)}, inactive {Color(switchLeds[i], 4)}; {Priorities(switchLeds[i], 8)}");
                for (int i = 0; i < rotaryLeds.Length; i++)
                    text.AppendLine($"rotary {i}: mode {(rotaryModes[i] == 1 ? "absolute" : "incremental")}, leds active {string.Join(" ", Enumerable.Range(0, 4).Select(led => Color(rotaryLeds[i], 4 * led)))}, inactive {string.Join(" ", Enumerable.Range(4, 4).Select(led => Color(rotaryLeds[i], 4 * led)))}");
                for (int i = 0; i < clutches.Length; i++)
                    text.AppendLine($"clutch {(i == 0 ? "left" : "right")}: connection {Label(Connections, clutches[i][0])}, mode {Label(PaddleModes, clutches[i][1])}, bite point {clutches[i][2]}");
                text.AppendLine("sim data: " + string.Join("; ", Enumerable.Range(0, 4).Select(i => SimDataNames[i] + " " + (simData[i] == null ? "-" : simData[i].All(v => v == 0) ? "0" : string.Join(" ", simData[i].Reverse().SkipWhile(v => v == 0).Reverse())))));
                text.Append($"inputs: buttons pressed {string.Join(" ", Enumerable.Range(0, buttons.Length).Where(i => buttons[i]).DefaultIfEmpty(-1)).Replace("-1", "none")}, rotary positions {string.Join(" ", rotaryPositions)}, hat {HatDirections[hat]}, paddles {paddles[0]} {paddles[1]}");
                return text.ToString();
            }
        }

        /// <summary>
        /// The HID descriptor type is a setting kept in flash.
        /// </summary>
        protected override SimulatedHidDevice Rebooted()
        {
            var rebooted = (SimulatedSteeringWheel)base.Rebooted();
            rebooted.descriptorType = descriptorType;
            return rebooted;
        }

        private static byte[][] New(int count, int length)
        {
            return Enumerable.Range(0, count).Select(i => new byte[length]).ToArray();
        }

        private static byte[] WithReportId(byte[] report)
        {
            var reply = new byte[report.Length];
            reply[0] = ReportIdCommands;
            Array.Copy(report, 0, reply, 1, report.Length - 1);
            return reply;
        }

        private static int Number(string word, int limit)
        {
            var number = int.Parse(word, CultureInfo.InvariantCulture);
            if (number < 0 || number >= limit)
                throw new ArgumentException(word);
            return number;
        }

        private static string Label(string[] names, byte value)
        {
            return value < names.Length ? names[value] : value.ToString();
        }

        private static int U16(byte[] bytes, int offset)
        {
            return bytes[offset] | bytes[offset + 1] << 8;
        }

        // COLOR_LED_STRUCT_TYPE: red, green, blue, intensity.
        private static string Color(byte[] bytes, int offset)
        {
            return $"#{bytes[offset]:X2}{bytes[offset + 1]:X2}{bytes[offset + 2]:X2}/{bytes[offset + 3]}";
        }

        // Three LED_CONTROL_DEPENDENCY_TYPE: sim data index, blink value, active value, blink time-out, blink colour, colour.
        // A priority without sim data (index 255) or never set shows as "-".
        private static string Priorities(byte[] bytes, int offset)
        {
            return "priorities " + string.Join(" | ", Enumerable.Range(0, 3).Select(p => offset + p * PriorityLength).Select(o =>
                bytes[o] == NoSimData || bytes.Skip(o).Take(PriorityLength).All(b => b == 0) ? "-" :
                $"data {bytes[o]} blink {U16(bytes, o + 1)} active {U16(bytes, o + 3)} time-out {U16(bytes, o + 5)} {Color(bytes, o + 7)} {Color(bytes, o + 11)}"));
        }
    }
}
