namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Sectors are counted from 1, as GlobalSimData stores them.
    /// </summary>
    public enum Sector
    {
        sector1 = 1,
        sector2 = 2,
        sector3 = 3
    }
}
