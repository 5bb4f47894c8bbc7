/*
 * Plain data holders describing one simulator: names, an identifier, process names, install
 * details, enable state and UDP and plugin settings, with no methods of their own. Each
 * SupportedSim creates its own process list and InstallationInfo, while plugInInfo stays null
 * until assigned.
 */
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
   public class SupportedSim
   {
        public string DisplayName;
        public string Win_DisplayName;
        public Sim_ID ID;
        public List<string> ProcessNames = new List<string>();
        public InstallationInfo installationInfo = new InstallationInfo();
        public is_enabled isEnabled;
        public UDPInfo udpInfo;
        public PlugInInfo plugInInfo;
        public string infoPath;
        public GameSettingType gameSettingType;
    }

    public class InstallationInfo
    {
        /// <summary>
        /// Starts as an empty string rather than null, so reading it before assignment needs no
        /// null check.
        /// </summary>
        public string Install_Path=string.Empty;
        public string Win_DisplayName;
        public string iconPath;
        public bool isInstalled;
    }

    public class PlugInInfo
    {
        public Dictionary<string, string> dllNames_SubDir = new Dictionary<string, string>();
        public List<string> exeSubPaths = new List<string>();

    }
}
