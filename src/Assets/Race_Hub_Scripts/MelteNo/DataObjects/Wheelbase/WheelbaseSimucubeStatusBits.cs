namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Bit positions in the status bitfield of the wheelbase's status reply.
    /// </summary>
    public enum WheelbaseSimucubeStatusBits
    {
        SERVO_STANDBY_BIT = 0,
        UNSAVED_SETTINGS_BIT = 1,
        HIGH_TORQUE_MODE_BIT = 2,
        SMP_STATUS_FAULT_BIT = 3
    }
}
