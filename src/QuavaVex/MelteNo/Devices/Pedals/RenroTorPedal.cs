namespace QuavaVex.MelteNo.Devices.Pedals
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
    using MenuHandling.DialogBoxes;
    using Microsoft.Win32.SafeHandles;
    using QuavaVex.MelteNo.DataObjects;
    using QuavaVex.MelteNo.Manager;
    using QuavaVex.Services.Analog;
    using QuavaVex.Services.DAO;
    using QuavaVex.Services.SoftwareUpdate;
    using Race_Hub_Scripts.Events;
    using Race_Hub_Scripts.MelteNo.DataObjects;

    /// <summary>
    /// Base for the pedal models. It owns the transport and the analog, general and LED services,
    /// all built in the constructor, and keeps the pedals' settings as the device last reported
    /// them. Changes are raised through propertyChangedEvent, on the transport's thread.
    /// </summary>
    public abstract class RenroTorPedal : RenroTorDevice
    {
        public override int NUMBER_OF_ANALOG_PINS => 3;

        public override System.Drawing.Color DefaultSolidColor => System.Drawing.Color.FromArgb(255, 57, 0);

        /// <summary>
        /// The STM ROM bootloader, which older pedals start, then the pedals' own bootloader.
        /// </summary>
        public override PidVidHolder[] BootloaderIds => new PidVidHolder[]
        {
            new PidVidHolder(1155, 57105, 10000),
            new PidVidHolder(9267, 45312, 10000),
        };

        /// <summary>
        /// The pedals' own bootloader sits at 0x8008000, so the firmware starts after it.
        /// </summary>
        public override ulong AddressFirmwareStart => 0x8010000;

        protected SafeFileHandleDAO safeFileHandleDAO;

        public override SafeFileHandleDAO SafeFileHandleDAO => safeFileHandleDAO;

        public AnalogSettings analogSettings;
        public AnalogServicePIC analogService;
        public GeneralFunctionsServicePIC generalFunctionsService;
        public LEDService LedService;

        public bool ClutchConnected { get; private set; }

        public event EventHandler<DevicePropertyEventArgs> propertyChangedEvent;

        protected string firmwareString;

        public override System.Drawing.Color RGB
        {
            get => base.RGB;
            set
            {
                base.RGB = value;
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.RGB, 0, value));
            }
        }

        protected RenroTorPedal(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
            connected = true;
            analogSettings = new AnalogSettings(NUMBER_OF_ANALOG_PINS);
            safeFileHandleDAO = new SafeFileHandleDAO(USBPath, writeHandle, readHandle, bufferSize);
            analogService = new AnalogServicePIC(safeFileHandleDAO, this);
            generalFunctionsService = new GeneralFunctionsServicePIC(safeFileHandleDAO, this);
            LedService = new LEDService(safeFileHandleDAO, this);
        }

        /// <summary>
        /// Reads everything from the pedals on a worker task, then moves them to the connected
        /// devices. Callers return before the pedals are initialized.
        /// </summary>
        public override void Initialize()
        {
            initializingCurrently = true;

            Task.Run(() =>
            {
                ReadSettingsFromDevice();
                CheckFirmwareVersionState();

                initialized = true;
                initializingCurrently = false;

                try
                {
                    GlobalDeviceManager.MoveFromInitializingToConnected(this);
                }
                catch (Exception e)
                {
                    // Pedals that cannot be moved to the connected list are disposed rather than
                    // left half-initialized.
                    ErrorInformer.AddException(e);
                    Dispose();
                }
            });
        }

        /// <summary>
        /// Reads the settings again, for example after factory defaults were set without a reboot.
        /// </summary>
        public void RunInitialize()
        {
            Task.Run(() =>
            {
                initializingCurrently = true;
                ReadSettingsFromDevice();
                initializingCurrently = false;
            });
        }

        /// <summary>
        /// Queues every read and waits until the transport has answered them all.
        /// </summary>
        private void ReadSettingsFromDevice()
        {
            generalFunctionsService.GetFirmwareVersionWithAction();
            generalFunctionsService.GetProductSerial();
            LedService.GetRGB();
            analogService.GetPeripheralConnectionState();
            safeFileHandleDAO.queue.Enqueue(delegate
            {
                for (int pin = 0; pin < NUMBER_OF_ANALOG_PINS; pin++)
                {
                    analogService.GetCalibrationsAndDeadzones(pin, true);
                    analogService.GetResponseCurve(pin, true);
                }
            });

            while (!safeFileHandleDAO.IsQueueEmptyAndTasksDone())
            {
                Thread.Sleep(5);
            }
        }

        public void SetSerialNumber(string serial)
        {
            SerialNumber = serial;
        }

        /// <summary>
        /// The reply carries the firmware's build date and time as text from byte 2, for example
        /// "Aug 25 202114:03:51".
        /// </summary>
        public void ParseFirmwareVersionBuffer(byte[] buffer)
        {
            firmwareString = Encoding.ASCII.GetString(buffer, 2, buffer.Length - 2).TrimEnd('\0');
            FirmwareVersion = DateBasedFirmwareVersion.FromSTMDateTimeMacro(firmwareString);
        }

        public void SetClutchConnected(bool clutchConnected)
        {
            if (ClutchConnected == clutchConnected)
            {
                return;
            }

            ClutchConnected = clutchConnected;
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.ClutchConnection, 0, clutchConnected));
        }

        public void OnPropertyChangedEvent(DevicePropertyEventArgs e)
        {
            propertyChangedEvent?.Invoke(this, e);
        }

        public override void CheckFirmwareVersionState()
        {
            if (FirmwareVersion == null || FirmwareVersion.GetType() != typeof(DateBasedFirmwareVersion))
                return;

            var oldState = FirmwareVersion.UpdateState;
            SoftwareUpdateService.CheckFirmwareVersionSTM((DateBasedFirmwareVersion)FirmwareVersion, GetSupportedDeviceType());

            if (FirmwareVersion.UpdateState == UpdateState.OutDated)
            {
                DialogBoxHandler.AddToNotificationQueue("New Pedals update available.");
            }

            if (oldState != FirmwareVersion.UpdateState)
            {
                OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
            }
        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override void UpdateFirmware()
        {
            SoftwareUpdateService.UpdateFirmwareForRenroTorDeviceWithoutBatFiles(this);
        }

        public override void EnterBootloaderMode()
        {
            analogService.SetBootLoaderMode();
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType.Pedal;
        }

        /// <summary>
        /// Pending commands are dropped; the pedals are ready once the running one has finished.
        /// </summary>
        public override void PrepareForDispose()
        {
            Task.Run(() =>
            {
                safeFileHandleDAO.queue.Clear();

                while (!safeFileHandleDAO.IsQueueEmptyAndTasksDone())
                {
                    Thread.Sleep(5);
                }

                ReadyToDispose = true;
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                disposeRunning = true;
                connected = false;
                safeFileHandleDAO.Dispose();
                disposeRunning = false;
            }
            disposed = true;
        }
    }
}
