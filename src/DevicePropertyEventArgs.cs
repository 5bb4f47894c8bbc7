using System;

/// <summary>
/// A device property that changed. The type of value depends on the property: int for the
/// calibration and deadzone values, ReadOnlyAnalogPin for CalibrationsAndDeadzones,
/// System.Drawing.Color for RGB, bool for ClutchConnection and ResponseCurveActive, byte[,] for
/// ResponseCurve and PedalInputHolder[] for AnalogInput.
/// </summary>
public class DevicePropertyEventArgs : EventArgs
{
    public DevicePropertyEventType property;
    public int pin;
    public object value;

    public DevicePropertyEventArgs(DevicePropertyEventType property, int pin, object value)
    {
        this.property = property;
        this.pin = pin;
        this.value = value;
    }
}
