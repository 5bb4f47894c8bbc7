namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// On/off events that drive wheel LEDs directly. OSP is the over-shift-point (rev limiter)
    /// blink.
    /// </summary>
    public enum LED_EventNew
    {
        PitLimiter,
        DRS_NextZone,
        DRS_Allowed,
        DRS_Active,
        OSP
    }
}
