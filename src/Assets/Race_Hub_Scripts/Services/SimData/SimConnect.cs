using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Watches the running processes for a supported sim. While one runs it is GlobalData.SimRunning,
    /// its UDP port is open, its data is forwarded and decoded by its game class on a thread of its
    /// own, and GlobalData.ConnectionInfo follows the data stream.
    /// </summary>
    public static class SimConnect
    {
        private const int ProcessScanIntervalMs = 1000;
        private const int StateIntervalMs = 100;

        private static readonly object lockObj = new object();
        /// <summary>
        /// volatile, so WatchLoop sees the false written by Stop without taking the lock.
        /// </summary>
        private static volatile bool running;
        private static Thread watchThread;
        private static Thread decoderThread;
        /// <summary>
        /// receiving and decoderThread are read and written only by the watch thread, through
        /// StartSim, StopSim and UpdateConnectionState.
        /// </summary>
        private static bool receiving;

        public static void Start()
        {
            lock (lockObj)
            {
                if (running)
                {
                    return;
                }
                running = true;
                watchThread = new Thread(WatchLoop) { IsBackground = true, Name = "SimConnect" };
                watchThread.Start();
            }
        }

        /// <summary>
        /// Ends the watch and the running sim's receive and decoding, and reports no sim.
        /// </summary>
        public static void Stop()
        {
            Thread thread;
            lock (lockObj)
            {
                if (!running)
                {
                    return;
                }
                running = false;
                thread = watchThread;
                watchThread = null;
            }
            // The join is outside the lock, so Start and Stop calls from other threads are not
            // held while the loop shuts down. Stop returns only after the sim has been stopped and
            // Off reported.
            thread.Join();
        }

        /// <summary>
        /// The game classes decode while this is true: while sim id is the running sim found among
        /// its process names and SimConnect has not been stopped.
        /// </summary>
        public static bool SimRunning(List<string> processNames, Sim_ID id)
        {
            return running && GlobalData.SimRunning == id;
        }

        private static void WatchLoop()
        {
            // Starts one interval back so that the first pass scans at once.
            int lastScan = Environment.TickCount - ProcessScanIntervalMs;
            while (running)
            {
                // The int subtraction stays correct across the wrap of TickCount as long as
                // arithmetic is unchecked.
                if (Environment.TickCount - lastScan >= ProcessScanIntervalMs)
                {
                    lastScan = Environment.TickCount;
                    Sim_ID found = FindRunningSim();
                    if (found != GlobalData.SimRunning)
                    {
                        // The game class of the old sim ends once SimRunning no longer names it.
                        GlobalData.SimRunning = found;
                        // StopSim joins the old decoder, so SimRunning must change first; the
                        // other way round, the join would wait on a thread that is still decoding.
                        StopSim();
                        StartSim(found);
                    }
                }
                // Runs every 100 ms, about ten times per process scan.
                UpdateConnectionState();
                Thread.Sleep(StateIntervalMs);
            }
            // Cleared before StopSim so that the decoder ends and the join returns.
            if (GlobalData.SimRunning != Sim_ID.None)
            {
                GlobalData.SimRunning = Sim_ID.None;
            }
            StopSim();
            // Set after StopSim, because UpdateConnectionState no longer runs once the loop has
            // ended.
            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        private static Sim_ID FindRunningSim()
        {
            Dictionary<string, Sim_ID> simProcessNames = GlobalData.simProcessNames;
            if (simProcessNames == null)
            {
                return Sim_ID.None;
            }
            Sim_ID found = Sim_ID.None;
            // When several sims run, the first match in process order wins; every process is still
            // disposed.
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    // Process names are lowered here, so the keys of simProcessNames must be lower
                    // case to match.
                    if (found == Sim_ID.None && simProcessNames.TryGetValue(process.ProcessName.ToLower(), out Sim_ID id))
                    {
                        found = id;
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process ended while the list was read.
                }
                finally
                {
                    // Each Process from GetProcesses holds a handle, so every one is disposed,
                    // matched or not.
                    process.Dispose();
                }
            }
            return found;
        }

        private static void StartSim(Sim_ID id)
        {
            if (id == Sim_ID.None)
            {
                return;
            }
            // Waiting is set even when the sim has no UDP info or its port fails to open, and it
            // stays until the sim changes, because UpdateConnectionState returns early while
            // nothing is received.
            GlobalData.SetConnectionState(ConnectionState.Waiting);
            UDPInfo udpInfo = GlobalData.GetUDPinfo(id);
            if (udpInfo == null)
            {
                return;
            }
            try
            {
                Receive.Start(udpInfo.UDP_Port);
            }
            catch (SocketException e)
            {
                // The sim stays in SimRunning, so the port is tried again only after the sim stops
                // and is found again.
                ErrorInformer.AddMessageWithTrace("SimConnect: UDP port " + udpInfo.UDP_Port + " of " + id + " cannot be opened: " + e.Message, "");
                return;
            }
            Forward.Start(id, udpInfo);
            // Set only after both have started, so StopSim stops Receive and Forward only when
            // Receive.Start succeeded.
            receiving = true;

            List<string> processNames = GlobalData.GetProcessNames(id);
            // A sim without a case gets receiving and forwarding but no decoder; decoderThread
            // then stays null.
            switch (id)
            {
                case Sim_ID.F1_2021:
                    // The lambda builds the game class on the new thread, not on the watch thread.
                    decoderThread = new Thread(() => new F1_2021(processNames)) { IsBackground = true, Name = "F1_2021" };
                    break;
                case Sim_ID.F1_2022:
                    decoderThread = new Thread(() => new F1_2022(processNames)) { IsBackground = true, Name = "F1_2022" };
                    break;
            }
            decoderThread?.Start();
        }

        private static void StopSim()
        {
            decoderThread?.Join();
            decoderThread = null;
            if (receiving)
            {
                Receive.Stop();
                Forward.Stop();
                receiving = false;
            }
            // Runs on every stop, with or without a sim, so no values from the last sim carry
            // over.
            GlobalSimData.Clear();
        }

        private static void UpdateConnectionState()
        {
            if (GlobalData.SimRunning == Sim_ID.None)
            {
                GlobalData.SetConnectionState(ConnectionState.Off);
                return;
            }
            if (!receiving)
            {
                return;
            }
            DateTime lastReceived = Receive.LastReceivedUtc;
            // MinValue is taken to mean that nothing has been received yet.
            if (lastReceived == DateTime.MinValue)
            {
                GlobalData.SetConnectionState(ConnectionState.Waiting);
                return;
            }
            // Example with pauseTimeOut at 2 s and errorTimeOut at 10 s: 1 s of silence is
            // Connected, 5 s is Paused and 12 s is Lost.
            TimeSpan silence = DateTime.UtcNow - lastReceived;
            if (silence < GlobalData.pauseTimeOut)
            {
                GlobalData.SetConnectionState(ConnectionState.Connected);
            }
            else if (silence < GlobalData.errorTimeOut)
            {
                GlobalData.SetConnectionState(ConnectionState.Paused);
            }
            else
            {
                GlobalData.SetConnectionState(ConnectionState.Lost);
            }
        }
    }
}
