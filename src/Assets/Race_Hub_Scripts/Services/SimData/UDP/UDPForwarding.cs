using Assets.Race_Hub_Scripts.Services.SimData.Tools;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// One forwarding target as the settings screen sees it. result tells how the last add or
    /// remove went.
    /// </summary>
    public class UDPForwarding
    {
        public string IP_Str;
        public int port;
        public bool active;
        public string format;
        public PortResult result;
    }
}
