using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// A sim's UDP settings: the port it sends to by default, the port the app listens on, and the
    /// data formats it sends and can forward.
    /// </summary>
    public class UDPInfo
    {
        public int Standard_UDP_Port;
        public int UDP_Port;
        public string receiveDataFormat;
        public List<string> forwardDataFormat;
    }
}
