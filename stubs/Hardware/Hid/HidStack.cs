// Part of the hardware stand-in (stubs/Hardware): the Windows HID stack with the simulated devices plugged into it. It
// lists the present HID interface paths (SetupApi), opens them (Kernel32.CreateFile), and plugs and unplugs devices:
// from the start's arguments, from console lines and from tests. Console lines:
//   plug <device>, unplug <device>     e.g. plug wheel, plug wheelbase, plug pedals
//   <device> [...]                     the device's state, or a line for the device (see SimulatedSteeringWheel,
//                                      SimulatedWheelbase, SimulatedPedals)
namespace Hardware.Hid
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Microsoft.Win32.SafeHandles;

    using UnityEngine.StandIn;

    public static class HidStack
    {
        /// <summary>
        /// GUID_DEVINTERFACE_HID.
        /// </summary>
        public static readonly Guid HidInterfaceGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");

        /// <summary>
        /// The devices that can be plugged in by name.
        /// </summary>
        private static readonly Dictionary<string, Func<SimulatedHidDevice>> kinds = new Dictionary<string, Func<SimulatedHidDevice>>
        {
            { "wheel", () => new SimulatedSteeringWheel() },
            { "wheelbase", () => new SimulatedWheelbase() },
            { "pedals", () => new SimulatedPedals() },
        };

        /// <summary>
        /// The last device of each name plugged in, still there after it was unplugged so its state can be shown.
        /// </summary>
        private static readonly Dictionary<string, SimulatedHidDevice> devices = new Dictionary<string, SimulatedHidDevice>();

        private static int plugCount;

        static HidStack()
        {
            Host.CommandHook += OnConsoleLine;
        }

        public static IEnumerable<string> DeviceNames => kinds.Keys;

        /// <summary>
        /// Takes the console lines from now on (the static constructor registers them).
        /// </summary>
        public static void RegisterConsole()
        {
        }

        /// <summary>
        /// Plugs in a new device of that name (the device starts as when it is powered on).
        /// </summary>
        public static SimulatedHidDevice Plug(string name)
        {
            return Plug(kinds[name]());
        }

        public static T Plug<T>(T device) where T : SimulatedHidDevice
        {
            lock (devices)
            {
                if (Find(device.Name)?.PluggedIn == true)
                    throw new InvalidOperationException(device.Name + " is already plugged in");

                device.InstanceId = $"7&{0x2b1c0000 + ++plugCount:x8}&0";
                device.PluggedIn = true;
                devices[device.Name] = device;
                return device;
            }
        }

        /// <summary>
        /// False when no device of that name is plugged in (in HID or DFU mode).
        /// </summary>
        public static bool Unplug(string name)
        {
            lock (devices)
            {
                var device = Find(name);
                if (device?.PluggedIn != true)
                    return device?.LeaveDfuMode() == true;

                device.Unplugged();
                return true;
            }
        }

        /// <summary>
        /// The device of that name plugged in last, or null.
        /// </summary>
        public static SimulatedHidDevice Find(string name)
        {
            lock (devices)
            {
                return devices.TryGetValue(name, out var device) ? device : null;
            }
        }

        /// <summary>
        /// The device leaves the list and comes back after a while as the device given, e.g. after it rebooted.
        /// </summary>
        internal static void Reenumerate(SimulatedHidDevice device, SimulatedHidDevice rebooted, int milliseconds)
        {
            Unplug(device.Name);
            Task.Delay(milliseconds).ContinueWith(_ =>
            {
                lock (devices)
                {
                    if (Find(device.Name) == device)
                        Plug(rebooted);
                }
            });
        }

        /// <summary>
        /// The devices in DFU mode, which the USB list shows under their DFU ids.
        /// </summary>
        internal static SimulatedHidDevice[] InDfuMode()
        {
            lock (devices)
            {
                return devices.Values.Where(device => device.DfuIds != null).ToArray();
            }
        }

        internal static string[] PresentInterfacePaths()
        {
            lock (devices)
            {
                return devices.Values.Where(device => device.PluggedIn).SelectMany(device => device.InterfacePaths).ToArray();
            }
        }

        /// <summary>
        /// Null when no present device has that path.
        /// </summary>
        internal static SafeFileHandle Open(string path, bool forWriting)
        {
            lock (devices)
            {
                return devices.Values.Where(device => device.PluggedIn).Select(device => device.Open(path, forWriting)).FirstOrDefault(handle => handle != null);
            }
        }

        private static string OnConsoleLine(string line)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && (words[0] == "plug" || words[0] == "unplug") && kinds.ContainsKey(words[1]))
            {
                if (words[0] == "unplug")
                    return Unplug(words[1]) ? words[1] + " unplugged" : words[1] + " is not plugged in";
                if (Find(words[1])?.PluggedIn == true)
                    return words[1] + " is already plugged in";
                Plug(words[1]);
                return words[1] + " plugged in";
            }

            if (words.Length == 0 || !kinds.ContainsKey(words[0]))
                return null;

            var device = Find(words[0]);
            return device == null ? words[0] + " was never plugged in" : device.Console(words.Skip(1).ToList());
        }
    }
}
