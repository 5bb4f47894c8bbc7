namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Number of shift lights on the wheel.
    /// </summary>
    public enum RPM_LED_TYPE
    {
        RPM_LED_NUMBER_OF_LEDS = 15
    }
}
