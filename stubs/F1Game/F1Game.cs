// Stand-in for the games F1 2021 (process F1_2021_dx12) and F1 22 (process F1_22): the exe's own name says which game
// it is. It sends that game's UDP telemetry to 127.0.0.1 on the game's port at the game's rate, with the values given on
// its command line, until it is stopped (Ctrl+C, kill). With --install it writes the registry entry that the game's
// installer leaves (the installed program's name and folder) and nothing else.
// Arguments (all optional):
//   --port <n>            UDP port (20777)            --rate <n>       datagram frames a second (20, the games' default)
//   --rpm <n>             engine revs (9000)          --max-rpm <n>    rev limit (12000)
//   --gear <n>            gear, -1 reverse, 0 neutral (3)
//   --rev-lights <0-100>  rev lights percent (revs over the rev limit)
//   --speed <km/h>        speed (250)                 --drs 0|1        DRS open (0)
//   --drs-allowed 0|1     DRS allowed (0)             --pit-limiter 0|1
//   --flag <name>         the car's FIA flag: none, green, blue, yellow, safetycar, white, chequered, doubleyellow, black
//   --install             writes the registry entry and ends
namespace F1Game
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using Microsoft.Win32;

    public static class F1Game
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        public static int Main(string[] args)
        {
            string exe = Environment.GetCommandLineArgs()[0];
            bool f1_22 = Path.GetFileNameWithoutExtension(exe).StartsWith("F1_22", StringComparison.OrdinalIgnoreCase);
            // The names the installers give the games (the detection matches them exactly).
            string displayName = f1_22 ? "F1® 22" : "F1 2021";
            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i].TrimStart('-');
                options[name] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "1";
            }

            if (options.ContainsKey("install"))
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + displayName))
                {
                    key.SetValue("DisplayName", displayName);
                    key.SetValue("InstallLocation", Path.GetDirectoryName(Path.GetFullPath(exe)));
                }
                Console.WriteLine(displayName + " installed in " + Path.GetDirectoryName(Path.GetFullPath(exe)));
                return 0;
            }

            var telemetry = new Telemetry(f1_22 ? (ushort)2022 : (ushort)2021)
            {
                Rpm = Number(options, "rpm", 9000),
                MaxRpm = Number(options, "max-rpm", 12000),
                Gear = Number(options, "gear", 3),
                Speed = Number(options, "speed", 250),
                Drs = Number(options, "drs", 0) != 0,
                DrsAllowed = Number(options, "drs-allowed", 0) != 0,
                PitLimiter = Number(options, "pit-limiter", 0) != 0,
                Flag = options.ContainsKey("flag") ? Array.IndexOf(Telemetry.Flags, options["flag"].ToLowerInvariant()) : 0,
            };
            telemetry.RevLightsPercent = Number(options, "rev-lights", Math.Min(100, telemetry.Rpm * 100 / telemetry.MaxRpm));
            if (telemetry.Flag < 0)
            {
                Console.WriteLine("Unknown flag: " + options["flag"] + " (" + string.Join(", ", Telemetry.Flags) + ")");
                return 1;
            }
            int port = Number(options, "port", 20777);
            int rate = Math.Max(1, Number(options, "rate", 20));

            Console.WriteLine(displayName + " sends to 127.0.0.1:" + port + " at " + rate + " Hz");
            using (var client = new UdpClient())
            {
                foreach (byte[] datagram in telemetry.Start())
                {
                    client.Send(datagram, datagram.Length, "127.0.0.1", port);
                }
                // Until the process is stopped (Ctrl+C, kill).
                while (true)
                {
                    Thread.Sleep(1000 / rate);
                    foreach (byte[] datagram in telemetry.Frame(1f / rate))
                    {
                        client.Send(datagram, datagram.Length, "127.0.0.1", port);
                    }
                }
            }
        }

        private static int Number(Dictionary<string, string> options, string name, int defaultValue)
        {
            return options.TryGetValue(name, out string text) ? int.Parse(text) : defaultValue;
        }
    }
}
