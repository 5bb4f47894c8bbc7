using System.Net;
using System.Net.Sockets;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    public static class Network
    {
        public class PortRange
        {
            public int Min;
            public int Max;
        }

        /// <summary>
        /// The ports a sim may send to or be forwarded to: the registered and dynamic ports, none of
        /// the system ports below 1024.
        /// </summary>
        public static readonly PortRange simPortRange = new PortRange { Min = 1024, Max = 65535 };

        /// <summary>
        /// This PC's IPv4 address in the local network, or 127.0.0.1 when it has none.
        /// </summary>
        public static readonly string localIP_Str = GetLocalIP();

        /// <summary>
        /// The address written in text, or null when the text is no IP address.
        /// </summary>
        public static IPAddress GetValid_IP(string ip)
        {
            if (string.IsNullOrEmpty(ip) || !IPAddress.TryParse(ip, out IPAddress address))
            {
                return null;
            }
            return address;
        }

        private static string GetLocalIP()
        {
            try
            {
                foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                    {
                        return address.ToString();
                    }
                }
            }
            catch (SocketException)
            {
            }
            return "127.0.0.1";
        }
    }
}
