namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Bit positions in the power supply (SMPS) fault bitfield of the wheelbase's status reply.
    /// </summary>
    public enum WheelbaseSMPFaults
    {
        SMP_OVERVOLTAGE = 0,
        SMP_UNDERVOLTAGE = 1,
        SMP_OVERTEMPERATURE = 2
    }
}
