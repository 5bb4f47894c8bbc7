/*
 * Detects which sims are installed and where, and keeps user-chosen install folders in a per-user
 * SimInstallPaths.ini. FindGames takes a map of sim id to expected display name and searches, in
 * order, the machine Uninstall registry keys in both the 64-bit and 32-bit views, the app
 * activation cache for FMS_7, and then the Steam app keys under the current user through
 * FindSteamGames. Each match is removed from the caller's map, so later searches only see sims not
 * yet found. Paths read from the INI by GetSimInstallationPaths are merged in last and fill in
 * only missing paths. SetSimInstallationPath and RemoveSimInstallationPath write that INI after
 * the same id, running-sim and GlobalData checks.
 */
using System.Collections.Generic;
using QuavaVex.Services;
using Microsoft.Win32;
using Assets.Race_Hub_Scripts.Services.Helpers;
using System;
using System.Text;
using QuavaVex.Services.SoftwareUpdate;
using IniParser;
using IniParser.Model;
using System.IO;

namespace Assets.Race_Hub_Scripts.Services.SimData.Tools
{
    public static class InstallationCheck
    {
        /// <summary>
        /// Set by FindSteamGames to the parent folder of Steam's SourceModInstallPath plus
        /// "common". It stays unchanged when that value is absent or has no backslash after its
        /// first character.
        /// </summary>
        private static string Steam_commApps_Path;
        /// <summary>
        /// Results shared between FindGames and FindSteamGames. FindGames replaces it with a new
        /// dictionary on each call, so FindSteamGames must only run after that reset or it adds to
        /// stale results.
        /// </summary>
        private static Dictionary<Sim_ID, InstallationInfo> foundGamesDict;

