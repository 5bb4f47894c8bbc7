using System;
using UnityEngine;

/// <summary>
/// Ties an indicator on a wheel button graphic to the input that drives it.
/// </summary>
[Serializable]
public class WheelButtonSelectorIndicator<T> where T : Enum
{
    public T inputType;
    [SerializeField] private Indicator indicator;

    public void SetIndicatorState(bool state)
    {
        indicator.SetState(state);
    }

    public void SetIndicatorAnalogValue(float value)
    {
        indicator.SetAnalogValue(value);
    }
}
