using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.Tools;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// Keeps the forwarding targets of each sim (stored by UDPConfig) and, while a sim runs, sends
    /// every datagram it receives on to its active targets that take the format it sends.
    /// </summary>
    public static class Forward
    {
        private static readonly object lockObj = new object();
        /// <summary>
        /// Always replaced as a whole under lockObj and never changed in place; Send reads it under
        /// the same lock.
        /// </summary>
        private static List<IPEndPoint> activeEndPoints = new List<IPEndPoint>();
        /// <summary>
        /// One socket serves all targets; Start creates it and Stop closes it.
        /// </summary>
        private static UdpClient sender;
        private static Sim_ID forwardingSim = Sim_ID.None;

        public static List<UDPForwarding> GetUDPForwardingList(Sim_ID simID)
        {
            List<UDPForwarding> forwardings = new List<UDPForwarding>();
            // result is Success for every stored target; it does not test whether the target can
            // be reached.
            foreach (EndPoint endPoint in UDPConfig.GetSimUDPForwardConfig(simID, GlobalData.GetUDPinfo(simID)))
            {
                forwardings.Add(new UDPForwarding
                {
                    IP_Str = endPoint.IpEndPoint.Address.ToString(),
                    port = endPoint.IpEndPoint.Port,
                    active = endPoint.Active,
                    format = endPoint.Format,
                    result = PortResult.Success
                });
            }
            return forwardings;
        }

        /// <summary>
        /// Stores the target and returns it with result set. A target on this PC at the sim's own
        /// receive port would loop the data back and is refused.
        /// </summary>
        public static UDPForwarding AddForwarding(int controlNum, Sim_ID simID, UDPForwarding forwarding)
        {
            // The checks run in order, the first failure sets result, and nothing is stored for a
            // refused target.
            if (!GlobalData.CompareIdentifyer(controlNum))
            {
                forwarding.result = PortResult.AccessDenied;
                return forwarding;
            }
            UDPInfo udpInfo = GlobalData.GetUDPinfo(simID);
            if (udpInfo == null)
            {
                forwarding.result = PortResult.NotUsingUDP;
                return forwarding;
            }
            // Both ends of simPortRange are allowed.
            if (forwarding.port < Network.simPortRange.Min || forwarding.port > Network.simPortRange.Max)
            {
                forwarding.result = PortResult.OutOfRange;
                return forwarding;
            }
            IPAddress ip = Network.GetValid_IP(forwarding.IP_Str);
            if (ip == null)
            {
                forwarding.result = PortResult.UnknownError;
                return forwarding;
            }
            // A different port on this PC is allowed; only the sim's own receive port is refused.
            if ((IPAddress.IsLoopback(ip) || forwarding.IP_Str == Network.localIP_Str) && forwarding.port == udpInfo.UDP_Port)
            {
                forwarding.result = PortResult.UsedForForwarding;
                return forwarding;
            }
            // ip.ToString() is compared with the stored IP_Str text, together with the port.
            if (Contains(simID, ip, forwarding.port))
            {
                forwarding.result = PortResult.AlreadySet;
                return forwarding;
            }

            UDPConfig.AddSimUDPForward(controlNum, simID, forwarding);
            // Success only if the target now reads back from UDPConfig.
            forwarding.result = Contains(simID, ip, forwarding.port) ? PortResult.Success : PortResult.UnknownError;
            // Reloads only when this sim is the one forwarding, so its targets take effect at
            // once.
            Reload(simID);
            return forwarding;
        }

        /// <summary>
        /// Removes the target and returns it with result set.
        /// </summary>
        public static UDPForwarding RemoveForwarding(int controlNum, Sim_ID simID, UDPForwarding forwarding)
        {
            if (!GlobalData.CompareIdentifyer(controlNum))
            {
                forwarding.result = PortResult.AccessDenied;
                return forwarding;
            }
            IPAddress ip = Network.GetValid_IP(forwarding.IP_Str);
            if (ip == null)
            {
                forwarding.result = PortResult.UnknownError;
                return forwarding;
            }

            UDPConfig.RemoveSimUDPForward(controlNum, simID, forwarding);
            // Success when the target no longer reads back, which is also the result for a target
            // that was never stored.
            forwarding.result = Contains(simID, ip, forwarding.port) ? PortResult.UnknownError : PortResult.Success;
            Reload(simID);
            return forwarding;
        }

        /// <summary>
        /// Starts forwarding what the sim sends. Only targets in the sim's own format are sent to;
        /// no format is converted.
        /// </summary>
        public static void Start(Sim_ID simID, UDPInfo udpInfo)
        {
            List<IPEndPoint> endPoints = new List<IPEndPoint>();
            foreach (EndPoint endPoint in UDPConfig.GetSimUDPForwardConfig(simID, udpInfo))
            {
                // Inactive targets and targets in another format are left out.
                if (endPoint.Active && endPoint.Format == udpInfo.receiveDataFormat)
                {
                    endPoints.Add(endPoint.IpEndPoint);
                }
            }
            // The list is built outside the lock; Send keeps using the old list until the swap.
            lock (lockObj)
            {
                forwardingSim = simID;
                activeEndPoints = endPoints;
                // The socket is kept across a Reload, so only the targets change.
                if (sender == null)
                {
                    sender = new UdpClient();
                }
            }
        }

        public static void Stop()
        {
            lock (lockObj)
            {
                forwardingSim = Sim_ID.None;
                activeEndPoints = new List<IPEndPoint>();
                // After this, Send returns at once until Start runs again.
                sender?.Close();
                sender = null;
            }
        }

        public static void Send(byte[] data)
        {
            // Sending under the lock means Stop cannot close the socket during a send, and Start
            // and Stop wait for a send in progress.
            lock (lockObj)
            {
                if (sender == null)
                {
                    return;
                }
                foreach (IPEndPoint endPoint in activeEndPoints)
                {
                    try
                    {
                        sender.Send(data, data.Length, endPoint);
                    }
                    catch (SocketException)
                    {
                        // A target that is not listening must not stop the others.
                    }
                }
            }
        }

        private static bool Contains(Sim_ID simID, IPAddress ip, int port)
        {
            foreach (UDPForwarding existing in GetUDPForwardingList(simID))
            {
                if (existing.port == port && existing.IP_Str == ip.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        private static void Reload(Sim_ID simID)
        {
            // forwardingSim is read under the lock, but Start runs outside it and takes the lock
            // itself.
            Sim_ID running;
            lock (lockObj)
            {
                running = forwardingSim;
            }
            if (running == simID)
            {
                // Reads the current UDPInfo, so the format filter uses the sim's receive format.
                Start(simID, GlobalData.GetUDPinfo(simID));
            }
        }
    }
}
