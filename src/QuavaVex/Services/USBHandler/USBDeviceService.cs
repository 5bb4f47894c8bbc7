namespace QuavaVex.Services.USBHandler
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Win32.SafeHandles;

    using QuavaVex.MelteNo.Devices;
    using QuavaVex.MelteNo.Manager;

    using Win32;

    /// <summary>
    /// Finds the HID devices whose ids a device class declares, opens their handles, creates the
    /// device objects and removes the ones that were unplugged.
    /// </summary>
    internal class USBDeviceService : IUSBDeviceService
    {
        /// <summary>
        /// How long a removed device may take to send its last commands before it is disposed.
        /// </summary>
        private const int ReadyToDisposeTimeoutMs = 5000;

        private readonly object _checkLock = new object();

        /// <summary>
        /// Devices whose removal is running, by USB path.
        /// </summary>
        private readonly ConcurrentDictionary<string, RenroTorDevice> _removing = new ConcurrentDictionary<string, RenroTorDevice>();

        public void CheckUSBDeviceChangesAndUpdateDevices(bool useTask = false)
        {
            if (useTask)
            {
                Task.Run(() => CheckUSBDeviceChangesAndUpdateDevices());
                return;
            }

            lock (_checkLock)
            {
                var presentDevices = CheckForPresentUSBDevicesAndGetPaths();
                var newDevices = CheckForNewAndRemoveDisconnectedDevices(presentDevices);
                CreateSafeFileHandlesAndDevicesInstances(newDevices);
            }
        }

        /// <summary>
        /// Opens the command collection for writing and for reading and each gamepad collection for
        /// reading, creates the device and starts its initialization. A device whose handles do not
        /// all open is tried again on the next check.
        /// </summary>
        public void CreateSafeFileHandlesAndDevicesInstances(List<KeyValuePair<Type, DevicePathAndGamepadPaths>> newDevices)
        {
            foreach (var newDevice in newDevices)
            {
                var paths = newDevice.Value;
                var writeHandle = Open(paths.DevicePath, Kernel32.GENERIC_WRITE);
                var readHandle = Open(paths.DevicePath, Kernel32.GENERIC_READ);
                var gamepadHandles = paths.GamepadPaths.ToDictionary(pair => pair.Key, pair => Open(pair.Value, Kernel32.GENERIC_READ));
                var handles = gamepadHandles.Values.Concat(new[] { writeHandle, readHandle }).ToList();

                RenroTorDevice device = null;
                try
                {
                    if (handles.All(handle => !handle.IsInvalid))
                        device = (RenroTorDevice)Activator.CreateInstance(newDevice.Key, paths.DevicePath, writeHandle, readHandle, gamepadHandles);
                    else
                        ErrorInformer.AddErrorMessage($"Could not open {paths.DevicePath} and its gamepad collections, error {Kernel32.GetLastError()}");
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }

                if (device == null)
                {
                    handles.ForEach(handle => handle.Dispose());
                    continue;
                }

                GlobalDeviceManager.InitializingMelteNo[paths.DevicePath] = device;
                device.Initialize();
            }
        }

        /// <summary>
        /// The present HID interfaces that a device class declares as its command collection, each with
        /// the paths of the same device's other collections, keyed by collection number.
        /// </summary>
        public List<KeyValuePair<Type, DevicePathAndGamepadPaths>> CheckForPresentUSBDevicesAndGetPaths()
        {
            var interfacePaths = GetHidInterfacePaths();
            var presentDevices = new List<KeyValuePair<Type, DevicePathAndGamepadPaths>>();
            foreach (var deviceClass in GlobalDeviceManager.RenroTorDeviceIdsDict)
            {
                foreach (var path in interfacePaths.Where(path => deviceClass.Value.deviceIds.Any(id => path.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0)))
                {
                    var device = SplitInterfacePath(path);
                    var gamepadPaths = interfacePaths
                        .Select(other => (path: other, parts: SplitInterfacePath(other)))
                        .Where(other => other.parts.device == device.device && other.parts.collection != device.collection)
                        .ToDictionary(other => other.parts.collection, other => other.path);
                    presentDevices.Add(new KeyValuePair<Type, DevicePathAndGamepadPaths>(deviceClass.Key, new DevicePathAndGamepadPaths(path, gamepadPaths)));
                }
            }

            return presentDevices;
        }

        /// <summary>
        /// Starts the removal of every known device that is no longer present and returns the present
        /// devices that are not known yet.
        /// </summary>
        public List<KeyValuePair<Type, DevicePathAndGamepadPaths>> CheckForNewAndRemoveDisconnectedDevices(List<KeyValuePair<Type, DevicePathAndGamepadPaths>> presentDevices)
        {
            var presentPaths = new HashSet<string>(presentDevices.Select(device => device.Value.DevicePath), StringComparer.OrdinalIgnoreCase);
            var knownDevices = GlobalDeviceManager.InitializingMelteNo.Values.Concat(GlobalDeviceManager.ConnectedMelteNo.Values).ToList();
            foreach (var device in knownDevices.Where(device => !presentPaths.Contains(device.GetDeviceUSBPath())))
            {
                RemoveDevice(device);
            }

            var knownPaths = new HashSet<string>(knownDevices.Select(device => device.GetDeviceUSBPath()).Concat(_removing.Keys), StringComparer.OrdinalIgnoreCase);
            return presentDevices.Where(device => !knownPaths.Contains(device.Value.DevicePath)).ToList();
        }

        /// <summary>
        /// On a task of its own: the device sends its last commands, then it is disposed and the
        /// manager drops it.
        /// </summary>
        private void RemoveDevice(RenroTorDevice device)
        {
            if (!_removing.TryAdd(device.GetDeviceUSBPath(), device))
                return;

            Task.Run(() =>
            {
                try
                {
                    device.PrepareForDispose();
                    SpinWait.SpinUntil(() => device.ReadyToDispose, ReadyToDisposeTimeoutMs);
                    device.Dispose();
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }

                GlobalDeviceManager.RemoveDevice(device);
                _removing.TryRemove(device.GetDeviceUSBPath(), out _);
            });
        }

        private static SafeFileHandle Open(string path, uint access)
        {
            return Kernel32.CreateFile(path, access, Kernel32.FILE_SHARE_READ | Kernel32.FILE_SHARE_WRITE, IntPtr.Zero, Kernel32.OPEN_EXISTING, 0, IntPtr.Zero);
        }

        /// <summary>
        /// The device interface paths of the HID class that are present now.
        /// </summary>
        private static List<string> GetHidInterfacePaths()
        {
            var paths = new List<string>();
            Hid.HidD_GetHidGuid(out var hidGuid);
            var deviceInfoSet = SetupApi.SetupDiGetClassDevs(ref hidGuid, null, IntPtr.Zero, SetupApi.DIGCF_PRESENT | SetupApi.DIGCF_DEVICEINTERFACE);
            if (deviceInfoSet == SetupApi.INVALID_HANDLE_VALUE)
                return paths;

            try
            {
                var interfaceData = new SP_DEVICE_INTERFACE_DATA { cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA)) };
                for (uint index = 0; SetupApi.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref hidGuid, index, ref interfaceData); index++)
                {
                    var detailData = new SP_DEVICE_INTERFACE_DETAIL_DATA { cbSize = IntPtr.Size == 8 ? 8u : 6u };
                    if (SetupApi.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, ref detailData, (uint)Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DETAIL_DATA)), out _, IntPtr.Zero))
                        paths.Add(detailData.DevicePath);
                }
            }
            finally
            {
                SetupApi.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }

            return paths;
        }

        /// <summary>
        /// Splits \\?\hid#vid_2433&amp;pid_f200&amp;rev_0200&amp;col02#7&amp;2b1c0001&amp;0&amp;0001#{guid} into
        /// what the collections of one device share (the hardware id before "&amp;col" and the instance
        /// id before its last part) and the collection number.
        /// </summary>
        private static (string device, int collection) SplitInterfacePath(string path)
        {
            var parts = path.ToLowerInvariant().Split('#');
            var col = parts.Length < 3 ? -1 : parts[1].LastIndexOf("&col", StringComparison.Ordinal);
            var instanceEnd = parts.Length < 3 ? -1 : parts[2].LastIndexOf('&');
            if (col < 0 || instanceEnd < 0 || !int.TryParse(parts[1].Substring(col + 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var collection))
                return (path, 0);

            return (parts[1].Substring(0, col) + "#" + parts[2].Substring(0, instanceEnd), collection);
        }
    }
}
