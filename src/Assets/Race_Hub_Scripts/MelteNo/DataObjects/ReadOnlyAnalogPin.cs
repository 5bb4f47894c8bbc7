namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects
{
    using QuavaVex.MelteNo.DataObjects;

    /// <summary>
    /// A read-only view of an AnalogPin; it shows the pin's current values.
    /// </summary>
    public class ReadOnlyAnalogPin
    {
        private readonly AnalogPin analogPin;

        /// <summary>
        /// analogPin is not checked here; with a null pin every property throws
        /// NullReferenceException when read.
        /// </summary>
        public ReadOnlyAnalogPin(AnalogPin analogPin)
        {
            this.analogPin = analogPin;
        }

        /// <summary>
        /// Each property reads through to the wrapped pin on every access, and none of them can set
        /// a value.
        /// </summary>
        public int CalibratedRange => analogPin.CalibratedRange;
        public int CalibrationMax => analogPin.CalibrationMax;
        public int CalibrationMin => analogPin.CalibrationMin;
        public int DeadzoneMax => analogPin.DeadzoneMax;
        public int DeadzoneMin => analogPin.DeadzoneMin;
        public int DeadzoneMaxPercent => analogPin.DeadzoneMaxPercent;
        public int DeadzoneMinPercent => analogPin.DeadzoneMinPercent;
        public bool ResponseCurveActive => analogPin.ResponseCurveActive;
    }
}
