namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// State of the wheel's LED control. No state is 0, the value before the wheel has answered.
    /// </summary>
    public enum LED_OVERALL_STATE_TYPE : byte
    {
        LED_NO_STATE,
        LED_INIT_STATE,
        LED_ACTIVE_STATE,
        LED_STANDALONE_STATE
    }
}
