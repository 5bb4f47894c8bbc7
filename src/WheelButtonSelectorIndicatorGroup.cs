/*
 * Holds a serialized list of indicators keyed by an enum and switches them on or off, or feeds
 * them an analog value, by matching identifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class WheelButtonSelectorIndicatorGroup<T> where T : Enum
{
    [SerializeField]
    List<WheelButtonSelectorIndicator<T>> indicators;

    public void SetIndicatorState(T identifier, bool state)
    {
        foreach (WheelButtonSelectorIndicator<T> indicator in indicators)
        {
            // Every indicator with a matching input type is updated, not just the first; no match
            // changes nothing.
            if (indicator.inputType.Equals(identifier))
            {
                indicator.SetIndicatorState(state);
            }
        }
    }

    public void SetAllIndicatorStates(bool state)
    {
        foreach (WheelButtonSelectorIndicator<T> indicator in indicators)
        {
            indicator.SetIndicatorState(state);
        }
    }
    public void SetIndicatorStateAnalog(T identifier, float value)
    {
        foreach (WheelButtonSelectorIndicator<T> indicator in indicators)
        {
            if (indicator.inputType.Equals(identifier))
            {
                // Analog updates also switch the indicator on before setting its value.
                indicator.SetIndicatorState(true);
                indicator.SetIndicatorAnalogValue(value);
            }
        }
    }
}
