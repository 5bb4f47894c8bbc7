namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Bit positions in WheelbaseHardwareSettings.addr_reserved_ui_bits, bits the app keeps on the device.
    /// None is in use yet.
    /// </summary>
    public enum WheelbaseHardwareSettingsUIBits
    {
    }
}
