namespace QuavaVex.Services.Analog
{
    using System;
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects;
    using QuavaVex.MelteNo.DataObjects;
    using QuavaVex.MelteNo.Devices.Pedals;
    using QuavaVex.MelteNo.Devices.Wheel;
    using QuavaVex.Services.DAO;

    /// <summary>
    /// The analog settings of a PIC-based pedal set. Setters are queued on the DAO and update the
    /// pedal's analogSettings and raise its property event once the device has answered; getters
    /// return the pedal's values, read from the device first when asked to.
    /// </summary>
    public class AnalogServicePIC : IAnalogService
    {
        /// <summary>
        /// Setters and the input and peripheral requests run later on DAO.queue, while forced
        /// getters send at once on the caller's thread.
        /// </summary>
        public SafeFileHandleDAO DAO { get; }

        private readonly RenroTorPedal pedal;

        public AnalogServicePIC(SafeFileHandleDAO DAO, RenroTorPedal pedal)
        {
            this.DAO = DAO;
            this.pedal = pedal;
        }

        /// <summary>
        /// There is no range check here, so an out-of-range pinNum throws.
        /// </summary>
        private AnalogPin Pin(int pinNum)
        {
            return pedal.analogSettings.AnalogPins[pinNum];
        }

        /// <summary>
        /// Sends a read or write and returns the reply, or null when the device did not answer it.
        /// </summary>
        private byte[] SendAnalogOption(byte[] request)
        {
            // The error text reads request[2] as the option and request[3] as the pin. Any reply
            // that IsReplyTo rejects is treated as no answer.
            byte[] reply = DAO.SendDataWithReturn(request);
            if (!AnalogUtilPIC.IsReplyTo(reply, request))
            {
                ErrorInformer.AddMessageWithTrace(string.Format("Pedal analog option {0} for pin {1} was not answered", (GetAnalogOptionRequest_tag)request[2], request[3]), Environment.StackTrace);
                return null;
            }
            return reply;
        }

        /// <summary>
        /// The pedal's stored value and event change only inside onReply. A set the device does not
        /// answer therefore leaves analogSettings untouched and raises nothing.
        /// </summary>
        private void EnqueueSet(byte[] request, Action<byte[]> onReply)
        {
            DAO.queue.Enqueue(delegate
            {
                byte[] reply = SendAnalogOption(request);
                if (reply != null)
                {
                    onReply(reply);
                }
            });
        }

        private byte[] ReadFromDevice(GetAnalogOptionRequest_tag option, int pinNum)
        {
            return SendAnalogOption(AnalogUtilPIC.GetAnalogOptionDataPackage(option, pinNum));
        }

        /// <summary>
        /// Without forceCallToDevice, expectedValue is ignored and the stored value is returned. A
        /// mismatch is only logged, never thrown. With no reply, the old stored value is compared
        /// and returned.
        /// </summary>
        private int GetUShortValue(GetAnalogOptionRequest_tag option, int pinNum, bool forceCallToDevice, int expectedValue, Action<int> store, Func<int> value)
        {
            if (forceCallToDevice)
            {
                byte[] reply = ReadFromDevice(option, pinNum);
                if (reply != null)
                {
                    store(AnalogUtilPIC.ReadUShort(reply, AnalogUtilPIC.DataIndex));
                }
                if (value() != expectedValue)
                {
                    ErrorInformer.AddMessageWithTrace(string.Format("Pedal {0} for pin {1} is {2}, expected {3}", option, pinNum, value(), expectedValue), Environment.StackTrace);
                }
            }
            return value();
        }

        public int GetAnalogMode(int pinNum)
        {
            // This always asks the device, even though it has no forceCallToDevice flag. With no
            // answer it falls back to the stored mode.
            byte[] reply = ReadFromDevice(GetAnalogOptionRequest_tag.Get_Analog_Mode, pinNum);
            if (reply != null)
            {
                Pin(pinNum).AnalogMode = reply[AnalogUtilPIC.DataIndex];
            }
            return Pin(pinNum).AnalogMode;
        }

