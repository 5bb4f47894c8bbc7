namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// The LED groups of the wheel.
    /// </summary>
    public enum SteeringWheelLedGroupType
    {
        RPM,
        Flag,
        PushButton,
        Rotary,
        RockerSwitch,
        FlagGroup
    }
}
