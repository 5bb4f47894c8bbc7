namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// How a time is shown: progress is a running clock (session time, current lap), millis a
    /// finished time to the millisecond (lap and sector times, deltas).
    /// </summary>
    public enum SetLapTimeType
    {
        progress = 1,
        millis = 3
    }
}