        public void SetAnalogMode(int pinNum, int mode)
        {
            // Set requests carry the Get_ tag of the option. The mode stored is the one the device
            // echoes, not the one requested.
            EnqueueSet(AnalogUtilPIC.SetAnalogOptionDataPackage(GetAnalogOptionRequest_tag.Get_Analog_Mode, pinNum, (byte)mode), reply =>
            {
                Pin(pinNum).AnalogMode = reply[AnalogUtilPIC.DataIndex];
            });
        }

        public int GetCalibrationMax(int pinNum, bool forceCallToDevice, int expectedValue)
        {
            return GetUShortValue(GetAnalogOptionRequest_tag.Get_Calibration_Max, pinNum, forceCallToDevice, expectedValue, v => Pin(pinNum).CalibrationMax = v, () => Pin(pinNum).CalibrationMax);
        }

        public int GetCalibrationMin(int pinNum, bool forceCallToDevice, int expectedValue)
        {
            return GetUShortValue(GetAnalogOptionRequest_tag.Get_Calibration_Min, pinNum, forceCallToDevice, expectedValue, v => Pin(pinNum).CalibrationMin = v, () => Pin(pinNum).CalibrationMin);
        }

        public int GetDeadzoneMax(int pinNum, bool forceCallToDevice, int expectedValue)
        {
            return GetUShortValue(GetAnalogOptionRequest_tag.Get_Deadzone_MAX, pinNum, forceCallToDevice, expectedValue, v => Pin(pinNum).DeadzoneMax = v, () => Pin(pinNum).DeadzoneMax);
        }

        public int GetDeadzoneMin(int pinNum, bool forceCallToDevice, int expectedValue)
        {
            return GetUShortValue(GetAnalogOptionRequest_tag.Get_Deadzone_MIN, pinNum, forceCallToDevice, expectedValue, v => Pin(pinNum).DeadzoneMin = v, () => Pin(pinNum).DeadzoneMin);
        }

        public void SetCalibrationMax(int pinNum, ushort Value)
        {
            SetUShortValue(GetAnalogOptionRequest_tag.Get_Calibration_Max, DevicePropertyEventType.CalibrationMax, pinNum, Value, v => Pin(pinNum).CalibrationMax = v);
        }

        public void SetCalibrationMin(int pinNum, ushort Value)
        {
            SetUShortValue(GetAnalogOptionRequest_tag.Get_Calibration_Min, DevicePropertyEventType.CalibrationMin, pinNum, Value, v => Pin(pinNum).CalibrationMin = v);
        }

        public void SetDeadzoneMax(int pinNum, ushort Value)
        {
            SetUShortValue(GetAnalogOptionRequest_tag.Get_Deadzone_MAX, DevicePropertyEventType.DeadzoneMax, pinNum, Value, v => Pin(pinNum).DeadzoneMax = v);
        }

        public void SetDeadzoneMin(int pinNum, ushort Value)
        {
            SetUShortValue(GetAnalogOptionRequest_tag.Get_Deadzone_MIN, DevicePropertyEventType.DeadzoneMin, pinNum, Value, v => Pin(pinNum).DeadzoneMin = v);
        }

        private void SetUShortValue(GetAnalogOptionRequest_tag option, DevicePropertyEventType property, int pinNum, ushort value, Action<int> store)
        {
            EnqueueSet(AnalogUtilPIC.SetAnalogOptionDataPackage(option, pinNum, value), reply =>
            {
                // This stores the requested value, not the reply's data.
                store(value);
                pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(property, pinNum, (int)value));
            });
        }

