namespace QuavaVex.MelteNo.DataObjects
{
    using System;

    /// <summary>
    /// The settings of one analog input as the device holds them. Calibration and deadzones are in
    /// sensor counts: the deadzones are counted inwards from the calibrated ends, so their
    /// percentages are of the calibrated range.
    /// </summary>
    public class AnalogPin
    {
        public int CalibrationMax { get; set; } = ushort.MaxValue;
        public int CalibrationMin { get; set; }
        public int DeadzoneMax { get; set; }
        public int DeadzoneMin { get; set; }
        public bool ResponseCurveActive { get; set; }
        public int AnalogMode { get; set; }

        /// <summary>
        /// Row 0 holds the outputs and row 1 the inputs of the six curve points, both in percent.
        /// </summary>
        public byte[,] ResponseCurve { get; set; } = new byte[,] { { 0, 20, 40, 60, 80, 100 }, { 0, 20, 40, 60, 80, 100 } };

        public int CalibratedRange => CalibrationMax - CalibrationMin;

        public int DeadzoneMaxPercent => CountsToPercent(DeadzoneMax);
        public int DeadzoneMinPercent => CountsToPercent(DeadzoneMin);

        private int CountsToPercent(int counts)
        {
            return CalibratedRange <= 0 ? 0 : (int)Math.Round(counts * 100.0 / CalibratedRange);
        }
    }
}
