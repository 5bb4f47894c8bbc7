namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// State of the data stream from the running sim. Waiting: the sim runs but has sent nothing
    /// yet; Paused: nothing arrived for GlobalData.pauseTimeOut; Lost: nothing for
    /// GlobalData.errorTimeOut.
    /// </summary>
    public enum ConnectionState
    {
        Off,
        Waiting,
        Connected,
        Paused,
        Lost
    }
}
