using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colour picker for device LEDs. It keeps the picked colour as shown in the UI (colorRGB) and as
/// sent to the LEDs (colorRGBCompensated), and tells its listeners when the colour changes.
/// </summary>
public class LEDColorPickerHSV : MonoBehaviour
{
    /// <summary>
    /// The picker's visible part, shown and hidden by its users
    /// </summary>
    public GameObject pickerObj;

    /// <summary>
    /// Raw range of the picker's brightness (HSV value)
    /// </summary>
    public float rawRangeMin = 0f;
    public float rawRangeMax = 1f;

    public Color colorRGB = Color.white;
    public Color colorRGBCompensated = Color.white;

    /// <summary>
    /// The user picks hue, saturation and value (brightness) on these, each 0 to 1
    /// </summary>
    [SerializeField] private Slider hueSlider;
    [SerializeField] private Slider saturationSlider;
    [SerializeField] private Slider valueSlider;

    private Action<Color> _colorChangedActions;
    private Action<Color> _colorChangedActionsCompensated;
    private Action<Color> _colorChangedDragEndActionsCompensated;

    private void Awake()
    {
        hueSlider.onValueChanged.AddListener(OnSliderValueChanged);
        saturationSlider.onValueChanged.AddListener(OnSliderValueChanged);
        valueSlider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    private void OnSliderValueChanged(float value)
    {
        SetColorAndPickerPositionFromHSV(new Color(hueSlider.value, saturationSlider.value, valueSlider.value), false);
    }

    /// <summary>
    /// Called with the UI colour on every change
    /// </summary>
    public void AddColorChangedAction(Action<Color> action)
    {
        _colorChangedActions += action;
    }

    /// <summary>
    /// Called with the LED colour on every change
    /// </summary>
    public void AddColorChangedActionCompensated(Action<Color> action)
    {
        _colorChangedActionsCompensated += action;
    }

    /// <summary>
    /// Called with the LED colour when a change is finished (the end of a drag)
    /// </summary>
    public void AddColorChangedDragEndActionCompensated(Action<Color> action)
    {
        _colorChangedDragEndActionsCompensated += action;
    }

    /// <summary>
    /// Sets the colour from hue, saturation and value carried in the r, g and b channels.
    /// </summary>
    /// <param name="hsv">h in r, s in g, v in b, each 0 to 1</param>
    /// <param name="noUpdate">true when the listeners are not told (loading), false as for a change by the user</param>
    public void SetColorAndPickerPositionFromHSV(Color hsv, bool noUpdate)
    {
        colorRGB = Color.HSVToRGB(hsv.r, hsv.g, hsv.b);
        colorRGBCompensated = colorRGB.GetLEDColor();

        if (noUpdate)
        {
            return;
        }

        _colorChangedActions?.Invoke(colorRGB);
        _colorChangedActionsCompensated?.Invoke(colorRGBCompensated);
        _colorChangedDragEndActionsCompensated?.Invoke(colorRGBCompensated);
    }
}
