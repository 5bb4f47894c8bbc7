/*
 * Holds one LED color and its index, pushes color changes to an LEDSelectorHandler, and passes
 * that selector's click and color-change events on to subscribers together with the index.
 * SetLEDSelector must run before the color is set or any action is added, because those calls use
 * the selector.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class LEDLightColor
{
    [SerializeField] private Color color;

    public Color Color
    {
        get => color;
        set
        {
            color = value;
            ApplyColorToLEDSelector();
        }
    }

    [SerializeField] private LEDSelectorHandler ledSelectorHandler = null;
    [SerializeField] public int index = 0;

    public void ApplyColorToLEDSelector()
    {
        ledSelectorHandler.SetColor(color, false);
    }

    public void SetLEDSelector(LEDSelectorHandler selector)
    {
        this.ledSelectorHandler = selector;
    }

    private List<Action<Color, int>> colorClickActions = new List<Action<Color, int>>();

    private List<Action<Color, int>> colorChangeActions = new List<Action<Color, int>>();

    /// <summary>
    /// The relay subscribes to the selector only when the first action arrives, so it is registered
    /// once however many actions are added.
    /// </summary>
    public void AddLEDLightColorClickAction(Action<Color, int> action)
    {
        colorClickActions.Add(action);
        if (colorClickActions.Count == 1)
        {
            ledSelectorHandler.AddSelectorClickAction(RunColorClickActions);
        }
    }
    
    /// <summary>
    /// The relay is unsubscribed when the list becomes empty; adding an action afterwards
    /// subscribes it again.
    /// </summary>
    public void RemoveLEDLightColorClickAction(Action<Color, int> action)
    {
        colorClickActions.Remove(action);
        if (colorClickActions.Count == 0)
        {
            ledSelectorHandler.RemoveSelectorClickAction(RunColorClickActions);
        }
    }
    
    /// <summary>
    /// Each callback receives the selector's color together with this entry's index.
    /// </summary>
    private void RunColorClickActions(Color ledColor)
    {
        foreach (Action<Color, int> callback in colorClickActions)
        {
            callback.Invoke(ledColor, index);
        }
    }
    
    
    /// <summary>
    /// Same single-subscription rule as the click actions, applied to the selector's color-changed
    /// event.
    /// </summary>
    public void AddLEDLightColorChangedAction(Action<Color, int> action)
    {
        colorChangeActions.Add(action);
        if (colorChangeActions.Count == 1)
        {
            ledSelectorHandler.AddSelectorOnColorChangedAction(RunColorChangedActions);
        }
    }
    
    public void RemoveLEDLightColorChangedAction(Action<Color, int> action)
    {
        colorChangeActions.Remove(action);
        if (colorChangeActions.Count == 0)
        {
            ledSelectorHandler.RemoveSelectorOnColorChangedAction(RunColorChangedActions);
        }
    }
    
    private void RunColorChangedActions(Color ledColor)
    {
        foreach (Action<Color, int> callback in colorChangeActions)
        {
            callback.Invoke(ledColor, index);
        }
    }
}
