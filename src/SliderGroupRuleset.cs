using System;
using System.Collections.Generic;

/// <summary>
/// The order in which a row of shift lights comes on. LEFTTORIGHT lights them one by one from the
/// left; CENTERTOSIDE starts in the middle and SIDETOCENTER at both ends, lighting mirrored pairs.
/// </summary>
public class SliderGroupRuleset
{
    private readonly ShiftLightDropdownSettings setting;

    private SliderGroupRuleset(ShiftLightDropdownSettings setting)
    {
        this.setting = setting;
    }

    public static SliderGroupRuleset GetRulesetFromShiftLightSetting(ShiftLightDropdownSettings setting)
    {
        return new SliderGroupRuleset(setting);
    }

    /// <summary>
    /// True when a light and its mirror image across the centre share one value.
    /// </summary>
    public bool IsMirrored
    {
        get
        {
            return setting != ShiftLightDropdownSettings.LEFTTORIGHT;
        }
    }

    /// <summary>
    /// Takes ascending values for lights that come on one after another from left to right and
    /// returns the value for each light position under this ruleset. Mirrored rulesets have only
    /// (count + 1) / 2 steps, so the steps are spread over the whole list: with 15 values, step d
    /// takes value 2d.
    /// </summary>
    public List<float> ConvertValuesFromLeftToRightToRuleset(List<float> values)
    {
        if (IsMirrored == false || values.Count < 2)
        {
            return new List<float>(values);
        }

        int count = values.Count;
        float center = (count - 1) / 2f;
        var converted = new List<float>(count);
        for (int i = 0; i < count; i++)
        {
            float distanceFromCenter = Math.Abs(i - center);
            float step = setting == ShiftLightDropdownSettings.CENTERTOSIDE ? distanceFromCenter : center - distanceFromCenter;
            int valueIndex = (int)Math.Round(step / center * (count - 1));
            converted.Add(values[valueIndex]);
        }

        return converted;
    }

    public int GetMirroredIndex(int index, int count)
    {
        return count - 1 - index;
    }
}
