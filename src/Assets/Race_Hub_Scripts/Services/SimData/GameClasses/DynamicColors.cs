namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Colour hint published next to a value, for example the tyre compound or the safety car delta.
    /// </summary>
    public enum DynamicColors
    {
        White,
        Red,
        Yellow,
        Green,
        Blue,
        Orange
    }
}
