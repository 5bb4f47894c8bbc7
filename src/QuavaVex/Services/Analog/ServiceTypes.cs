/*
 * Declares the service contracts for analog pin settings, SD card settings, raw file-handle
 * transfers and USB device discovery. It also declares result and state enums for queued commands,
 * software updates, RPM LED control and USB communication. The contracts carry no logic; they fix
 * the argument and return shapes that implementations and callers agree on.
 */
namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Getters return int while setters take ushort, and sensitivity is set as a byte, so a caller
    /// passing a read value back must check that it fits the narrower type.
    /// </summary>
    public interface IAnalogService
    {
        int GetAnalogMode(int pinNum);
        int GetCalibrationMax(int pinNum, bool forceCallToDevice, int expectedValue);
        int GetCalibrationMin(int pinNum, bool forceCallToDevice, int expectedValue);
        void SetCalibrationMax(int pinNum, ushort Value);
        void SetCalibrationMin(int pinNum, ushort Value);
        int GetDeadzoneMax(int pinNum, bool forceCallToDevice, int expectedValue);
        int GetDeadzoneMin(int pinNum, bool forceCallToDevice, int expectedValue);
        void SetDeadzoneMax(int pinNum, ushort Value);
        void SetDeadzoneMin(int pinNum, ushort Value);
        void SetCalibrationsAndDeadzones(int pinNum, ushort calibrationMax, ushort calibrationMin, ushort deadzoneMax, ushort deadzoneMin, bool responseCurveActive);
        Assets.Race_Hub_Scripts.MelteNo.DataObjects.ReadOnlyAnalogPin GetCalibrationsAndDeadzones(int pinNum, bool forceCallToDevice);
        void SetAnalogMode(int pinNum, int mode);
        void SetResponseCurveValue(int pinNum, int valueCurveIndex, int valueOutput, int valueInput);
        /// <summary>
        /// The response curve moves as a two-dimensional byte array in both directions;
        /// GetResponseCurve returns the same array type that SetFullResponseCurve takes.
        /// </summary>
        void SetFullResponseCurve(int pinNum, byte[,] responseCurve);
        byte[,] GetResponseCurve(int pinNum, bool forceCallToDevice);
        int GetAnalogSensitivity(bool forceCallToDevice);
        void SetAnalogSensitivity(byte sensitivity);
    }
}

namespace QuavaVex.Services.DAO
{
    internal interface ISafeFileHandleDAO
    {
        /// <summary>
        /// SendDataWithReturn hands back the reply bytes and SendDataNoRead reports a bool. Both
        /// take a retry count.
        /// </summary>
        byte[] SendDataWithReturn(byte[] outBytes, int retries);
        bool SendDataNoRead(byte[] outBytes, int retries);
        byte[] ReadData();
    }

    public enum UniqueReplacementQueueCommand
    {
        GetStatus,
        SetRpm,
        SetSimDataBuffersAll,
        SetSimDataBufferPush,
        SetSimDataBufferFlag,
        SetSimDataBufferRpm,
        SetRpmLeds,
        SetPushButtonLeds,
        SetRotaryLeds,
        SetRockerSwitchLeds,
        SetRpmGroup,
        SetRotaryGroups,
        SetRockerSwitchGroups,
        SetAllLeds,
        GetInput
    }
}

namespace QuavaVex.Services.RaceLCD
{
    /// <summary>
    /// Unlike IAnalogService, the setters here return a bool that callers can check.
    /// </summary>
    public interface ISDCardService
    {
        int GetAnalogMode(int pinNum);
        int GetCalibrationMax(int pinNum);
        bool SetCalibrationMax(int pinNum, ushort Value);
        bool SetCalibrationMin(int pinNum, ushort Value);
        bool SetAnalogMode(int pinNum, int mode);
    }
}

namespace QuavaVex.Services.SoftwareUpdate
{
    public enum UpdateState
    {
        Unknown,
        OutDated,
        Official,
        Beta,
        BetaAvailable,
        Unsupported
    }
}

namespace QuavaVex.Services.SteeringWheel
{
    public enum RpmLedControlMode
    {
        ProfileOverride,
        SimControl,
        Preset
    }
}

namespace QuavaVex.Services.USBHandler
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// No member is 0, so default(CommunicationResult) matches no name. Success is 2 and ErrorSend
    /// is 10.
    /// </summary>
    public enum CommunicationResult
    {
        ErrorSend = 10,
        ErrorReceive = 1,
        Success = 2,
        TimeoutSend = 3,
        TimeoutReceive = 4,
        TimeoutUnknown = 5,
        ErrorNotAttached = 6,
        ErrorException = 7,
        TimeoutException = 8,
        ErrorUnknown = 9
    }

    /// <summary>
    /// The fields are sequential by default, matching the Win32 DEV_BROADCAST_DEVICEINTERFACE
    /// header. Size holds the structure's byte count, and Name, a short, holds only the first
    /// UTF-16 character of the variable-length device name.
    /// </summary>
    public struct DEV_BROADCAST_DEVICE_INTERFACE
    {
        public int Size;
        public uint DeviceType;
        public int Reserved;
        public Guid ClassGuid;
        public short Name;
    }

    /// <summary>
    /// The list types line up, so the result of CheckForPresentUSBDevicesAndGetPaths can feed
    /// CheckForNewAndRemoveDisconnectedDevices, whose result fits
    /// CreateSafeFileHandlesAndDevicesInstances.
    /// </summary>
    internal interface IUSBDeviceService
    {
        void CheckUSBDeviceChangesAndUpdateDevices(bool useTask = false);
        void CreateSafeFileHandlesAndDevicesInstances(List<KeyValuePair<Type, DevicePathAndGamepadPaths>> newDevices);
        List<KeyValuePair<Type, DevicePathAndGamepadPaths>> CheckForPresentUSBDevicesAndGetPaths();
        List<KeyValuePair<Type, DevicePathAndGamepadPaths>> CheckForNewAndRemoveDisconnectedDevices(List<KeyValuePair<Type, DevicePathAndGamepadPaths>> presentDevices);
    }

    public enum Win32Errors
    {
        ERROR_INVALID_HANDLE = 6,
        ERROR_DEVICE_NOT_CONNECTED = 1167
    }
}
