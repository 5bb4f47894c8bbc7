namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Bit positions in the motor fault bitfield of the wheelbase's status reply.
    /// </summary>
    public enum WheelbaseMotorFaultBits
    {
        FLT_FOLLOWERROR = 0,
        FLT_PSTAGE_FORCED_OFF = 1,
        /// A temperature sensor tripped; the status reply's motor fault location id tells which.
        FLT_OVERTEMP = 2
    }
}
