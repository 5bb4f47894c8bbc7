namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Number of push-button LEDs on the wheel.
    /// </summary>
    public enum PUSH_BUTTON_LED_TYPE
    {
        PUSH_BUTTON_LED_NUMBER_OF_LEDS = 12
    }
}
