namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// LED command byte; STATE is LED_COMMANDS_ENUM.USB_LED_SET_STANDALONE_STATE_SETTINGS.
    /// </summary>
    public enum LED_USB_LED_COMMAND_TYPE : byte
    {
        STATE = 0x01
    }
}
