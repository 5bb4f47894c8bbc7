namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Whether a sim sends its data to the app. Unknown must stay 0: the settings screen tests
    /// the state against 0.
    /// </summary>
    public enum is_enabled
    {
        Unknown = 0,
        Enabled,
        Disabled,
        Info
    }
}
