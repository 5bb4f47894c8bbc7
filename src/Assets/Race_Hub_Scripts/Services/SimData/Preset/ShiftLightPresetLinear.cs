using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.Preset
{
    /// <summary>
    /// Shift light preset that spreads the leds' activation limits evenly between a first and a
    /// last limit. Limits are percentages of the rev bar.
    /// </summary>
    public class ShiftLightPresetLinear
    {
        /// <summary>
        /// Limit of the first led
        /// </summary>
        public float StartValue { get; }

        /// <summary>
        /// Limit of the last led
        /// </summary>
        public float EndValue { get; }

        /// <summary>
        /// Limit at which the leds blink
        /// </summary>
        public float BlinkValue { get; }

        public ShiftLightPresetLinear(float startValue, float endValue, float blinkValue)
        {
            StartValue = startValue;
            EndValue = endValue;
            BlinkValue = blinkValue;
        }

        /// <summary>
        /// Activation limits for ledCount leds, from StartValue for the first to EndValue for the
        /// last. A single led gets EndValue.
        /// </summary>
        public List<float> GetValues(int ledCount)
        {
            var values = new List<float>(ledCount);
            if (ledCount == 1)
            {
                values.Add(EndValue);
                return values;
            }

            float step = (EndValue - StartValue) / (ledCount - 1);
            for (int i = 0; i < ledCount; i++)
            {
                values.Add(StartValue + step * i);
            }

            return values;
        }
    }
}
