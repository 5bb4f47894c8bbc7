using System;
using System.Collections.Generic;
using System.IO;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;

namespace Assets.Race_Hub_Scripts.Services.SimData.Tools
{
    /// <summary>
    /// Whether a sim sends its data to the app, and turning that on or off. CheckEnabledState reads
    /// only the SupportedSim it is given, because GlobalData calls it while it is still being built.
    /// </summary>
    public static class DataOutputConfig
    {
        public static is_enabled CheckEnabledState(SupportedSim sim)
        {
            switch (sim.gameSettingType)
            {
                case GameSettingType.PluginSetup:
                    return CheckPlugins(sim);
                case GameSettingType.PortSetup:
                case GameSettingType.ManualSetup:
                    // The game's own telemetry setting is made in the game, as its guide shows.
                    return is_enabled.Info;
                case GameSettingType.NoSetup:
                    return is_enabled.Enabled;
                default:
                    return is_enabled.Unknown;
            }
        }

        /// <summary>
        /// Turns the sim's data output on or off and returns the state it ends in; Unknown when the
        /// call is refused.
        /// </summary>
        public static is_enabled SetEnabledState(int controlNum, SupportedSim sim, bool enable)
        {
            if (!GlobalData.CompareIdentifyer(controlNum))
            {
                return is_enabled.Unknown;
            }
            switch (sim.gameSettingType)
            {
                case GameSettingType.PluginSetup:
                    if (enable)
                    {
                        CopyPlugins(sim);
                    }
                    else
                    {
                        RemovePlugins(sim);
                    }
                    return CheckPlugins(sim);
                default:
                    return CheckEnabledState(sim);
            }
        }

        /// <summary>
        /// Enabled when every plugin file is in the game folder, Disabled when one is missing,
        /// Unknown without a game folder.
        /// </summary>
        private static is_enabled CheckPlugins(SupportedSim sim)
        {
            string installPath = sim.installationInfo?.Install_Path;
            if (sim.plugInInfo == null || string.IsNullOrEmpty(installPath))
            {
                return is_enabled.Unknown;
            }
            foreach (KeyValuePair<string, string> dll in sim.plugInInfo.dllNames_SubDir)
            {
                if (!File.Exists(installPath + dll.Value + dll.Key))
                {
                    return is_enabled.Disabled;
                }
            }
            return is_enabled.Enabled;
        }

        /// <summary>
        /// Copies each plugin file that the app ships in its common data folder (Plugins\) into
        /// the game folder. Nothing is copied without a game folder; a file that cannot be copied
        /// leaves the plugins not installed, which CheckPlugins then reports.
        /// </summary>
        private static void CopyPlugins(SupportedSim sim)
        {
            string installPath = sim.installationInfo?.Install_Path;
            if (sim.plugInInfo == null || string.IsNullOrEmpty(installPath))
            {
                return;
            }
            foreach (KeyValuePair<string, string> dll in sim.plugInInfo.dllNames_SubDir)
            {
                try
                {
                    Directory.CreateDirectory(installPath + dll.Value);
                    File.Copy(SoftwareUpdateService.GetCommonDataPath() + "Plugins\\" + dll.Key, installPath + dll.Value + dll.Key, true);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    ErrorInformer.AddMessageWithTrace("Plugin " + dll.Key + " not copied to " + installPath + dll.Value + ": " + e.Message, "");
                }
            }
        }

        private static void RemovePlugins(SupportedSim sim)
        {
            string installPath = sim.installationInfo?.Install_Path;
            if (sim.plugInInfo == null || string.IsNullOrEmpty(installPath))
            {
                return;
            }
            foreach (KeyValuePair<string, string> dll in sim.plugInInfo.dllNames_SubDir)
            {
                string path = installPath + dll.Value + dll.Key;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }
    }
}
