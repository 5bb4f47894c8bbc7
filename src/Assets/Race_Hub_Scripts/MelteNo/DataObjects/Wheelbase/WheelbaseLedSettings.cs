namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// On is 0, so a default or unset value of this enum means On.
    /// </summary>
    public enum WheelbaseLedSettings
    {
        On = 0,
        Off = 1
    }
}
