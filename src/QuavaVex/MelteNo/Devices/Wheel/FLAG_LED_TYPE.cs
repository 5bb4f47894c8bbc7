namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Number of flag LEDs on the wheel.
    /// </summary>
    public enum FLAG_LED_TYPE
    {
        FLAG_LED_NUMBER_OF_LEDS = 6
    }
}