        /// <summary>
        /// Returns the shared foundGamesDict itself. The installInfoDict argument is changed in
        /// place: each id that is found is removed, so afterwards it holds only the sims that were
        /// not found.
        /// </summary>
        public static Dictionary<Sim_ID, InstallationInfo> FindGames(Dictionary<Sim_ID, string> installInfoDict)
        {
            foundGamesDict = new Dictionary<Sim_ID, InstallationInfo>();

            int i;
            object value;

            string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"; //checking this allows us to find games originally installed with an installer

            // Pass 0 reads the 64-bit registry view and pass 1 the 32-bit view. A game listed in
            // both views is taken from the 64-bit one, because its id was already removed from
            // installInfoDict.
            for (i = 0; i < 2; i++)
            {
                var view = RegistryView.Registry64;
                if (i == 1) view = RegistryView.Registry32;

                using (var basekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                    using (var key = basekey.OpenSubKey(uninstall))
                    {
                        // DisplayName must equal the wanted name exactly, with the same case. The
                        // first wanted entry that matches is the one used.
                        foreach (var subkeyName in key.GetSubKeyNames())
                        {
                            using (RegistryKey subkey = key.OpenSubKey(subkeyName))
                            {
                                value = subkey.GetValue("DisplayName");
                                if (value != null)
                                {
                                    foreach (var entry in installInfoDict)
                                    {
                                        if (value.ToString() == entry.Value)
                                        {
                                            InstallationInfo newEntry = new InstallationInfo();

                                            newEntry.isInstalled = true;
                                            value = subkey.GetValue("DisplayIcon");
                                            if (value != null)
                                                newEntry.iconPath = value.ToString();

                                            // InstallLocation is preferred. Without it, the folder
                                            // is taken from UninstallString as the text before its
                                            // last backslash.
                                            value = subkey.GetValue("InstallLocation");
                                            if (value != null)
                                            {
                                                newEntry.Install_Path = Misc.AddDirSlash(value.ToString());
                                            }
                                            else
                                            {
                                                value = subkey.GetValue("UninstallString");
                                                if (value != null)
                                                {
                                                    var dir = value.ToString();
                                                    int idx = -1;
                                                    idx = dir.LastIndexOf("\\");
                                                    // A leading character with ASCII code 34 is dropped.
                                                    // Install_Path is only set when a backslash is found
                                                    // after the first character (idx > 0), so a bare
                                                    // command with no folder leaves the path null.
                                                    if (Encoding.ASCII.GetBytes(dir.Substring(0, 1))[0] == 34)
                                                        dir = dir.Substring(1);
                                                    if (idx > 0)
                                                        newEntry.Install_Path = Misc.AddDirSlash(dir.Substring(0, idx));
                                                }
                                            }
                                            foundGamesDict.Add(entry.Key, newEntry);

                                            // Removing the id changes installInfoDict while it is
                                            // being enumerated, so the break just after it is
                                            // required; stepping the foreach again would throw.
                                            installInfoDict.Remove(entry.Key);

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // FMS_7 is looked up by its executable name in the app activation cache, only when
            // neither registry view found it and the cache exists. No Install_Path is set here.
            if (installInfoDict.ContainsKey(Sim_ID.FMS_7))
            {
                uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\AppModel\StateRepository\Cache\Activation\Data";
                using (var basekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var key = basekey.OpenSubKey(uninstall))
                    {
                        foreach (var subkeyName in key?.GetSubKeyNames() ?? new string[0])
                        {
                            using (RegistryKey subkey = key.OpenSubKey(subkeyName))
                            {
                                value = subkey.GetValue("Executable");
                                if (value != null)
                                {
                                    if (value.ToString() == "ForzaMotorsport7.exe")
                                    {
                                        InstallationInfo newEntry = new InstallationInfo();
                                        newEntry.isInstalled = true;
                                        // The first cache entry naming the executable is enough;
                                        // others naming it too are not read.
                                        foundGamesDict.Add(Sim_ID.FMS_7, newEntry);

                                        installInfoDict.Remove(Sim_ID.FMS_7);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only ids still unmatched after both registry searches reach the Steam lookup. Steam
            // matches get no Install_Path there.
            FindSteamGames(installInfoDict);
            // INI paths never replace a path found in the registry. They only fill a null or empty
            // one, such as a Steam-found sim, and they mark that sim installed.
            foreach (var entry in GetSimInstallationPaths())
            {
                if (!foundGamesDict.ContainsKey(entry.Key))
                {
                    // A sim known only from the INI gets a fresh entry here, so the indexing just
                    // below cannot miss.
                    foundGamesDict.Add(entry.Key, new InstallationInfo());
                }
                if (foundGamesDict[entry.Key].Install_Path == null || foundGamesDict[entry.Key].Install_Path == "")
                {
                    foundGamesDict[entry.Key].Install_Path = entry.Value;
                    foundGamesDict[entry.Key].isInstalled = true;
                }
            }

            return foundGamesDict;
        }

        static private void FindSteamGames(Dictionary<Sim_ID, string> installInfoDict)
        {
            // Returns at once when every wanted sim has already been found.
            if (installInfoDict.Count < 1)
                return;

            RegistryKey steamRootKey = Registry.CurrentUser;
            RegistryKey steamAppKey = Registry.CurrentUser;
            // Both Steam keys are opened writable and outlive the using block. They are disposed
            // at the end of the method.
            using (var basekey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                steamAppKey = basekey.OpenSubKey(@"SOFTWARE\Valve\steam\Apps", true);
                steamRootKey = basekey.OpenSubKey(@"SOFTWARE\Valve\steam", true);
            }

            if (steamRootKey != null)
            {
                var steamModPath = "";
                try
                {
                    // If the value is missing, GetValue gives null and ToString throws; the empty
                    // catch leaves steamModPath as "".
                    steamModPath = steamRootKey.GetValue("SourceModInstallPath").ToString();
                }
                catch
                {
                }
                if (steamModPath != "")
                {
                    int idx = -1;
                    // Example: "C:\Steam\steamapps\sourcemods" has its last backslash before
                    // "sourcemods", so the result is "C:\Steam\steamapps\common".
                    idx = steamModPath.LastIndexOf("\\");
                    if (idx > 0)
                        Steam_commApps_Path = steamModPath.Substring(0, idx + 1) + "common";
                }
                string[] appKeys = new string[0];
                try
                {
                    // If the Apps key could not be opened, the call throws and is caught, and the
                    // loop then runs over an empty array.
                    appKeys = steamAppKey.GetSubKeyNames();
                }
                catch { }

                foreach (var key in appKeys)
                {
                    var subKey = steamAppKey.OpenSubKey(key, true);
                    var val = subKey.GetValue("Name");
                    if (val!= null)
                        foreach (var entry in installInfoDict)
                        {
                            if (val.ToString() == entry.Value)
                            {
                                var Installed = subKey.GetValue("Installed");
                                // Without Installed = "1" the inner loop stops for this app. The
                                // sim then stays in installInfoDict for any later app key with the
                                // same Name.
                                if (Installed == null || Installed.ToString() != "1") //game registry key exists, but game is not installed (but it might've been before..)
                                    break;

                                InstallationInfo newEntry = new InstallationInfo();
                                newEntry.isInstalled = true;

                                foundGamesDict.Add(entry.Key, newEntry);

                                installInfoDict.Remove(entry.Key);
                                // As in FindGames, this break must follow the Remove because the
                                // dictionary being enumerated was just changed.
                                break;
                            }
                        }
                    subKey.Dispose();
                }

            }
            steamAppKey?.Dispose();
            steamRootKey?.Dispose();
        }

        /// <summary>
        /// Reads SimInstallPaths.ini into a map of sim id to folder. A missing file gives an empty
        /// map.
        /// </summary>
        public static Dictionary<Sim_ID, string> GetSimInstallationPaths()
        {
            Dictionary<Sim_ID, string> simInstallPaths = new Dictionary<Sim_ID, string>();
            var path = SoftwareUpdateService.GetWinUserDataPath() + "SimInstallPaths.ini";

            if (!File.Exists(path))
                return simInstallPaths;

            FileIniDataParser parser = new FileIniDataParser();
            IniData data = parser.ReadFile(path);

            foreach (var section in data.Sections)
            {
                Sim_ID sim_Id = EnumUtil.ToEnum<Sim_ID>(section.SectionName);
                
                // A section is kept only if its id is in 3001–3042 and is not Max, it is the first
                // section for that id, and its "path" names a folder that exists right now.
                if ((int)sim_Id > 3000 && (int)sim_Id < 3043 && 
                    sim_Id != Sim_ID.Max && 
                    !simInstallPaths.ContainsKey(sim_Id) && 
                    section.Keys.ContainsKey("path") && 
                    Directory.Exists(section.Keys["path"]))
                    { 
                        simInstallPaths.Add(sim_Id, section.Keys["path"]);
                    }
            }
            return simInstallPaths;
        }

        /// <summary>
        /// Validates and stores a user-chosen install folder for one sim and returns the stored
        /// path. It returns null when the GlobalData check fails, the sim is running, the id is
        /// outside 3001–3042 or is Max, the path is empty, or the folder is missing.
        /// </summary>
        public static string SetSimInstallationPath(int controlNum, Sim_ID id, string installationPath, List<string> exeSubPaths, bool pluginGame)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false)) return null;
            if (GlobalData.SimRunning == id) return null;
            if ((int)id <= 3000 || (int)id >= 3043 || id == Sim_ID.Max)
                return null;

            if (installationPath == null || installationPath == "")
                return null;

            // The path is normalized with a trailing slash before checking and storing, so
            // exeSubPaths entries are appended to it directly.
            var path = Misc.AddDirSlash(installationPath);
            if (!Directory.Exists(path))
                return null;


            // Plugin games are accepted only if at least one exeSubPaths entry exists as a file
            // under the folder. Every outcome is logged through ErrorInformer.
            if (pluginGame)
            {
                if (exeSubPaths == null)
                {
                    ErrorInformer.AddMessageWithTrace(id.ToString() + ",exeSubPaths = null " + path, "");
                    return null;
                }

                bool exeFound = false;
                foreach (var exePath in exeSubPaths)
                {
                    if (File.Exists(path + exePath))
                    {
                        ErrorInformer.AddMessageWithTrace(id.ToString() + ", exePath found = " + path + exePath, "");
                        exeFound = true;
                        break;
                    }
                }
                if (!exeFound)
                {
                    ErrorInformer.AddMessageWithTrace(id.ToString() + ", No Exe found in: " + path, "");
                    return null;
            }
            }


            var userpath = SoftwareUpdateService.GetWinUserDataPath();

            var filedir = userpath + @"SimInstallPaths.ini";

            FileIniDataParser parser = new FileIniDataParser();
            IniData data;

            if (File.Exists(filedir))
                data = parser.ReadFile(filedir);
            else
            {
                data = new IniData();

                // The per-user folder is created before the first write, because WriteFile needs
                // the directory to exist.
                if (!Directory.Exists(userpath))
                    Directory.CreateDirectory(userpath);
            }

            if (!data.Sections.ContainsSection(id.ToString()))
                data.Sections.AddSection(id.ToString());

            if (!data[id.ToString()].ContainsKey("path"))
            {
                data[id.ToString()].AddKey("path", path);
                parser.WriteFile(filedir, data);
                // Every branch returns the normalized path, as it is stored.
                return path;
            }
            else
            {
                // The file is rewritten only when the stored path actually differs from the new
                // one.
                if (data[id.ToString()]["path"] != path)
                {
                    data[id.ToString()]["path"] = path;
                    parser.WriteFile(filedir, data);
                    return path;
                }
                else return path;
            }
        }

        /// <summary>
        /// Deletes the stored path for one sim, with the same guards as SetSimInstallationPath. It
        /// also prunes every section that has no "path" key.
        /// </summary>
        public static void RemoveSimInstallationPath(int controlNum, Sim_ID id)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false)) return;
            if (GlobalData.SimRunning == id) return;
            if ((int)id <= 3000 || (int)id >= 3043 || id == Sim_ID.Max)
                return;

            var filedir = SoftwareUpdateService.GetWinUserDataPath() + @"SimInstallPaths.ini";

            if (!File.Exists(filedir))
                return;

            FileIniDataParser parser = new FileIniDataParser();
            IniData data = parser.ReadFile(filedir);

            var sectionsToRemove = new List<string>();

            // Names are collected first and removed after the loop, because removing sections
            // while enumerating data.Sections would break the enumeration.
            foreach (var section in data.Sections)
            {
                if (!section.Keys.ContainsKey("path"))
                {
                    sectionsToRemove.Add(section.SectionName);
                }
                else
                {
                    if (section.SectionName == id.ToString())
                        sectionsToRemove.Add(section.SectionName);
                }
            }

            // The file is written only when at least one section was dropped.
            if (sectionsToRemove.Count > 0)
            {
                foreach (var section in sectionsToRemove)
                    data.Sections.RemoveSection(section);

                parser.WriteFile(filedir, data);
            }
        }
    }
}
