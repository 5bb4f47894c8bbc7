namespace QuavaVex.MelteNo.Manager
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using QuavaVex.MelteNo.Devices;
    using QuavaVex.Services.USBHandler;

    /// <summary>
    /// Holds every device the program has opened, keyed by USB path: first while it initializes,
    /// then once it is connected. The lists are read from the main thread and from worker threads.
    /// Its first use starts the device discovery, which looks for plugged and unplugged devices
    /// on a background thread for as long as the program runs.
    /// </summary>
    public static class GlobalDeviceManager
    {
        private const int DeviceDiscoveryPeriodMs = 250;

        public static readonly ConcurrentDictionary<string, RenroTorDevice> InitializingMelteNo = new ConcurrentDictionary<string, RenroTorDevice>();

        public static readonly ConcurrentDictionary<string, RenroTorDevice> ConnectedMelteNo = new ConcurrentDictionary<string, RenroTorDevice>();

        /// <summary>
        /// Raised on the thread that added or removed the device, not on the main thread.
        /// </summary>
        public static event EventHandler<DeviceChangedEventArgs> DeviceChangedEvent;

        /// <summary>
        /// The USB id fragments and name of every concrete device class, from its static DeviceIds
        /// and Name.
        /// </summary>
        public static Dictionary<Type, DeviceIdsHolder> RenroTorDeviceIdsDict => _renroTorDeviceIdsDict.Value;

        private static readonly Lazy<Dictionary<Type, DeviceIdsHolder>> _renroTorDeviceIdsDict = new Lazy<Dictionary<Type, DeviceIdsHolder>>(CreateDeviceIdsDict);

        private static readonly IUSBDeviceService _usbDeviceService = new USBDeviceService();

        static GlobalDeviceManager()
        {
            new Thread(DiscoverDevices) { IsBackground = true, Name = "Device discovery" }.Start();
        }

        public static List<RenroTorDevice> GetAllDevicesOfType(SimDeviceType type)
        {
            return ConnectedMelteNo.Values.Where(device => device.GetSupportedDeviceType() == type).ToList();
        }

        public static List<T> GetAllDevicesOfType<T>() where T : RenroTorDevice
        {
            return ConnectedMelteNo.Values.OfType<T>().ToList();
        }

        /// <summary>
        /// Throws if the device is not in the initializing list, so a device that was removed while
        /// it initialized is not reported as connected.
        /// </summary>
        public static void MoveFromInitializingToConnected(RenroTorDevice device)
        {
            var path = device.GetDeviceUSBPath();
            // A connected device initializes again after a reload from flash: it stays connected.
            if (ConnectedMelteNo.TryGetValue(path, out var connected) && connected == device)
                return;
            if (!InitializingMelteNo.TryRemove(path, out _))
                throw new InvalidOperationException($"Device {device.GetDeviceName()} at {path} is not initializing.");

            ConnectedMelteNo[path] = device;
            OnDeviceChangedEvent(new DeviceChangedEventArgs(DeviceChangedEventType.Added, device.GetDeviceIdentifier(), device.GetDeviceName()));
        }

        /// <summary>
        /// Drops a removed device; Removed is raised only for a device that was reported connected.
        /// </summary>
        internal static void RemoveDevice(RenroTorDevice device)
        {
            var path = device.GetDeviceUSBPath();
            InitializingMelteNo.TryRemove(path, out _);
            if (ConnectedMelteNo.TryRemove(path, out _))
                OnDeviceChangedEvent(new DeviceChangedEventArgs(DeviceChangedEventType.Removed, device.GetDeviceIdentifier(), device.GetDeviceName()));
        }

        public static IEnumerable<Type> GetImplementationsOf<T>()
        {
            return typeof(T).Assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type));
        }

        private static Dictionary<Type, DeviceIdsHolder> CreateDeviceIdsDict()
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            var dict = new Dictionary<Type, DeviceIdsHolder>();
            foreach (var type in GetImplementationsOf<RenroTorDevice>())
            {
                var deviceIds = (IEnumerable<string>)type.GetProperty("DeviceIds", flags).GetValue(null);
                var deviceName = (string)type.GetProperty("Name", flags).GetValue(null);
                dict.Add(type, new DeviceIdsHolder(deviceIds, deviceName));
            }

            return dict;
        }

        private static void DiscoverDevices()
        {
            while (true)
            {
                try
                {
                    _usbDeviceService.CheckUSBDeviceChangesAndUpdateDevices();
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }

                Thread.Sleep(DeviceDiscoveryPeriodMs);
            }
        }

        private static void OnDeviceChangedEvent(DeviceChangedEventArgs e)
        {
            DeviceChangedEvent?.Invoke(null, e);
        }
    }
}
