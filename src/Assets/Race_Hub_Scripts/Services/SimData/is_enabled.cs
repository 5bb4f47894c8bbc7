namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Whether a sim sends its data to the app. Unknown stays 0, the enum's default, so a state
    /// never set reads as Unknown.
    /// </summary>
    public enum is_enabled
    {
        Unknown = 0,
        Enabled,
        Disabled,
        Info
    }
}
