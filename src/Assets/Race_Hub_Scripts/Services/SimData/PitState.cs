namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Numbered as the games send it: 0 on track, 1 pitting, 2 in the pit area.
    /// </summary>
    public enum PitState
    {
        None = 0,
        Pitting = 1,
        InPitArea = 2
    }
}
