using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The response-curve preset buttons of one pedal, in the order of PedalMapPresetController's
/// presets; the preset the pedal's curve matches is shown selected.
/// </summary>
public class PedalMapsPresetButtonHolder : MonoBehaviour
{
    public Image[] pedalMapsPresetButtons;
    public ColorStyleNames colorSelected = ColorStyleNames.ACCENT;
    public ColorStyleNames colorNormal = ColorStyleNames.SECONDARY;

    public void ApplyColorSelected(int index)
    {
        pedalMapsPresetButtons[index].color = ColorStyleUtil.instance.GetColorFromStyle(colorSelected);
    }

    public void ApplyColorNormal(int index)
    {
        pedalMapsPresetButtons[index].color = ColorStyleUtil.instance.GetColorFromStyle(colorNormal);
    }
}
