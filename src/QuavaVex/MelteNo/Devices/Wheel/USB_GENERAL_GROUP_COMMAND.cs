namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Group command, the second byte of every command to the wheel.
    /// </summary>
    public enum USB_GENERAL_GROUP_COMMAND : byte
    {
        USB_GENERAL_COMMAND_READ_UNIT_FIRMWARE_VERSION = 0x10,
        USB_GENERAL_COMMAND_GET_STATUS = 0x50,
        USB_GENERAL_COMMAND_SET_BUTTON = 0x51,
        USB_GENERAL_COMMAND_SET_LED_DYNAMIC = 0x52,
        USB_GENERAL_COMMAND_RPM = 0x54,
        USB_GENERAL_COMMAND_BOOTLOADER = 0x7F
    }
}
