/*
 * Carries one firmware update state change: the device's type, class and manufacturer identity,
 * its UpdateState and its integer hash id. All are readonly fields set once in the constructor.
 */
namespace Race_Hub_Scripts.Events
{
    using Race_Hub_Scripts.MelteNo.DataObjects;

    using QuavaVex.Services.SoftwareUpdate;

    public class DeviceFirmwareUpdateStateChangedArgs
    {
        public readonly RenroTorDeviceIdentifier DeviceIdentifier;
        public readonly UpdateState UpdateState;
        public readonly int hashId;

        public DeviceFirmwareUpdateStateChangedArgs(RenroTorDeviceIdentifier deviceIdentifier, UpdateState updateState, int hashId)
        {
            DeviceIdentifier = deviceIdentifier;
            UpdateState = updateState;
            this.hashId = hashId;
        }
    }
}
