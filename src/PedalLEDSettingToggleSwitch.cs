/*
 * Switches the LED setting: turning it on shows the colour picker, re-enables the LED controller
 * and sends the picker's compensated and plain colours, while turning it off hides the picker and
 * sends black for both.
 */
using UnityEngine;

public class PedalLEDSettingToggleSwitch : MonoBehaviour
{
    public PedalLEDController pedalLEDController;
    public LEDColorPickerHSV colorPickerHSV;

    public void ToggleSwitch(bool on)
    {
        if (on)
        {
            colorPickerHSV.pickerObj.SetActive(true);
            pedalLEDController.OnEnable();

            pedalLEDController.SetColor(colorPickerHSV.colorRGBCompensated, colorPickerHSV.colorRGB);
        }
        else
        {
            colorPickerHSV.pickerObj.SetActive(false);
            pedalLEDController.SetColor(Color.black, Color.black);
        }
    }
}
