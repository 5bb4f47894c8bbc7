using System.Net;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// One forwarding target as stored in the sim's forwarding file.
    /// </summary>
    public struct EndPoint
    {
        public IPEndPoint IpEndPoint;
        public bool Active;
        public string Format;
    }
}
