using System;
using UnityEngine;

/// <summary>
/// Conversions between the app's values and the values the devices take.
/// </summary>
public static class ConverterUtil
{
    /// <summary>
    /// Percent as sent to the wheel: hundredths of a percent, so 100 percent is 10000.
    /// </summary>
    private const float UshortPerPercent = 100f;

    /// <summary>
    /// Converts a percentage (or a fraction of 1 when valueIsPercent is false) to the ushort the
    /// wheel compares its limits with. Without allowAbove100 the value is capped at 100 percent;
    /// with it, limits such as 110 (blink at full bar) or 255 (never) pass through.
    /// </summary>
    public static ushort ToUshortWithPercent(float value, bool valueIsPercent, bool allowAbove100)
    {
        float percent = valueIsPercent ? value : value * 100f;
        if (!allowAbove100 && percent > 100f)
        {
            percent = 100f;
        }

        double raw = Math.Round(percent * UshortPerPercent);
        return (ushort)Math.Max(0, Math.Min(ushort.MaxValue, raw));
    }

    public static Color ConvertSystemColorToUnityColor(this System.Drawing.Color color)
    {
        return new Color(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
    }

    public static System.Drawing.Color ConvertUnityColorToSystemColor(Color color)
    {
        return System.Drawing.Color.FromArgb(ToByte(color.a), ToByte(color.r), ToByte(color.g), ToByte(color.b));
    }

    private static int ToByte(float channel)
    {
        return (int)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255f);
    }
}
