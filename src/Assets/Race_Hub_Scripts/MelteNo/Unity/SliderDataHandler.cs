namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;

    /// <summary>
    /// A slider bound to one device setting, whose raw values span normalizationRange. The custom
    /// raw range is the one a SliderDataHandlerMultiHolder uses for this setting.
    /// </summary>
    [Serializable]
    public class SliderDataHandler<T> where T : Enum
    {
        public T backEndEnum;
        public PresetNormalizationRange normalizationRange;
        public float rawRangeMinCustom;
        public float rawRangeMaxCustom;
        public SliderHandler slider;

        public float GetSliderValueNormalized()
        {
            return slider.sliderValue;
        }

        /// <summary>
        /// Shows a raw value read from the device. The label follows, the drag end actions do not
        /// run.
        /// </summary>
        public void SetSliderValue(int rawValue)
        {
            slider.SetSliderValue(((float)rawValue).GetNormalizedValueWithRangeEnum(normalizationRange));
        }

        /// <summary>
        /// The label text: the slider's raw value.
        /// </summary>
        public string SliderValueUpdated()
        {
            return GetSliderValueNormalized().GetRawValueWithRangeEnum(normalizationRange).ToString();
        }

        /// <summary>
        /// Keeps the label on the raw value while the slider is dragged.
        /// </summary>
        public void AddSliderValueChangedDummyAction()
        {
            slider.AddToSliderDelegate(value => SliderValueUpdated());
        }

        public void AddSliderDragEndAction(Action action)
        {
            slider.AddToSliderDelegateDragEnd(value =>
            {
                action();
                return SliderValueUpdated();
            });
        }
    }
}
