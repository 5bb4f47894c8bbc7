namespace Race_Hub_Scripts.MelteNo.XML.Pedals
{
    using System;
    using System.Xml.Serialization;
    using QuavaVex.MelteNo.DataObjects;
    using QuavaVex.Utils;

    /// <summary>
    /// Xml class for handling individual <see cref="AnalogPin"/> data.
    /// </summary>
    [Serializable]
    public class PedalAxisXML
    {
        [XmlElement("DeadzoneMinimum")]
        public int deadzoneMinimum;
        [XmlElement("DeadzoneMaximum")]
        public int deadzoneMaximum;
        [XmlElement("ResponseCurveActive")]
        public bool responseCurveActive;

        /// <summary>
        /// Default curve of six evenly spaced points, 0 to 100. Loading fills the points by index,
        /// so a device curve longer than six points would overflow.
        /// </summary>
        [XmlElement("ResponseCurveX")]
        public int[] responseCurveX = new[]
        {
            0, 20, 40, 60, 80, 100
        };

        [XmlElement("ResponseCurveY")]
        public int[] responseCurveY = new[]
        {
            0, 20, 40, 60, 80, 100
        };

        public PedalAxisXML()
        {
        }

        /// <summary>
        /// Snapshots the deadzones and response curve of one analog pedal pin.
        /// </summary>
        public PedalAxisXML(AnalogPin pedalPin)
        {
            this.deadzoneMinimum = pedalPin.DeadzoneMinPercent;
            this.deadzoneMaximum = pedalPin.DeadzoneMaxPercent;
            this.responseCurveActive = pedalPin.ResponseCurveActive;

            // Row 0 of the pin's response curve is written into the Y array.
            var curvePoints = ArrayUtil.GetRow(pedalPin.ResponseCurve, 0);
            for (int i = 0; i < curvePoints.Length; i++)
            {
                this.responseCurveY[i] = curvePoints[i];
            }

            // Row 1 of the pin's response curve is written into the X array.
            curvePoints = ArrayUtil.GetRow(pedalPin.ResponseCurve, 1);
            for (int i = 0; i < curvePoints.Length; i++)
            {
                this.responseCurveX[i] = curvePoints[i];
            }
        }
    
        /// <summary>
        /// The curve as the pedals hold it: the outputs (Y) in row 0, the inputs (X) in row 1, each
        /// clamped to 0-100 percent. Null when the file lacks a row or the rows differ in length.
        /// </summary>
        public byte[,] ToResponseCurve()
        {
            if (responseCurveX == null || responseCurveY == null || responseCurveX.Length != responseCurveY.Length)
            {
                return null;
            }
            var curve = new byte[2, responseCurveX.Length];
            for (int i = 0; i < responseCurveX.Length; i++)
            {
                curve[0, i] = (byte)Math.Max(0, Math.Min(100, responseCurveY[i]));
                curve[1, i] = (byte)Math.Max(0, Math.Min(100, responseCurveX[i]));
            }
            return curve;
        }

        /// <summary>
        /// A deadzone in sensor counts from its percentage of the calibrated range.
        /// </summary>
        public static ushort PercentToCounts(int percent, int calibratedRange)
        {
            return (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(percent * calibratedRange / 100.0)));
        }
    }
}
