namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One slider that sets several device settings. The label shows the slider in the
    /// human-friendly range (newton metres, for example); on drag end every data handler's setting
    /// gets the slider value in that handler's custom raw range.
    /// </summary>
    [Serializable]
    public class SliderDataHandlerMultiHolder<T> where T : Enum
    {
        public SliderHandler slider;
        public SliderDataHandler<T>[] dataHandlers;
        public float normalizedToHumanFriendlyMinVal;
        public float normalizedToHumanFriendlyMaxVal;

        private readonly List<Action<int, T>> rawRangeReturnActions = new List<Action<int, T>>();

        public void Init()
        {
            slider.AddToSliderDelegate(GetHumanFriendlyValueString);
            slider.AddToSliderDelegateDragEnd(value =>
            {
                foreach (var dataHandler in dataHandlers)
                {
                    var rawValue = (int)NormalizationUtil.GetRawValue(value, dataHandler.rawRangeMinCustom, dataHandler.rawRangeMaxCustom, true);
                    foreach (var action in rawRangeReturnActions)
                    {
                        action(rawValue, dataHandler.backEndEnum);
                    }
                }
                return GetHumanFriendlyValueString(value);
            });
        }

        public void AddRawRangeReturnAction(Action<int, T> action)
        {
            rawRangeReturnActions.Add(action);
        }

        private string GetHumanFriendlyValueString(float value)
        {
            return NormalizationUtil.GetRawValue(value, normalizedToHumanFriendlyMinVal, normalizedToHumanFriendlyMaxVal).ToString("0.#");
        }
    }
}
