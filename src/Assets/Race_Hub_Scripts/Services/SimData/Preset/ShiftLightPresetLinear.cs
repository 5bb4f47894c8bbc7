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
        private readonly float startValue;

        /// <summary>
        /// Limit of the last led
        /// </summary>
        private readonly float endValue;

        /// <summary>
        /// Limit at which the leds blink
        /// </summary>
        public float BlinkValue { get; }

        public ShiftLightPresetLinear(float startValue, float endValue, float blinkValue)
        {
            this.startValue = startValue;
            this.endValue = endValue;
            BlinkValue = blinkValue;
        }

        /// <summary>
        /// Activation limits for ledCount leds, from startValue for the first to endValue for the
        /// last. A single led gets endValue.
        /// </summary>
        public List<float> GetValues(int ledCount)
        {
            var values = new List<float>(ledCount);
            if (ledCount == 1)
            {
                values.Add(endValue);
                return values;
            }

            float step = (endValue - startValue) / (ledCount - 1);
            for (int i = 0; i < ledCount; i++)
            {
                values.Add(startValue + step * i);
            }

            return values;
        }
    }
}
