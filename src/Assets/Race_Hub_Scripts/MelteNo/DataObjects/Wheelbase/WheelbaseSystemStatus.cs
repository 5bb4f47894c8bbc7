namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// The state the wheelbase reports in its status reply.
    /// </summary>
    public enum WheelbaseSystemStatus
    {
        Initializing = 0,
        Operational = 1,
        Fault = 2
    }
}
