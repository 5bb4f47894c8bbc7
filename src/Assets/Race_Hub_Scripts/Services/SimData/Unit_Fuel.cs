namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Liter is 0, the default for an unset value.
    /// </summary>
    public enum Unit_Fuel
    {
        Liter,
        Kilo
    }
}
