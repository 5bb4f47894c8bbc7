using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// Listens on the running sim's UDP port on a background thread, keeps the datagrams for the
    /// game class and hands each one to Forward.
    /// </summary>
    public static class Receive
    {
        /// <summary>
        /// Datagrams kept when nobody reads them (a sim without a game class); older ones are dropped.
        /// </summary>
        private const int MaxQueuedDatagrams = 1000;

        private static readonly object lockObj = new object();
        private static List<byte[]> received = new List<byte[]>();
        private static UdpClient client;
        private static Thread receiveThread;
        private static DateTime lastReceivedUtc = DateTime.MinValue;

        /// <summary>
        /// When the last datagram arrived (UTC), DateTime.MinValue before the first one.
        /// </summary>
        public static DateTime LastReceivedUtc
        {
            get
            {
                lock (lockObj)
                {
                    return lastReceivedUtc;
                }
            }
        }

        /// <summary>
        /// Throws a SocketException when the port cannot be opened.
        /// </summary>
        public static void Start(int port)
        {
            Stop();
            UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            lock (lockObj)
            {
                client = udpClient;
                lastReceivedUtc = DateTime.MinValue;
            }
            receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "UDP Receive " + port };
            receiveThread.Start(udpClient);
        }

        public static void Stop()
        {
            UdpClient udpClient;
            lock (lockObj)
            {
                udpClient = client;
                client = null;
                received = new List<byte[]>();
            }
            udpClient?.Close();
            receiveThread?.Join(1000);
            receiveThread = null;
        }

        /// <summary>
        /// The datagrams received since the last call, oldest first, or null when none arrived.
        /// </summary>
        public static List<byte[]> GetData()
        {
            lock (lockObj)
            {
                if (received.Count == 0)
                {
                    return null;
                }
                List<byte[]> data = received;
                received = new List<byte[]>();
                return data;
            }
        }

        private static void ReceiveLoop(object state)
        {
            UdpClient udpClient = (UdpClient)state;
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = udpClient.Receive(ref remote);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    lock (lockObj)
                    {
                        if (client != udpClient)
                        {
                            return;
                        }
                    }
                    // Windows reports an earlier ICMP "port unreachable" on the next receive; the
                    // socket itself is still fine.
                    continue;
                }

                lock (lockObj)
                {
                    if (client != udpClient)
                    {
                        return;
                    }
                    if (received.Count >= MaxQueuedDatagrams)
                    {
                        received.RemoveAt(0);
                    }
                    received.Add(data);
                    lastReceivedUtc = DateTime.UtcNow;
                }
                Forward.Send(data);
            }
        }
    }
}
