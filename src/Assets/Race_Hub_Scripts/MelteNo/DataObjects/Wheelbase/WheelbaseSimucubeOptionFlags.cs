namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Bit positions in WheelbaseHardwareSettings.addr_simucube_options. Bits 0-1 hold the hands-off detection
    /// level.
    /// </summary>
    public enum WheelbaseSimucubeOptionFlags
    {
        torqueSaturationFlag = 2,
        resonanceReductionFlag = 3,
        /// 0 = center/locked position, 1 = last read position.
        trackingCenterDampingPosition = 4
    }
}
