namespace Assets.Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
    /// <summary>
    /// HID report ids of the wheelbase.
    /// </summary>
    public enum WheelbaseReportIDs
    {
        joystick = 1,
        /// The commands and their replies (see WheelbaseCommandHeader).
        command = 2
    }
}
