namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Button command byte of the SET_BUTTON group; the numbers are those of BUTON_COMMANDS_ENUM.
    /// </summary>
    public enum USB_BUTTON_COMMAND : byte
    {
        USB_BUTTON_COMMAND_ANALOG_STATE = 0x01,
        USB_BUTTON_COMMAND_ANALOG_CLUTCH_BITEPOINT = 0x08
    }
}
