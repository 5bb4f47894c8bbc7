namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Commands the wheelbase carries out at once.
    /// </summary>
    public enum WheelbaseUsbCommand
    {
        /// Drops unsaved changes by reloading the settings saved in flash.
        reload_from_flash = 1,
        /// Takes the wheel's current position as its center.
        set_wheel_center_here = 2
    }
}
