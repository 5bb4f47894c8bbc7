using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Binds the selectors of its LED selector groups to LED indexes, counting on from group to group,
/// and passes their colour changes on with that index. GetLEDLightColors binds the selectors that
/// exist at the time, so it is called again after a group is rebuilt.
/// </summary>
[Serializable]
public class LedLightColorHandler
{
    private List<LEDSelectorGroup> ledSelectorGroups = new List<LEDSelectorGroup>();
    private List<LEDLightColor> ledLightColors = new List<LEDLightColor>();
    private List<Action<Color, int>> ledLightColorChangeActions = new List<Action<Color, int>>();

    public void AddLEDSelectorGroup(LEDSelectorGroup ledSelectorGroup)
    {
        ledSelectorGroups.Add(ledSelectorGroup);
    }

    public List<LEDLightColor> GetLEDLightColors()
    {
        foreach (var ledLightColor in ledLightColors)
        {
            foreach (var action in ledLightColorChangeActions)
            {
                ledLightColor.RemoveLEDLightColorChangedAction(action);
            }
        }
        ledLightColors.Clear();

        int index = 0;
        foreach (var ledSelectorGroup in ledSelectorGroups)
        {
            foreach (var ledSelector in ledSelectorGroup.GetLEDSelectorHandlers())
            {
                var ledLightColor = new LEDLightColor();
                ledLightColor.SetLEDSelector(ledSelector);
                ledLightColor.index = index;
                foreach (var action in ledLightColorChangeActions)
                {
                    ledLightColor.AddLEDLightColorChangedAction(action);
                }
                ledLightColors.Add(ledLightColor);
                index++;
            }
        }

        return ledLightColors;
    }

    public void AddLEDLightColorChangeAction(Action<Color, int> action)
    {
        ledLightColorChangeActions.Add(action);
        foreach (var ledLightColor in ledLightColors)
        {
            ledLightColor.AddLEDLightColorChangedAction(action);
        }
    }
}
