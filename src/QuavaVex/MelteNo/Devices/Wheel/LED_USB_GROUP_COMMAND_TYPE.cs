namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Group command of the LED settings; the same value as USB_GENERAL_COMMAND_SET_LED_DYNAMIC.
    /// </summary>
    public enum LED_USB_GROUP_COMMAND_TYPE : byte
    {
        SET_RAINBOW = 0x52
    }
}
