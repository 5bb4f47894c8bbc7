namespace QuavaVex.Services.USBHandler
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Finds the HID devices whose ids a device class declares, opens their handles, creates the
    /// device objects and removes the ones that were unplugged.
    /// </summary>
    internal class USBDeviceService : IUSBDeviceService
    {
        private const string NotImplementedMessage = "Devices: discovery, the DAO, the steering wheel and the hardware stand-in";

        public void CheckUSBDeviceChangesAndUpdateDevices(bool useTask = false)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public void CreateSafeFileHandlesAndDevicesInstances(List<KeyValuePair<Type, DevicePathAndGamepadPaths>> newDevices)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public List<KeyValuePair<Type, DevicePathAndGamepadPaths>> CheckForPresentUSBDevicesAndGetPaths()
        {
            throw new NotImplementedException(NotImplementedMessage);
        }

        public List<KeyValuePair<Type, DevicePathAndGamepadPaths>> CheckForNewAndRemoveDisconnectedDevices(List<KeyValuePair<Type, DevicePathAndGamepadPaths>> presentDevices)
        {
            throw new NotImplementedException(NotImplementedMessage);
        }
    }
}
