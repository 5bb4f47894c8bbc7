namespace QuavaVex.MelteNo.Devices
{
    using System;
    using System.Collections.Generic;

    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;

    using Microsoft.Win32.SafeHandles;

    using QuavaVex.Services.DAO;

    using Race_Hub_Scripts.Events;
    using Race_Hub_Scripts.MelteNo.DataObjects;

    /// <summary>
    /// Base of every device class. It keeps the USB path and the gamepad handles the device was
    /// opened with; the device classes build their transport and services on its handles.
    /// </summary>
    public abstract class RenroTorDevice : IRenroTorDevice
    {
        public bool connected;
        public bool initialized;
        public bool initializingCurrently;

        protected bool disposed;
        protected bool disposeRunning;

        protected readonly string USBPath;

        /// <summary>
        /// Set by PrepareForDispose once the last commands have gone out. The manager waits for it
        /// before it disposes the device.
        /// </summary>
        public bool ReadyToDispose { get; protected set; }

        public uint BufferSize { get; }

        /// <summary>
        /// Read handles of the gamepad collections, keyed by HID collection number.
        /// </summary>
        public Dictionary<int, SafeFileHandle> GamepadCollectionHandles { get; }

        public string SerialNumber { get; set; }

        public virtual System.Drawing.Color RGB { get; set; }

        public FirmwareVersion FirmwareVersion { get; set; }

        public virtual int NUMBER_OF_ANALOG_PINS => 0;

        public abstract System.Drawing.Color DefaultSolidColor { get; }

        public abstract PidVidHolder[] BootloaderIds { get; }

        public abstract ulong AddressFirmwareStart { get; }

        public abstract SafeFileHandleDAO SafeFileHandleDAO { get; }

        public event EventHandler<DeviceFirmwareUpdateStateChangedArgs> FirmwareUpdateStateChangedEvent;

        protected RenroTorDevice(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles)
        {
            this.USBPath = USBPath;
            BufferSize = bufferSize;
            GamepadCollectionHandles = gamepadSafeFileHandles;
        }

        public abstract void Initialize();

        public abstract void PrepareForDispose();

        public abstract void CheckFirmwareVersionState();

        public abstract void UpdateFirmware();

        public abstract void EnterBootloaderMode();

        public abstract SimDeviceType GetSupportedDeviceType();

        public abstract string GetDeviceName();

        public abstract string GetDeviceUiName();

        public abstract RenroTorDeviceIdentifier GetDeviceIdentifier();

        public virtual string GetFirmwareString()
        {
            return FirmwareVersion?.PresentableString;
        }

        public string GetDeviceUSBPath()
        {
            return USBPath;
        }

        /// <summary>
        /// Tells apart two units of the same model: each device object is one plugged-in unit.
        /// </summary>
        public int GetDeviceHashId()
        {
            return GetHashCode();
        }

        protected void OnFirmwareUpdateStateChanged(DeviceFirmwareUpdateStateChangedArgs e)
        {
            FirmwareUpdateStateChangedEvent?.Invoke(this, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }
}
