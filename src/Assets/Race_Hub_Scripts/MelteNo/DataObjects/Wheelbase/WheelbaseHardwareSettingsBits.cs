namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Bit positions in WheelbaseHardwareSettings.addr_various_settings_bits_1.
    /// </summary>
    public enum WheelbaseHardwareSettingsBits
    {
        BIT_AUDIBLE_NOTIFICATIONS_ENA = 0
    }
}
