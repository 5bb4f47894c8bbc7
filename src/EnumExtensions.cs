using System;

public static class EnumExtensions
{
    /// <summary>
    /// The enum's underlying number, for example PedalPin.Brake gives 1.
    /// </summary>
    public static int EnumToInt(this Enum value)
    {
        return Convert.ToInt32(value);
    }
}
