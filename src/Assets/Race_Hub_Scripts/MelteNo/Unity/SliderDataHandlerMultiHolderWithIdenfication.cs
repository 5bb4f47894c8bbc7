namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;

    /// <summary>
    /// A SliderDataHandlerMultiHolder that also stands for one identified setting, whose value is
    /// the slider in the normalization range.
    /// </summary>
    [Serializable]
    public class SliderDataHandlerMultiHolderWithIdenfication<T, TId> where T : Enum where TId : Enum
    {
        public TId identification;
        public float normalizationRangeMin;
        public float normalizationRangeMax;
        public SliderDataHandlerMultiHolder<T> holder;

        public void Init()
        {
            holder.Init();
        }

        public void AddRawRangeReturnAction(Action<int, T> action)
        {
            holder.AddRawRangeReturnAction(action);
        }

        public void AddToSliderDragEndDelegate(Action<int> action)
        {
            holder.slider.AddToSliderDelegateDragEnd(value =>
            {
                action((int)NormalizationUtil.GetRawValue(value, normalizationRangeMin, normalizationRangeMax, true));
                return null;
            });
        }
    }
}
