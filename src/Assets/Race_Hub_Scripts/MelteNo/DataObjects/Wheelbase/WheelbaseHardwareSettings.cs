namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Addresses of the wheelbase's hardware settings (settings of the unit, not of a profile).
    /// </summary>
    public enum WheelbaseHardwareSettings
    {
        /// Bitfield, see WheelbaseSimucubeOptionFlags; bits 0-1 hold the hands-off detection level.
        addr_simucube_options = 0,
        /// Bitfield, see WheelbaseHardwareSettingsUIBits.
        addr_reserved_ui_bits = 1,
        /// Bitfield, see WheelbaseHardwareSettingsBits.
        addr_various_settings_bits_1 = 2,
        /// Automatic centering strength, 0-100.
        addr_desktop_spring_gain = 3,
        /// Rated motor current in mA.
        addr_max_motor_current = 4
    }
}
