/*
 * Builds a static registry of supported simulators keyed by Sim_ID the first time the class is
 * used, then answers queries about it and passes changes on to the persistence helpers. The static
 * constructor runs InitializeSimList. That method fills one SupportedSim per title, then merges in
 * discovered installations, saved UDP ports and enabled states, and finally builds a lowercase
 * process-name index and loads the available-data tables. Until it sets isInitialized, the guarded
 * getters return null, empty, false or Unknown. A random nonzero identifier made there goes to the
 * helper calls that change stored settings, and two events report changes of the running simulator
 * and the connection state.
 */
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.Tools;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System.Collections.Generic;
using System.IO;
using static Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System;
using QuavaVex.Services.SoftwareUpdate;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    public static class GlobalData
    {
        // Meta Data //

        private static bool isInitialized = false;

        /// <summary>
        /// Random nonzero token created in InitializeSimList. Zero means not yet set, and
        /// CompareIdentifyer refuses to match while it is zero. It is passed to the UDPConfig,
        /// InstallationCheck, DataOutputConfig and Forward calls that change stored settings.
        /// </summary>
        private static int identifyerGD = 0;

        /// <summary>
        /// Maps each lowercased process name to its simulator and is built near the end of
        /// InitializeSimList. The default string comparer is case-sensitive, so a lookup matches
        /// only with a lowercase key: "acs" finds Sim_ID.AC while "ACS" finds nothing.
        /// </summary>
        public static Dictionary<string, Sim_ID> simProcessNames;

        /// <summary>
        /// Read-only view; only SetConnectionState changes the backing field, so every change
        /// passes through its equality check and event.
        /// </summary>
        public static ConnectionState ConnectionInfo
        {
            get { return _connectionInfo; }
        }

        /// <summary>
        /// Raised with a null sender, since the class is static, each time SetConnectionState
        /// stores a value different from the current one.
        /// </summary>
        public static event EventHandler<ConnectionState> ConnectionStateChangedEvent;

        /// <summary>
        /// One SupportedSim per Sim_ID, filled in InitializeSimList and later changed in place by
        /// the setters below.
        /// </summary>
        private static Dictionary<Sim_ID, SupportedSim> simDict;

        /// <summary>
        /// Starts as None and the connection state as Off, before any setter runs.
        /// </summary>
        private static Sim_ID _simRunning = Sim_ID.None;

        private static ConnectionState _connectionInfo = ConnectionState.Off;

        /// <summary>
        /// Every assignment raises SimRunningChangedEvent, even when the value is unchanged,
        /// because unlike SetConnectionState there is no equality check.
        /// </summary>
        public static Sim_ID SimRunning
        {
            get { return _simRunning; }
            set { _simRunning = value; OnSimRunningChangedEvent(_simRunning); }
        }
        /// <summary>
        /// Raised with a null sender and the newly assigned Sim_ID.
        /// </summary>
        public static event EventHandler<Sim_ID> SimRunningChangedEvent;

        public static TimeSpan pauseTimeOut = new TimeSpan(0, 0, 2); //2s
        public static TimeSpan errorTimeOut = new TimeSpan(0, 0, 10); //10s

        // Settings //
        public static bool GenerateData = false; // Generate data ( when there is no reference data - just fills it randomly )
        public static bool RpmOverride = false; // Overrides RPM value with a constant
        public static int rpmValue; // Overrides Rpm Value from simulator
        public static int maxRPMValue; // Fake max RPM value

        /// <summary>
        /// Per-simulator tables loaded from AvailableData as the last step before isInitialized is
        /// set. GetDataDictionary, GetLEDDictionary and GetFlagDictionary read them by Sim_ID.
        /// </summary>
        private static Dictionary<Sim_ID, Dictionary<KeyShort, availableNew>> dataDict;
        private static Dictionary<Sim_ID, Dictionary<LED_EventNew, availableNew>> LED_dict;
        private static Dictionary<Sim_ID, Dictionary<FIA_Flags, availableNew>> Flag_Dict;

        /// <summary>
        /// A static constructor runs once, before the first access to any static member, so the
        /// registry is built by whichever code touches GlobalData first.
        /// </summary>
        static GlobalData()
        {
            InitializeSimList();
        }

        /// <summary>
        /// Logs the new state through ErrorInformer before notifying subscribers.
        /// </summary>
        private static void OnConnectionStateChangedEvent(ConnectionState e)
        {
            ErrorInformer.AddMessageWithTrace("ConnectionState: " + e.ToString(), "");
            // The null-conditional call skips the invoke when no handler is subscribed.
            ConnectionStateChangedEvent?.Invoke(null, e);
        }

        private static void OnSimRunningChangedEvent(Sim_ID e)
        {
            SimRunningChangedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Resets SimRunning to None; going through the property setter, this also raises
        /// SimRunningChangedEvent. The registry itself is not rebuilt here.
        /// </summary>
        public static void Initialize()
        {
            SimRunning = Sim_ID.None;
        }

        #region InitializeSimList
        // This will set the initial data to send - will be changed when we receive data from sim
        private static void InitializeSimList()
        {
            // Cleared first so that the guarded getters return their defaults while the tables
            // below are only partly built.
            isInitialized = false;
            identifyerGD = 0;
            simDict = new Dictionary<Sim_ID, SupportedSim>();
            // A fresh SupportedSim is created before each entry. The dictionary stores the
            // reference, so reusing one object would alter the entry already added.
            SupportedSim sim = new SupportedSim();

            // The infoPath values below join this path directly with the ID text and ".pdf". For
            // Sim_ID.AMS_2 the result is commonDataPath + "AMS_2.pdf", with no separator inserted
            // between them.
            string commonDataPath = SoftwareUpdateService.GetCommonDataPath();

            #region Assetto Corsa
            sim.ID = Sim_ID.AC;
            sim.DisplayName = "Assetto Corsa";
            sim.Win_DisplayName = "Assetto Corsa";
            sim.ProcessNames.Add("AssettoCorsa");
            sim.ProcessNames.Add("acs");
            sim.ProcessNames.Add("acs_pro");
            sim.ProcessNames.Add("ac_pro");
            sim.ProcessNames.Add("acs_x86");
            // Dictionary.Add throws on a duplicate key, so a Sim_ID may be registered only once.
            // The ID must be set before the Add because the key is read from sim.ID.
            simDict.Add(sim.ID, sim);
            #endregion
            #region Assetto Corsa Competizione
            sim = new SupportedSim();
            sim.ID = Sim_ID.ACC;
            sim.DisplayName = "Assetto Corsa Competizione";
            sim.Win_DisplayName = "Assetto Corsa Competizione";
            sim.ProcessNames.Add("acc");
            simDict.Add(sim.ID, sim);
            #endregion
            #region Automobilista
            sim = new SupportedSim();
            sim.ID = Sim_ID.AMS;
            sim.DisplayName = "Automobilista";
            sim.Win_DisplayName = "Automobilista";
            sim.ProcessNames.Add("AMS");

            sim.plugInInfo = new PlugInInfo();
            // Plugin entries map a DLL file name to a subfolder string and list executable
            // subpaths. SetSimInstallationPath hands exeSubPaths to InstallationCheck when a
            // plugin game's folder is set.
            sim.plugInInfo.dllNames_SubDir["RaceHub_rFactor_SMF_x86.dll"] = "Plugins\\";
            sim.plugInInfo.exeSubPaths.Add("AMS.exe");
            sim.gameSettingType = GameSettingType.PluginSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region Automobilista2
            sim = new SupportedSim();
            sim.ID = Sim_ID.AMS_2;
            sim.DisplayName = "Automobilista 2";
            sim.Win_DisplayName = "Automobilista 2";
            sim.ProcessNames.Add("AMS2AVX");
            // This entry carries neither udpInfo nor plugInInfo; its setup aid is the PDF path
            // built from commonDataPath and the ID.
            sim.infoPath = commonDataPath + sim.ID.ToString() + ".pdf";
            sim.gameSettingType = GameSettingType.ManualSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region DiRT 4
            sim = new SupportedSim();
            sim.ID = Sim_ID.Dirt4;
            sim.DisplayName = "DiRT 4";
            sim.Win_DisplayName = "DiRT 4";
            sim.ProcessNames.Add("dirt4");

            sim.udpInfo = new UDPInfo();
            // UDP entries start with UDP_Port equal to Standard_UDP_Port. Later in
            // InitializeSimList a saved port from UDPConfig may replace UDP_Port, while
            // Standard_UDP_Port keeps the default. Several entries share this same default.
            sim.udpInfo.Standard_UDP_Port = 20777;
            // receiveDataFormat is a single format name, here the ID text. forwardDataFormat is a
            // list, and for this entry it holds only that same name.
            sim.udpInfo.receiveDataFormat = sim.ID.ToString();
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add(sim.ID.ToString());
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region DiRT Rally
            sim = new SupportedSim();
            sim.ID = Sim_ID.DirtR;
            sim.DisplayName = "DiRT Rally";
            sim.Win_DisplayName = "DiRT Rally";
            sim.ProcessNames.Add("drt");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = sim.ID.ToString();
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add(sim.ID.ToString());
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region DiRT Rally 2.0
            sim = new SupportedSim();
            sim.ID = Sim_ID.DR2;
            sim.DisplayName = "DiRT Rally 2.0";
            sim.Win_DisplayName = "DiRT Rally 2.0";
            sim.ProcessNames.Add("dirtrally2");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = sim.ID.ToString();
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add(sim.ID.ToString());
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region F1 2019
            sim = new SupportedSim();
            sim.ID = Sim_ID.F1_2019;
            sim.DisplayName = "F1 2019";
            sim.Win_DisplayName = "F1 2019";
            sim.ProcessNames.Add("F1_2019_dx12");
            sim.ProcessNames.Add("F1_2019");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            // The yearly entries use the year text rather than sim.ID.ToString() as their format
            // name.
            sim.udpInfo.receiveDataFormat = "2019";
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add("2019");
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region F1 2020
            sim = new SupportedSim();
            sim.ID = Sim_ID.F1_2020;
            sim.DisplayName = "F1 2020";
            sim.Win_DisplayName = "F1 2020";
            sim.ProcessNames.Add("F1 2020 Executable");
            sim.ProcessNames.Add("F1_2020_dx12");
            sim.ProcessNames.Add("F1_2020");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = "2020";
            sim.udpInfo.forwardDataFormat = new List<string>();
            // The forward list holds the entry's own format followed by older ones in descending
            // order: "2020", "2019", "2018". The later yearly entries extend the pattern, so the
            // 2022 entry lists five formats.
            sim.udpInfo.forwardDataFormat.Add("2020");
            sim.udpInfo.forwardDataFormat.Add("2019");
            sim.udpInfo.forwardDataFormat.Add("2018");
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region F1 2021
            sim = new SupportedSim();
            sim.ID = Sim_ID.F1_2021;
            sim.DisplayName = "F1 2021";
            sim.Win_DisplayName = "F1 2021";
            sim.ProcessNames.Add("F1_2021_dx12");
            sim.ProcessNames.Add("F1_2021");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = "2021";
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add("2021");
            sim.udpInfo.forwardDataFormat.Add("2020");
            sim.udpInfo.forwardDataFormat.Add("2019");
            sim.udpInfo.forwardDataFormat.Add("2018");
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region F1 2022
            sim = new SupportedSim();
            sim.ID = Sim_ID.F1_2022;
            sim.DisplayName = "F1 2022";
            sim.Win_DisplayName = "F1® 22";
            sim.ProcessNames.Add("F1_22");
            sim.ProcessNames.Add("F1_22.exe");
            sim.ProcessNames.Add("F1_22_dx11");
            sim.ProcessNames.Add("F1_22_dx12");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = "2022";
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add("2022");
            sim.udpInfo.forwardDataFormat.Add("2021");
            sim.udpInfo.forwardDataFormat.Add("2020");
            sim.udpInfo.forwardDataFormat.Add("2019");
            sim.udpInfo.forwardDataFormat.Add("2018");
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion

            #region Forza Motorsport 7
            sim = new SupportedSim();
            sim.ID = Sim_ID.FMS_7;
            sim.DisplayName = "Forza Motorsport 7";
            sim.Win_DisplayName = "Forza Motorsport 7";
            sim.ProcessNames.Add("Forza Motorsport 7");
            sim.ProcessNames.Add("ForzaMotorsport7");
            // Set to Info here, but the final loop of InitializeSimList replaces isEnabled for
            // each entry with the result of DataOutputConfig.CheckEnabledState. This value is what
            // that call receives, not necessarily what remains.
            sim.isEnabled = is_enabled.Info;
            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = "CarDash";
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add("CarDash");
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.infoPath = commonDataPath + sim.ID.ToString() + ".pdf";
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion

            #region GRID 2
            sim = new SupportedSim();
            sim.ID = Sim_ID.Grid2;
            sim.DisplayName = "GRID 2";
            sim.Win_DisplayName = "GRID 2";
            sim.ProcessNames.Add("grid2_avx");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = sim.ID.ToString();
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add(sim.ID.ToString());
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion

            #region GRID Autosport
            sim = new SupportedSim();
            sim.ID = Sim_ID.GridA;
            sim.DisplayName = "GRID Autosport";
            sim.Win_DisplayName = "GRID Autosport";
            sim.ProcessNames.Add("GRIDAutosport_avx");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = sim.ID.ToString();
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add(sim.ID.ToString());
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion

            #region GRID2019
            sim = new SupportedSim();
            sim.ID = Sim_ID.GRID19;
            sim.DisplayName = "GRID (2019)";
            sim.Win_DisplayName = "GRID (2019)";
            sim.ProcessNames.Add("Grid_dx12");
            sim.ProcessNames.Add("Grid_dx11");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = sim.ID.ToString();
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add(sim.ID.ToString());
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region GRID Legends
            sim = new SupportedSim();
            sim.ID = Sim_ID.GridL;
            sim.DisplayName = "GRID Legends";
            sim.Win_DisplayName = "GRID Legends";
            sim.ProcessNames.Add("GRID Legends Executable");
            sim.ProcessNames.Add("GridLegends");
            sim.ProcessNames.Add("GRID Legends");

            sim.udpInfo = new UDPInfo();
            sim.udpInfo.Standard_UDP_Port = 20777;
            sim.udpInfo.receiveDataFormat = sim.ID.ToString();
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add(sim.ID.ToString());
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region iRacing
            sim = new SupportedSim();
            sim.ID = Sim_ID.iRace;
            sim.DisplayName = "iRacing";
            sim.Win_DisplayName = "iRacing.com Race Simulation";
            sim.ProcessNames.Add("iRacingLocalServer64");
            sim.ProcessNames.Add("iRacingSim64DX12");
            sim.ProcessNames.Add("iRacingSim64DX11");
            sim.ProcessNames.Add("iRacingSim64DX10");
            simDict.Add(sim.ID, sim);
            #endregion
            #region Kart Kraft
            sim = new SupportedSim();
            sim.DisplayName = "KartKraft";
            sim.Win_DisplayName = "KartKraft";
            sim.ProcessNames.Add("KartKraft");
            sim.ProcessNames.Add("project_k-Win64-Shipping");
            sim.ProcessNames.Add("project_k");

            sim.udpInfo = new UDPInfo();
            // This entry has its own default receive port instead of the one shared by the other
            // UDP entries.
            sim.udpInfo.Standard_UDP_Port = 20100;
            sim.udpInfo.receiveDataFormat = "KartKraft";
            sim.udpInfo.forwardDataFormat = new List<string>();
            sim.udpInfo.forwardDataFormat.Add("KartKraft");
            sim.udpInfo.UDP_Port = sim.udpInfo.Standard_UDP_Port;
            sim.gameSettingType = GameSettingType.PortSetup;
            // ID is assigned last here, which still works because only the simDict.Add below reads
            // it.
            sim.ID = Sim_ID.KartK;
            simDict.Add(sim.ID, sim);
            #endregion
            #region pCARS
            sim = new SupportedSim();
            sim.ID = Sim_ID.pCARS;
            sim.DisplayName = "Project CARS";
            sim.Win_DisplayName = "Project CARS";
            sim.ProcessNames.Add("pCARS");
            sim.ProcessNames.Add("pCARS32");
            sim.ProcessNames.Add("pCARS64");
            sim.infoPath = commonDataPath + sim.ID.ToString() + ".pdf";
            sim.gameSettingType = GameSettingType.ManualSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region pCARS 2
            sim = new SupportedSim();
            sim.ID = Sim_ID.pCARS_2;
            sim.DisplayName = "Project CARS 2";
            sim.Win_DisplayName = "Project CARS 2";
            sim.ProcessNames.Add("pCARS2AVX");
            sim.ProcessNames.Add("pCARS2");
            sim.infoPath = commonDataPath + sim.ID.ToString() + ".pdf";
            sim.gameSettingType = GameSettingType.ManualSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region pCARS 3
            sim = new SupportedSim();
            sim.ID = Sim_ID.pCARS_3;
            sim.DisplayName = "Project CARS 3";
            sim.Win_DisplayName = "Project CARS 3";
            sim.ProcessNames.Add("pCARS3");
            sim.ProcessNames.Add("Project CARS 3");
            sim.infoPath = commonDataPath + sim.ID.ToString() + ".pdf";
            sim.gameSettingType = GameSettingType.ManualSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region r3E
            sim = new SupportedSim();
            sim.ID = Sim_ID.R3E;
            sim.DisplayName = "RaceRoom Racing Experience";
            sim.Win_DisplayName = "RaceRoom Racing Experience "; // it says _RR3 in the end - but because it is a part of the name we need to have that space as well
            sim.ProcessNames.Add("rrre");
            sim.ProcessNames.Add("rrre32");
            sim.ProcessNames.Add("rrre64");
            simDict.Add(sim.ID, sim);
            #endregion
            #region RBR
            sim = new SupportedSim();
            sim.ID = Sim_ID.RBR;
            sim.DisplayName = "Richard Burns Rally";
            sim.Win_DisplayName = "Richard Burns Rally";
            sim.ProcessNames.Add("RichardBurnsRally_SSE");
            sim.ProcessNames.Add("RichardBurnsRally_NoSSE");

            sim.plugInInfo = new PlugInInfo();
            sim.plugInInfo.exeSubPaths.Add("RichardBurnsRally.exe");

            sim.infoPath = commonDataPath + sim.ID.ToString() + ".pdf";
            sim.gameSettingType = GameSettingType.ManualSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region rFactor
            sim = new SupportedSim();
            sim.ID = Sim_ID.rFactor;
            sim.DisplayName = "rFactor";
            sim.Win_DisplayName = "rFactor (remove only)";
            sim.ProcessNames.Add("rfactor");

            sim.plugInInfo = new PlugInInfo();
            sim.plugInInfo.dllNames_SubDir["RaceHub_rFactor_SMF_x86.dll"] = "Plugins\\";
            sim.plugInInfo.exeSubPaths.Add("rFactor.exe");
            sim.gameSettingType = GameSettingType.PluginSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region rFactor Demo
            // No process names are added for this entry or the next one, so neither gets a key in
            // simProcessNames and GetProcessNames returns no names for them.
            sim = new SupportedSim();
            sim.ID = Sim_ID.rFactor_Demo;
            sim.DisplayName = "rFactor Demo";
            sim.Win_DisplayName = "rFactor Demo";

            sim.plugInInfo = new PlugInInfo();
            sim.plugInInfo.dllNames_SubDir["RaceHub_rFactor_SMF_x86.dll"] = "Plugins\\";
            sim.plugInInfo.exeSubPaths.Add("rFactor.exe");
            sim.gameSettingType = GameSettingType.PluginSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region rFactor_S
            sim = new SupportedSim();
            sim.ID = Sim_ID.rFactor_Steam;
            sim.DisplayName = "rFactor (Steam)";
            sim.Win_DisplayName = "rFactor";
            sim.plugInInfo = new PlugInInfo();
            sim.plugInInfo.dllNames_SubDir["RaceHub_rFactor_SMF_x86.dll"] = "Plugins\\";
            sim.plugInInfo.exeSubPaths.Add("rFactor.exe");
            sim.gameSettingType = GameSettingType.PluginSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region rF2
            sim = new SupportedSim();
            sim.ID = Sim_ID.rF2;
            sim.DisplayName = "rFactor 2";
            sim.Win_DisplayName = "rFactor 2";
            sim.ProcessNames.Add("rfactor2");
            sim.ProcessNames.Add("rFactor2 Mod Mode");
            sim.plugInInfo = new PlugInInfo();
            // Unlike the plugin entries above, this DLL goes in a nested folder, and the
            // executable subpath includes that folder too.
            sim.plugInInfo.dllNames_SubDir["RaceHub_rF2_SMM_x64.dll"] = "Bin64\\Plugins\\";
            sim.plugInInfo.exeSubPaths.Add("Bin64\\rFactor2.exe");
            sim.infoPath = commonDataPath + sim.ID.ToString() + ".pdf";
            sim.gameSettingType = GameSettingType.PluginSetup;
            simDict.Add(sim.ID, sim);
            #endregion
            #region Get and Set User Settings
            System.Random random = new System.Random();
            // Next can return zero, which counts as unset, so the draw repeats until it is
            // nonzero.
            while (identifyerGD == 0)
            {
                identifyerGD = random.Next(int.MinValue, int.MaxValue);   // to make it beyond negative and positive numbers 
            }

            // FindGames receives each entry's Win_DisplayName, not DisplayName, as the name to
            // look up for its Sim_ID.
            Dictionary<Sim_ID, string> dict = new Dictionary<Sim_ID, string>();

            foreach (KeyValuePair<Sim_ID, SupportedSim> item in simDict)
            {
                dict.Add(item.Key, item.Value.Win_DisplayName);
            }
            // Each returned InstallationInfo replaces that entry's installationInfo and is logged
            // with its flag and path. Entries missing from the result are left as they were.
            Dictionary<Sim_ID, InstallationInfo> installationInfo = InstallationCheck.FindGames(dict);
            foreach (KeyValuePair<Sim_ID, InstallationInfo> x in installationInfo)
            {
                simDict[x.Key].installationInfo = x.Value;
                ErrorInformer.AddMessageWithTrace(x.Key + ", InstallationInfo: " + simDict[x.Key].installationInfo.isInstalled.ToString() + ", Path: " + simDict[x.Key].installationInfo.Install_Path, null);
            }
            // Runs while isInitialized is still false. Saved receive ports are applied only to IDs
            // present in simDict that already have udpInfo; ports stored for other IDs are
            // ignored.
            Dictionary<Sim_ID, int> udpInfo = UDPConfig.GetUDPReceiveConfig(identifyerGD);
            foreach (KeyValuePair<Sim_ID, int> x in udpInfo)
            {
                if (simDict.ContainsKey(x.Key))
                {
                    if (simDict[x.Key].udpInfo != null)
                    {
                        simDict[x.Key].udpInfo.UDP_Port = x.Value;
                    }
                }
            }
            #endregion


            // Built after the installation and UDP steps.
            simProcessNames = new Dictionary<string, Sim_ID>();
            foreach (var item in simDict)
            {
                for (int i = 0; i < item.Value.ProcessNames.Count; i++)
                {
                    // Process names are lowercased in place, so GetProcessNames also returns the
                    // lowercase forms; "F1_22.exe" becomes "f1_22.exe".
                    item.Value.ProcessNames[i] = item.Value.ProcessNames[i].ToLower();
                }

                foreach (string item1 in item.Value.ProcessNames)
                {
                    // When two entries share a process name, the first entry visited keeps it, and
                    // later duplicates are skipped instead of throwing.
                    if (!simProcessNames.ContainsKey(item1))
                    {
                        simProcessNames.Add(item1, item.Key);
                    }
                }
                // Recomputed after installationInfo and UDP ports are set, so CheckEnabledState
                // receives each entry in its final startup state.
                item.Value.isEnabled = DataOutputConfig.CheckEnabledState(simDict[item.Key]);
            }

            dataDict = AvailableData.GetDictionary();
            LED_dict = AvailableData.GetLEDDictionary();
            Flag_Dict = AvailableData.GetFlagDictionary();


            // Set last, so the guarded getters start answering only once all tables exist.
            isInitialized = true;
        }
        #endregion

        #region Public Static Functions
        public static bool IsInitialized()
        {
            return isInitialized;
        }

        /// <summary>
        /// Stores and announces the state only when it differs from the current one, so repeating
        /// the same value logs nothing and raises no event.
        /// </summary>
        public static void SetConnectionState(ConnectionState state)
        {
            if (_connectionInfo != state)
            {
                _connectionInfo = state;
                OnConnectionStateChangedEvent(_connectionInfo);
            }
        }

        /// <summary>
        /// Returns the stored inner dictionary itself, not a copy. Returns null before
        /// initialization or for an ID without a table.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary(Sim_ID ID)
        {
            if (!isInitialized)
            {
                return null;
            }
            if (!dataDict.ContainsKey(ID))
            {
                return null;
            }
            return dataDict[ID];
        }

        /// <summary>
        /// Same lookup rules as GetDataDictionary, applied to the LED table.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary(Sim_ID ID)
        {
            if (!isInitialized)
            {
                return null;
            }
            if (!LED_dict.ContainsKey(ID))
            {
                return null;
            }
            return LED_dict[ID];
        }
        /// <summary>
        /// Same lookup rules as GetDataDictionary, applied to the flag table.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary(Sim_ID ID)
        {
            if (!isInitialized)
            {
                return null;
            }
            if (!Flag_Dict.ContainsKey(ID))
            {
                return null;
            }
            return Flag_Dict[ID];
        }

        /// <summary>
        /// Fills a new list, so callers can change it without touching the registry. The list is
        /// empty before initialization or for an unknown ID.
        /// </summary>
        public static List<string> GetProcessNames(Sim_ID id)
        {
            List<string> names = new List<string>();
            if (!isInitialized)
            {
                return names;
            }
            if (!simDict.ContainsKey(id))
            {
                return names;
            }
            foreach (string item in simDict[id].ProcessNames)
            {
                names.Add(item);
            }
            return names;
        }

        /// <summary>
        /// True only when the class is initialized, the ID is known, installationInfo is present
        /// and its isInstalled flag is set.
        /// </summary>
        public static bool IsInstalled(Sim_ID id)
        {
            if (!isInitialized)
            {
                return false;
            }
            if (!simDict.ContainsKey(id))
            {
                return false;
            }
            if (simDict[id].installationInfo == null)
            {
                return false;
            }
            if (simDict[id].installationInfo.isInstalled)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns null before initialization, for an unknown ID or without installationInfo.
        /// Otherwise it returns the stored Install_Path, which RemoveSimInstallationPath may have
        /// set to null.
        /// </summary>
        public static string GetSimInstallationPath(Sim_ID id)
        {
            if (!isInitialized)
            {
                return null;
            }
            if (!simDict.ContainsKey(id))
            {
                return null;
            }
            if (simDict[id].installationInfo == null)
            {
                return null;
            }
            return simDict[id].installationInfo.Install_Path;
        }
        /// <summary>
        /// Records a chosen install folder and returns the path now in effect. Unlike the getters
        /// it does not check isInitialized. Returns null for an unknown ID, or when pluginGame is
        /// set for an entry without plugInInfo.
        /// </summary>
        public static string SetSimInstallationPath(Sim_ID id, string installationPath, bool pluginGame)
        {
            if (simDict.ContainsKey(id))
            {
                bool usePluginHelper = false;
                string installationpath = null;
                // For plugin games the installation is looked up again first, so the comparison
                // below uses current data. If the stored path already equals the input after
                // Misc.AddDirSlash, that path is returned without writing anything.
                if (pluginGame)
                {
                    if (simDict[id].plugInInfo == null)
                    {
                        return null;
                    }
                    usePluginHelper = true;

                    Dictionary<Sim_ID, string> dict = new Dictionary<Sim_ID, string>();
                    dict.Add(id, simDict[id].Win_DisplayName);
                    
                    {
                        Dictionary<Sim_ID, InstallationInfo> installationInfo = InstallationCheck.FindGames(dict);
                        foreach (KeyValuePair<Sim_ID, InstallationInfo> x in installationInfo)
                        {
                            simDict[x.Key].installationInfo = x.Value;
                            ErrorInformer.AddMessageWithTrace(x.Key + ", InstallationInfo: " + simDict[x.Key].installationInfo.isInstalled.ToString() + ", Path: " + simDict[x.Key].installationInfo.Install_Path, null);
                        }
                    }
                    // This is here in case two instances write the same path
                    if (simDict[id].installationInfo.Install_Path == Misc.AddDirSlash(installationPath))
                    {
                        ErrorInformer.AddMessageWithTrace(id.ToString() + ", installationInfo.Install_Path Already set " + simDict[id].installationInfo.Install_Path, null);
                        return simDict[id].installationInfo.Install_Path;
                    }
                }
                // Plugin games pass their exeSubPaths to the helper, and other games pass null.
                if (usePluginHelper)
                {
                    installationpath = InstallationCheck.SetSimInstallationPath(identifyerGD, id, installationPath, simDict[id].plugInInfo.exeSubPaths, pluginGame);
                }
                else
                {
                    installationpath = InstallationCheck.SetSimInstallationPath(identifyerGD, id, installationPath, null, pluginGame);
                }

                // A null result leaves local state as it was and returns the previously stored
                // path, or null if there is none.
                if (installationpath == null)
                {
                    if (simDict[id].installationInfo != null)
                    {
                        return simDict[id].installationInfo.Install_Path;
                    }
                    return null;
                }
                // When the entry has no InstallationInfo, one is created before the new path is
                // stored and marked installed.
                if (simDict[id].installationInfo == null)
                {
                    simDict[id].installationInfo = new InstallationInfo();
                }
                simDict[id].installationInfo.Install_Path = installationpath; // updates it locally
                simDict[id].installationInfo.isInstalled = true;
                // Only entries with plugInInfo have their enabled state recomputed after the path
                // changes.
                if (simDict[id].plugInInfo != null)
                {
                    simDict[id].isEnabled = DataOutputConfig.CheckEnabledState(simDict[id]);
                }
                return simDict[id].installationInfo.Install_Path;
            }
            return null;
        }
        /// <summary>
        /// Clears the saved path through InstallationCheck, then clears the local path and
        /// installed flag. Unknown IDs are ignored, and plugin entries recompute isEnabled
        /// afterwards.
        /// </summary>
        public static void RemoveSimInstallationPath(Sim_ID id)
        {
            if (simDict.ContainsKey(id))
            {
                InstallationCheck.RemoveSimInstallationPath(identifyerGD, id);
                if (simDict[id].installationInfo != null)
                {
                    simDict[id].installationInfo.Install_Path = null;
                    simDict[id].installationInfo.isInstalled = false;
                }
                if (simDict[id].plugInInfo != null)
                {
                    simDict[id].isEnabled = DataOutputConfig.CheckEnabledState(simDict[id]);
                }
            }
        }

        /// <summary>
        /// Returns null before initialization, for an unknown ID, or for entries whose infoPath was
        /// never set.
        /// </summary>
        public static string GetInfoPath(Sim_ID id)
        {
            if (!isInitialized)
            {
                return null;
            }
            if (simDict.ContainsKey(id))
            {
                return simDict[id].infoPath;
            }
            return null;
        }

        /// <summary>
        /// NoSetup is returned both before initialization and for an unknown ID.
        /// </summary>
        public static GameSettingType GetGameSettingType(Sim_ID id)
        {
            if (!isInitialized)
            {
                return GameSettingType.NoSetup;
            }
            if (simDict.ContainsKey(id))
            {
                return simDict[id].gameSettingType;
            }
            return GameSettingType.NoSetup;
        }

        /// <summary>
        /// Recomputes the state from DataOutputConfig on each call and caches it in the entry
        /// before returning it.
        /// </summary>
        public static is_enabled GetEnabledState(Sim_ID id)
        {
            if (!isInitialized)
            {
                return is_enabled.Unknown;
            }
            if (simDict.ContainsKey(id))
            {
                simDict[id].isEnabled = DataOutputConfig.CheckEnabledState(simDict[id]);
                return simDict[id].isEnabled;
            }
            return is_enabled.Unknown;
        }
        /// <summary>
        /// Writes the request through DataOutputConfig with the instance identifier, stores the
        /// returned state and logs it next to the requested flag.
        /// </summary>
        public static is_enabled SetEnabledState(Sim_ID id, bool enable)
        {
            if (!isInitialized)
            {
                return is_enabled.Unknown;
            }
            if (simDict.ContainsKey(id))
            {
                simDict[id].isEnabled = DataOutputConfig.SetEnabledState(identifyerGD, simDict[id], enable);
                ErrorInformer.AddMessageWithTrace(id.ToString() + ", Enabled State: " + simDict[id].isEnabled.ToString() + ", enable: " + enable.ToString(), "");
                return simDict[id].isEnabled;
            }
            return is_enabled.Unknown;
        }

        /// <summary>
        /// Returns the result of Misc.CopyUDPInfo instead of the stored object; the stored UDP_Port
        /// is changed by SetUDPReceivePort.
        /// </summary>
        public static UDPInfo GetUDPinfo(Sim_ID id)
        {
            if (!isInitialized)
            {
                return null;
            }
            if (simDict.ContainsKey(id))
            {
                return Misc.CopyUDPInfo(simDict[id].udpInfo);
            }
            return null;
        }

        public static PortResult SetUDPReceivePort(Sim_ID simID, int portNew)
        {
            if (!isInitialized)
            {
                return PortResult.UnknownError;
            }
            if (!simDict.ContainsKey(simID))
            {
                return PortResult.UnknownError;
            }
            // The port is persisted first, and only on Success is the in-memory UDP_Port updated.
            // Any other result keeps the old port and is returned as is.
            PortResult r = UDPConfig.SetUDPReceivePort(identifyerGD, simID, portNew);
            if (r != PortResult.Success)
            {
                return r;
            }
            simDict[simID].udpInfo.UDP_Port = portNew;
            return r;
        }

        /// <summary>
        /// Returns an empty list before initialization; otherwise the list comes from UDP.Forward
        /// for that simulator.
        /// </summary>
        public static List<UDPForwarding> GetUDPForwardingList(Sim_ID simID)
        {
            if (!isInitialized)
            {
                return new List<UDPForwarding>();
            }
            return UDP.Forward.GetUDPForwardingList(simID);
        }

        /// <summary>
        /// Before initialization, the caller's own object comes back with result set to
        /// UnknownError. Otherwise UDP.Forward applies the change with the instance identifier, and
        /// its returned object is logged with its result and returned.
        /// </summary>
        public static UDPForwarding AddUDPForwarding(Sim_ID simID, UDPForwarding forwarding)
        {
            if (!isInitialized)
            {
                forwarding.result = PortResult.UnknownError;
                return forwarding;
            }
            UDPForwarding f = UDP.Forward.AddForwarding(identifyerGD, simID, forwarding);

            ErrorInformer.AddMessageWithTrace("AddUDPForwarding: " + forwarding.IP_Str + ":" + forwarding.port.ToString() + " = " + f.result.ToString(), "GlobalData line 2819");
            return f;
        }

        /// <summary>
        /// Mirrors AddUDPForwarding, with the same uninitialized fallback and logging, but removes
        /// the entry through UDP.Forward.
        /// </summary>
        public static UDPForwarding RemoveUDPForwarding(Sim_ID simID, UDPForwarding forwarding)
        {
            if (!isInitialized)
            {
                forwarding.result = PortResult.UnknownError;
                return forwarding;
            }
            UDPForwarding f = UDP.Forward.RemoveForwarding(identifyerGD, simID, forwarding);
            ErrorInformer.AddMessageWithTrace("RemoveUDPForwarding: " + forwarding.IP_Str + ":" + forwarding.port.ToString() + " = " + f.result.ToString(), "GlobalData line 2813");
            return f;
        }

        /// <summary>
        /// Same copy pattern as GetUDPinfo, using Misc.CopyPlugInInfo.
        /// </summary>
        public static PlugInInfo GetPlugInInfo(Sim_ID id)
        {
            if (!isInitialized)
            {
                return null;
            }
            if (simDict.ContainsKey(id))
            {
                return Misc.CopyPlugInInfo(simDict[id].plugInInfo);
            }
            return null;
        }

        /// <summary>
        /// Uses DisplayName, not the Win_DisplayName that InitializeSimList passes to FindGames.
        /// The dictionary is empty before initialization.
        /// </summary>
        public static Dictionary<Sim_ID, string> GetSimDisplayNamesDictionary()
        {
            Dictionary<Sim_ID, string> dict = new Dictionary<Sim_ID, string>();
            if (!isInitialized)
            {
                return dict;
            }
            foreach (KeyValuePair<Sim_ID, SupportedSim> item in simDict)
            {
                dict.Add(item.Key, item.Value.DisplayName);
            }
            return dict;
        }

        /// <summary>
        /// Returns false before initialization, since the registry is not yet complete then.
        /// </summary>
        public static bool IsSimSupported(Sim_ID id)
        {
            if (!isInitialized)
            {
                return false;
            }
            if (simDict.ContainsKey(id))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checks the number against the identifier of this instance
        /// </summary>
        public static bool CompareIdentifyer(int num, bool isInitializingFunction = false)
        {
            // A match needs a nonzero identifier equal to num, plus either initialization or the
            // flag. With identifyerGD = 12345, CompareIdentifyer(12345) is false until
            // isInitialized is set, while CompareIdentifyer(12345, true) is already true once the
            // identifier exists.
            if ((isInitialized || isInitializingFunction) && (identifyerGD != 0) && num == identifyerGD)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region Validation 
        /// <summary>
        /// Returns the int if validated / otherwise return -1 
        /// </summary>
        public static int PortInputValidate(string input)
        {
            // Non-numeric text, and numbers outside the int range, fail TryParse and give -1.
            if (!int.TryParse(input, out int port))
            {
                return -1;
            }
            // Both bounds of Network.simPortRange are inclusive, so a value equal to Min or Max is
            // accepted and returned unchanged.
            if (port < Network.simPortRange.Min || port > Network.simPortRange.Max)
            {
                return -1;
            }
            return port;
        }
        #endregion
    }
}