        public void SetCalibrationsAndDeadzones(int pinNum, ushort calibrationMax, ushort calibrationMin, ushort deadzoneMax, ushort deadzoneMin, bool responseCurveActive)
        {
            // Here the stored values come from the reply, so the device's answer wins over the
            // arguments.
            EnqueueSet(AnalogUtilPIC.SetCalibrationsAndDeadzonesDataPackage(pinNum, calibrationMax, calibrationMin, deadzoneMax, deadzoneMin, responseCurveActive), reply =>
            {
                StoreCalibrationsAndDeadzones(pinNum, reply);
            });
        }

        public ReadOnlyAnalogPin GetCalibrationsAndDeadzones(int pinNum, bool forceCallToDevice)
        {
            if (forceCallToDevice)
            {
                byte[] reply = ReadFromDevice(GetAnalogOptionRequest_tag.Get_Calibration_And_Deadzone_Values, pinNum);
                if (reply != null)
                {
                    StoreCalibrationsAndDeadzones(pinNum, reply);
                }
            }
            // The pin is refreshed only when forced; otherwise this wraps whatever is stored.
            return new ReadOnlyAnalogPin(Pin(pinNum));
        }

        /// <summary>
        /// Reply data from DataIndex: CalibrationMax at +0, CalibrationMin at +2, DeadzoneMax at
        /// +4, DeadzoneMin at +6, and the curve flag at +8, where any nonzero byte means active.
        /// </summary>
        private void StoreCalibrationsAndDeadzones(int pinNum, byte[] reply)
        {
            AnalogPin pin = Pin(pinNum);
            pin.CalibrationMax = AnalogUtilPIC.ReadUShort(reply, AnalogUtilPIC.DataIndex);
            pin.CalibrationMin = AnalogUtilPIC.ReadUShort(reply, AnalogUtilPIC.DataIndex + 2);
            pin.DeadzoneMax = AnalogUtilPIC.ReadUShort(reply, AnalogUtilPIC.DataIndex + 4);
            pin.DeadzoneMin = AnalogUtilPIC.ReadUShort(reply, AnalogUtilPIC.DataIndex + 6);
            pin.ResponseCurveActive = reply[AnalogUtilPIC.DataIndex + 8] != 0;
            pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.CalibrationsAndDeadzones, pinNum, new ReadOnlyAnalogPin(pin)));
        }

        /// <summary>
        /// Changes one point of the pin's curve and sends the whole curve.
        /// </summary>
        public void SetResponseCurveValue(int pinNum, int valueCurveIndex, int valueOutput, int valueInput)
        {
            // The stored curve is cloned so it stays unchanged until the device answers. Row 0 is
            // output and row 1 is input. The casts keep only the low 8 bits, so 300 becomes 44. An
            // index outside the curve throws before anything is queued.
            byte[,] responseCurve = (byte[,])Pin(pinNum).ResponseCurve.Clone();
            responseCurve[0, valueCurveIndex] = (byte)valueOutput;
            responseCurve[1, valueCurveIndex] = (byte)valueInput;
            SetFullResponseCurve(pinNum, responseCurve);
        }

        /// <summary>
        /// The pin keeps a copy, so the caller's array (a preset, say) is never changed through it.
        /// </summary>
        public void SetFullResponseCurve(int pinNum, byte[,] responseCurve)
        {
            // The clone is taken at call time, so edits the caller makes before the queued send
            // runs change neither what is sent nor what is stored.
            byte[,] curve = (byte[,])responseCurve.Clone();
            EnqueueSet(AnalogUtilPIC.SetResponseCurveDataPackage(pinNum, curve), reply =>
            {
                Pin(pinNum).ResponseCurve = curve;
                pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.ResponseCurve, pinNum, curve));
            });
        }

        public byte[,] GetResponseCurve(int pinNum, bool forceCallToDevice)
        {
            if (forceCallToDevice)
            {
                byte[] reply = ReadFromDevice(GetAnalogOptionRequest_tag.Get_Response_Curve_Values, pinNum);
                if (reply != null)
                {
                    // The number of points is taken from the current curve's second dimension, not
                    // from the reply.
                    Pin(pinNum).ResponseCurve = AnalogUtilPIC.ReadResponseCurve(reply, Pin(pinNum).ResponseCurve.GetLength(1));
                    pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.ResponseCurve, pinNum, Pin(pinNum).ResponseCurve));
                }
            }
            return Pin(pinNum).ResponseCurve;
        }

        public int GetAnalogSensitivity(bool forceCallToDevice)
        {
            if (forceCallToDevice)
            {
                // Sensitivity belongs to analogSettings as a whole, not to a pin, and the request
                // carries pin 0.
                byte[] reply = ReadFromDevice(GetAnalogOptionRequest_tag.Get_Analog_Sensitivity, 0);
                if (reply != null)
                {
                    pedal.analogSettings.AnalogSensitivity = reply[AnalogUtilPIC.DataIndex];
                }
            }
            return pedal.analogSettings.AnalogSensitivity;
        }

        public void SetAnalogSensitivity(byte sensitivity)
        {
            EnqueueSet(AnalogUtilPIC.SetAnalogOptionDataPackage(GetAnalogOptionRequest_tag.Get_Analog_Sensitivity, 0, sensitivity), reply =>
            {
                // The requested sensitivity is stored; the reply's data is not read.
                pedal.analogSettings.AnalogSensitivity = sensitivity;
            });
        }

        /// <summary>
        /// Reads every pin's input at each processing stage and raises them as one AnalogInput event.
        /// </summary>
        public void GetAnalogInputs()
        {
            DAO.queue.Enqueue(delegate
            {
                // This is all or nothing: if any pin goes unanswered the whole batch is dropped
                // and no AnalogInput event is raised.
                var inputs = new PedalInputHolder[pedal.NUMBER_OF_ANALOG_PINS];
                for (int pin = 0; pin < inputs.Length; pin++)
                {
                    byte[] reply = ReadFromDevice(GetAnalogOptionRequest_tag.Get_Analog_Inputs, pin);
                    if (reply == null)
                    {
                        return;
                    }
                    inputs[pin] = AnalogUtilPIC.ReadAnalogInputs(reply);
                }
                // The 0 here is the event's pin argument; the array holds every pin, indexed by
                // pin number.
                pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, 0, inputs));
            });
        }

        /// <summary>
        /// Asks whether the clutch is plugged in; a change is raised as a ClutchConnection event.
        /// </summary>
        public void GetPeripheralConnectionState()
        {
            DAO.queue.Enqueue(delegate
            {
                byte[] request = AnalogUtilPIC.GetPeripheralConnectionStateDataPackage();
                // This bypasses SendAnalogOption, so an unanswered request is not logged. Only the
                // first two bytes are matched against the request.
                byte[] reply = DAO.SendDataWithReturn(request);
                if (reply[0] != request[0] || reply[1] != request[1])
                {
                    return;
                }
                // Any nonzero byte at index 2 counts as a connected clutch.
                pedal.SetClutchConnected(reply[2] != 0);
            });
        }

        public void EnablePadData()
        {
            // Nothing is read back, so a lost packet goes unnoticed here.
            DAO.queue.Enqueue(delegate { DAO.SendDataNoRead(AnalogUtilPIC.SetPadDataDataPackage(true)); });
        }

        public void DisablePadData()
        {
            DAO.queue.Enqueue(delegate { DAO.SendDataNoRead(AnalogUtilPIC.SetPadDataDataPackage(false)); });
        }

        /// <summary>
        /// The device restarts into its bootloader, so no reply is read.
        /// </summary>
        public void SetBootLoaderMode()
        {
            DAO.queue.Enqueue(delegate { DAO.SendDataNoRead(GeneralFunctionsUtilPIC.EnterBootloaderDataPackage()); });
        }
    }
}
