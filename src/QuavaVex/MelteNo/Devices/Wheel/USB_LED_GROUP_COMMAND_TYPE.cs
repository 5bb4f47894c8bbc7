namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Group command of the LED settings; the same value as USB_GENERAL_COMMAND_SET_LED_DYNAMIC.
    /// </summary>
    public enum USB_LED_GROUP_COMMAND_TYPE : byte
    {
        LED_SET_FULL_RAINBOW_SETTINGS = 0x52
    }
}
