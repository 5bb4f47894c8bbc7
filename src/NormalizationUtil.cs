using System;

/// <summary>
/// Maps raw values onto 0..1 and back. Values outside the range are not clamped.
/// </summary>
public static class NormalizationUtil
{
    /// <summary>
    /// For example 25 in 0..100 gives 0.25.
    /// </summary>
    public static float GetNormalizedValue(float rawValue, float min = 0, float max = 100)
    {
        return (rawValue - min) / (max - min);
    }

    /// <summary>
    /// For example 0.25 in 0..100 gives 25. With round, the result is rounded to a whole number.
    /// </summary>
    public static float GetRawValue(float normalizedValue, float min = 0, float max = 100, bool round = false)
    {
        var rawValue = min + normalizedValue * (max - min);
        return round ? (float)Math.Round(rawValue) : rawValue;
    }

    /// <summary>
    /// The raw value, rounded to a whole number, of a normalized value in the preset range, for
    /// example 0.5 in UINT8BIT gives 128.
    /// </summary>
    public static float GetRawValueWithRangeEnum(this float normalizedValue, PresetNormalizationRange range)
    {
        GetRange(range, out float min, out float max);
        return GetRawValue(normalizedValue, min, max, true);
    }

    public static float GetNormalizedValueWithRangeEnum(this float rawValue, PresetNormalizationRange range)
    {
        GetRange(range, out float min, out float max);
        return GetNormalizedValue(rawValue, min, max);
    }

    private static void GetRange(PresetNormalizationRange range, out float min, out float max)
    {
        switch (range)
        {
            case PresetNormalizationRange.UINT8BIT: min = byte.MinValue; max = byte.MaxValue; break;
            case PresetNormalizationRange.UINT16BIT: min = ushort.MinValue; max = ushort.MaxValue; break;
            case PresetNormalizationRange.SINT8BIT: min = sbyte.MinValue; max = sbyte.MaxValue; break;
            case PresetNormalizationRange.SINT16BIT: min = short.MinValue; max = short.MaxValue; break;
            case PresetNormalizationRange._0TO2: min = 0; max = 2; break;
            case PresetNormalizationRange._0TO10: min = 0; max = 10; break;
            case PresetNormalizationRange._0TO11: min = 0; max = 11; break;
            case PresetNormalizationRange._0TO20: min = 0; max = 20; break;
            case PresetNormalizationRange._0TO70: min = 0; max = 70; break;
            case PresetNormalizationRange._0TO100: min = 0; max = 100; break;
            case PresetNormalizationRange._0TO1000: min = 0; max = 1000; break;
            case PresetNormalizationRange._0TO9500: min = 0; max = 9500; break;
            case PresetNormalizationRange._100TO9500: min = 100; max = 9500; break;
            case PresetNormalizationRange._1TO100: min = 1; max = 100; break;
            case PresetNormalizationRange._10TO100: min = 10; max = 100; break;
            case PresetNormalizationRange._180TO1440: min = 180; max = 1440; break;
            case PresetNormalizationRange._NEG30TO30: min = -30; max = 30; break;
            case PresetNormalizationRange._NEG90TO90: min = -90; max = 90; break;
            default:
                throw new ArgumentOutOfRangeException(nameof(range), range, null);
        }
    }
}
