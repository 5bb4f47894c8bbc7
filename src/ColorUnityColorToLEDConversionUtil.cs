using System;
using UnityEngine;

/// <summary>
/// Converts between the colours shown in the UI and the colours sent to device LEDs. LED
/// brightness is linear in the value sent while the eye is not, so each channel is compensated
/// with a gamma curve: LED = UI ^ gamma, and back with UI = LED ^ (1 / gamma). Alpha is kept.
/// </summary>
public static class ColorUnityColorToLEDConversionUtil
{
    private const double Gamma = 2.2;

    /// <summary>
    /// The LED colour for a colour picked in the UI
    /// </summary>
    public static Color GetLEDColor(this Color color)
    {
        return new Color(Compensate(color.r), Compensate(color.g), Compensate(color.b), color.a);
    }

    /// <summary>
    /// The UI colour for a colour read from (or sent to) an LED. Inverse of GetLEDColor.
    /// </summary>
    public static Color GetUncompensatedLEDColorFromLEDColor(Color ledColor)
    {
        return new Color(Uncompensate(ledColor.r), Uncompensate(ledColor.g), Uncompensate(ledColor.b), ledColor.a);
    }

    /// <summary>
    /// The UI colour for an LED colour at full brightness: hue and saturation of the uncompensated
    /// colour with its value set to 1. Brightness is set apart from the colour in the UI.
    /// </summary>
    public static Color GetUncompensatedLedColorWithFullValue(Color ledColor)
    {
        Color uncompensated = GetUncompensatedLEDColorFromLEDColor(ledColor);
        Color.RGBToHSV(uncompensated, out float h, out float s, out float v);
        Color fullValue = Color.HSVToRGB(h, s, 1f);
        fullValue.a = ledColor.a;
        return fullValue;
    }

    private static float Compensate(float channel)
    {
        return (float)Math.Pow(Math.Max(0f, Math.Min(1f, channel)), Gamma);
    }

    private static float Uncompensate(float channel)
    {
        return (float)Math.Pow(Math.Max(0f, Math.Min(1f, channel)), 1.0 / Gamma);
    }
}
