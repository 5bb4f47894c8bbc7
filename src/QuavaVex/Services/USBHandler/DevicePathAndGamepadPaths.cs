namespace QuavaVex.Services.USBHandler
{
    using System.Collections.Generic;

    /// <summary>
    /// The HID paths of one device: its command collection and its gamepad collections, keyed by
    /// collection number.
    /// </summary>
    public class DevicePathAndGamepadPaths
    {
        public readonly string DevicePath;
        public readonly Dictionary<int, string> GamepadPaths;

        public DevicePathAndGamepadPaths(string devicePath, Dictionary<int, string> gamepadPaths)
        {
            DevicePath = devicePath;
            GamepadPaths = gamepadPaths;
        }
    }
}
