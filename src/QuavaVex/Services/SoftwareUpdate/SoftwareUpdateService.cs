/*
 * Holds the application's update state and downloads and flashes device firmware. A static
 * constructor resolves the local folders and runs a full check at once, then every hour on a timer
 * thread. Each check fetches the online application version and three firmware lists: the
 * application version each device type needs, the newest firmware per type, and the supported
 * firmware ranges. It then asks every connected device to re-evaluate itself against these cached
 * lists. Flashing runs on a background task: it downloads a binary into a per-type folder, puts
 * the device into bootloader mode, reopens it over USB DFU and writes the image, with an extra
 * bootloader stage for some pedals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MenuHandling.DialogBoxes;
using QuavaVex.ServicesAndManagers;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices;
using QuavaVex.MelteNo.Manager;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using DeviceProgramming.Memory;
using LibUsbDfu;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Race_Hub_Scripts.MelteNo.DataObjects;
using UnityEngine;

namespace QuavaVex.Services.SoftwareUpdate
{
    /// <summary>
    /// Takes care of Software update + Firmware update for devices
    /// </summary>
    public static class SoftwareUpdateService
    {
        #region Constants

        /// <summary>
        /// Read from the environment on every access, so a changed variable takes effect on the
        /// next request; when it is unset, the built-in base is used. All update URLs are this base
        /// plus one of the sub-paths below.
        /// </summary>
        public static string DOWNLOAD_URL_BASE => Environment.GetEnvironmentVariable("RACEHUB_DOWNLOAD_URL") ?? "https://download.example/";
        public const string FIRMWARE_URL_BASE = "firmware/";
        public const string RACEHUB_URL_BASE = "racehub/";
        /// <summary>
        /// Firmware file names are built from this base and the separator, e.g. base + " - " +
        /// "Wheelbase" + ".bin" for the local copy.
        /// </summary>
        private const string FIRMWARE_NAME_BASE = "Calvelin RenroTor Firmware";
        private const string FIRMWARE_NAME_SEPARATOR = " - ";

        #endregion

        #region Event handling

        /// <summary>
        /// Raised only after an online version was parsed and softwareUpdateState set. The sender
        /// is null, and handlers run on whichever thread did the check: the one that triggered the
        /// static constructor, or a timer thread.
        /// </summary>
        public static event EventHandler EventHandlerSoftwareVersionChecked;

        private static void OnSoftwareVersionChecked()
        {
            EventHandlerSoftwareVersionChecked?.Invoke(null, EventArgs.Empty);
        }

        #endregion

        #region Systems

        /// <summary>
        /// Null until the first successful online check, and left unchanged when a later check
        /// fails.
        /// </summary>
        public static Version onlineVersion
        {
            get;
            private set;
        }

        private static readonly Version CurrentVersion;
        private static readonly string WinUserDataPath;
        private static readonly string InstallFolderPath;
        private static readonly string DownloadFolder;
        private static readonly string CommonDataPath;
        /// <summary>
        /// Stays Unknown while offline or when the online version file can't be fetched or parsed.
        /// </summary>
        public static UpdateState softwareUpdateState = UpdateState.Unknown;
        private static readonly DateTime IncludedPedalFwDate = new DateTime(2021, 8, 25);
        /// <summary>
        /// Exposed together with IncludedPedalFwDate through the getters below; this class only
        /// builds the path under the install folder and does not check that the file exists.
        /// </summary>
        private static readonly string IncludedPedalFwPath;

        /// <summary>
        /// Set for the whole duration of a flash and cleared on every exit path, including the
        /// faulted-task handler, so other code can tell an update is in progress.
        /// </summary>
        public static bool IsUpdatingFirmware
        {
            get;
            set;
        }

        /// <summary>
        /// Replaced with a new, empty dictionary at the start of every check, so while offline it
        /// stays empty and every firmware check reports Unknown.
        /// </summary>
        private static Dictionary<SimDeviceType, Version> _requiredRaceHubVersionsForFirmwareUpdate;
        /// <summary>
        /// Also replaced on every check; DownloadLatestFirmwareSTM refuses to download for a type
        /// that has no entry here.
        /// </summary>
        private static Dictionary<SimDeviceType, Version> _firmwareVersionsNewest;
        /// <summary>
        /// Unlike the two dictionaries above, this one is never cleared: parsed lines overwrite
        /// entries by key, so the default steering wheel entry and any earlier entries survive a
        /// failed or offline check.
        /// </summary>
        private static Dictionary<SimDeviceType, MelteNoSupportedVersions> _firmwareVersionsSupported = new Dictionary<SimDeviceType, MelteNoSupportedVersions>()
        {
            //Default to only supporting new version on steering wheel
            {SimDeviceType.SteeringWheel, new MelteNoSupportedVersions(new Version(1,0,0), null, SimDeviceType.SteeringWheel)}
        };

        /// <summary>
        /// Kept in a static field so the timer stays referenced and keeps firing hourly.
        /// </summary>
        private static Timer updateCheckTimer;

        private static AutoResetEvent autoEvent = new AutoResetEvent(false);

        #endregion

        /// <summary>
        /// Runs once, before first use of any member, so every static getter can rely on the paths
        /// and on the first check having already run.
        /// </summary>
        static SoftwareUpdateService()
        {
            // Application.version must be a dotted numeric string such as 1.2.3; Version.Parse
            // throws otherwise, and the type cannot be initialized.
            CurrentVersion = Version.Parse(Application.version);
            ErrorInformer.AddErrorMessage("RaceHub version is " + Application.version);
            WinUserDataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\Calvelin RenroTor\\RaceHub\\";
            // The install folder is the parent of the folder containing Application.dataPath; for
            // a data path X\Y\App_Data this gives X\.
            InstallFolderPath = Directory.GetParent(Path.GetDirectoryName(Application.dataPath)).FullName + "\\";
            DownloadFolder = WinUserDataPath + "Download\\";
            CommonDataPath = InstallFolderPath + "Common Data\\";
            IncludedPedalFwPath = InstallFolderPath + "Firmware Update Tools\\Firmware Files\\Premium Pedals\\RenroTor_PP25.08.2021rF.hex";
            // The first check runs synchronously, so the firmware dictionaries are filled before
            // any caller, or any device check that calls back into this class, reads them.
            CheckForUpdatesToAppAndDevices();
            // First callback after one hour, then hourly; the state argument is not read by the
            // callback.
            updateCheckTimer = new Timer((e) => CheckForUpdatesToAppAndDevices(), autoEvent,
                TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        }

        #region Directory Paths

        public static DateTime GetIncluded_Pedal_FW_Date()
        {
            return IncludedPedalFwDate;
        }

        public static string GetIncluded_Pedal_FW_Path()
        {
            return IncludedPedalFwPath;
        }

        public static Version GetCurrentSoftwareVersion()
        {
            return CurrentVersion;
        }

        public static string GetWinUserDataPath()
        {
            return WinUserDataPath;
        }

        public static string GetCommonDataPath()
        {
            return CommonDataPath;
        }

        public static string GetInstallFolderPath()
        {
            return InstallFolderPath;
        }

        public static string GetDownloadFolder()
        {
            return DownloadFolder;
        }

        #endregion

        /// <summary>
        /// Checks for updates to the app and the connected devices.
        /// </summary>
        private static void CheckForUpdatesToAppAndDevices()
        {
            // The order matters: the three firmware lists are refreshed before the device loop, so
            // each device compares against the newest data.
            ErrorInformer.AddErrorMessage("Checked for updates");
            CheckForSoftwareUpdate();
            GetRequiredRaceHubVersionsForFirmware();
            GetNewestFirmwareVersions();
            GetSupportedFirmwareVersions();
            // Each device decides its own state; when they call back here, they read the
            // dictionaries just rebuilt above.
            foreach (RenroTorDevice device in GlobalDeviceManager.ConnectedMelteNo.Values)
            {
                device.CheckFirmwareVersionState();
            }
        }

        /// <summary>
        /// Returns V3.03.**.**
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentVersionPresentableString(bool getFullString = false)
        {
            // BETA LOOKUP
            if (Application.isEditor || UnityEngine.Debug.isDebugBuild || getFullString)
            {
                return "V" + CurrentVersion;
            }
            else
            {
                return "V" + CurrentVersion.ToString(3);
            }
        }

        /// <summary>
        /// Call this only after onlineVersion has been set by a successful check, because release
        /// builds format it with ToString(3).
        /// </summary>
        public static string GetOnlineVersionPresentableString()
        {
            // BETA LOOKUP
            if (Application.isEditor || UnityEngine.Debug.isDebugBuild)
            {
                return "V" + onlineVersion;
            }
            else
            {
                return "V" + onlineVersion.ToString(3);
            }
        }

        public static void CheckForSoftwareUpdate()
        {
            // While offline, nothing changes, and neither the state nor the event is touched.
            if (!InternetConnectionService.IsConnectedToInternet)
            {
                return;
            }

            if (!Directory.Exists(DownloadFolder))
            {
                Directory.CreateDirectory(DownloadFolder);
            }

            // Remove Old OnlineSwVersion
            string onlineSWVersionFilePath = DownloadFolder + "onlineswversion.txt";
            // The previous copy is deleted first so a failed download can't leave an old version
            // file behind to be read as the current one; if the delete fails, the check ends.
            try
            {
                if (File.Exists(onlineSWVersionFilePath))
                {
                    File.Delete(onlineSWVersionFilePath); // remove onlineswversion.txt
                }
            }
            catch
            {
                ErrorInformer.AddMessageWithTrace("An Error Occured", Environment.StackTrace);
                return;
            }

            // Check Version
            string versionNumberFileUrl = DOWNLOAD_URL_BASE + RACEHUB_URL_BASE + "currentswversion.txt";

            try
            {
                // The version file is saved to disk, then read back below; the existence check
                // that follows covers a download that returned without writing the file.
                new WebClient().DownloadFile(versionNumberFileUrl, onlineSWVersionFilePath);
            }
            catch
            {
                ErrorInformer.AddMessageWithTrace("Couldn't Connect to Update Service", Environment.StackTrace);
                return;
            }

            if (!File.Exists(onlineSWVersionFilePath))
            {
                ErrorInformer.AddMessageWithTrace("An Error Occured", Environment.StackTrace);
                return;
            }

            string serverCheckResponse = File.ReadAllText(onlineSWVersionFilePath);

            try
            {
                // A malformed response leaves onlineVersion and softwareUpdateState as they were
                // and does not raise the event.
                onlineVersion = Version.Parse(serverCheckResponse);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("Error while parsing online SW version: " + serverCheckResponse);
                ErrorInformer.AddErrorMessage(e.Message);
                return;
            }

            if (CurrentVersion < onlineVersion)
            {
                ErrorInformer.AddErrorMessage("Software Update Available");
                softwareUpdateState = UpdateState.OutDated;
            }
            else if (CurrentVersion > onlineVersion)
            {
                softwareUpdateState = UpdateState.Beta;
                ErrorInformer.AddErrorMessage("Software is Beta version");
            }
            else
            {
                softwareUpdateState = UpdateState.Official;
                ErrorInformer.AddErrorMessage("Software is Current Release version");
            }

            // Reached only after the state is set, so subscribers can read both onlineVersion and
            // softwareUpdateState.
            OnSoftwareVersionChecked();
        }

        private static void UpdateSoftware()
        {
            // Remove previous downloads
            string softwareSetupFile = DownloadFolder + "RaceHub Setup.msi";
            try
            {
                if (File.Exists(softwareSetupFile))
                {
                    File.Delete(softwareSetupFile);
                }
            }
            catch
            {
                Console.WriteLine("An Error Occured");
                return;
            }

            // Start Software Download
            Console.WriteLine("Start Software Download");
            WebClient web = new WebClient();
            web.DownloadProgressChanged += (s, e) =>
            {
                return;
            };
            web.DownloadFileCompleted += (s, e) =>
            {
                Console.WriteLine("Software Download Complete");
                return;
            };
            web.DownloadFileAsync(new Uri(DOWNLOAD_URL_BASE + "lcd/UGTSetup.msi"), softwareSetupFile);
        }

        /// <summary>
        /// Checks date-based firmware against a single online file that is fetched on every call,
        /// unlike CheckFirmwareVersionVsOnline, which uses the cached list.
        /// </summary>
        public static UpdateState CheckFirmwareVersionSTM(DateBasedFirmwareVersion STMfirmwareVersion, SimDeviceType type)
        {
            UpdateState raceHubUpdateState = GetRaceHubUpdateStateForFirmware(type);
            // Firmware state is reported only when the application meets the required version for
            // this type; an older application or a type missing from the list yields Unknown,
            // while Beta and Official pass.
            if (raceHubUpdateState == UpdateState.OutDated || raceHubUpdateState == UpdateState.Unknown)
            {
                return UpdateState.Unknown;
            }

            if (!InternetConnectionService.IsConnectedToInternet)
            {
                return UpdateState.Unknown;
            }

            // Remove Old onlineswversion
            string onlineFWVersionFilePath = DownloadFolder + "nextfwversion.txt";
            try
            {
                if (File.Exists(onlineFWVersionFilePath))
                {
                    File.Delete(onlineFWVersionFilePath); // remove nextfwversion.txt
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("Could not delete File (exception: " + e + ")");
                return UpdateState.Unknown;
            }

            // Check Version
            string versionUrl = DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "nextfwversion.txt";

            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(versionUrl, onlineFWVersionFilePath);
                }
            }
            catch (Exception e)
            {
                // ERROR -> No Internet Connection
                UnityEngine.Debug.Log("Couldn't Connect to Update Service 'FW STM' (exception: " + e + ")");
                return UpdateState.Unknown;
            }

            if (!File.Exists(onlineFWVersionFilePath))
            {
                UnityEngine.Debug.Log("File not Found 'nextfwVersion : " + onlineFWVersionFilePath + " ')");
                return UpdateState.Unknown;
            }

            // FromOnlineFile returns null for text it can't read, which is reported as Unknown
            // rather than compared.
            DateBasedFirmwareVersion onlineFWVersion = DateBasedFirmwareVersion.FromOnlineFile(File.ReadAllText(onlineFWVersionFilePath));
            if (onlineFWVersion == null)
            {
                return UpdateState.Unknown;
            }

            // The comparison and the resulting state are left to the device's version object.
            return STMfirmwareVersion.CompareAndSetUpdateState(onlineFWVersion);
        }

        /// <summary>
        /// Uses only the cached newest-version dictionary, so no network access happens here; the
        /// result is no fresher than the last hourly check.
        /// </summary>
        public static UpdateState CheckFirmwareVersionVsOnline(SimDeviceType deviceType, VersionBasedFirmwareVersion firmwareVersion)
        {
            UpdateState raceHubUpdateState = GetRaceHubUpdateStateForFirmware(deviceType);
            if (raceHubUpdateState == UpdateState.OutDated || raceHubUpdateState == UpdateState.Unknown)
            {
                return UpdateState.Unknown;
            }

            // A type without a newest-version entry, or any type while offline, yields Unknown.
            if (!_firmwareVersionsNewest.ContainsKey(deviceType))
            {
                return UpdateState.Unknown;
            }

            return firmwareVersion.CompareAndSetUpdateState(_firmwareVersionsNewest[deviceType]);
        }

        /// <summary>
        /// Returns the full local path of the downloaded file, or an empty string when the old copy
        /// can't be deleted, the download throws or no file appears.
        /// </summary>
        public static string DownloadLatestFirmware(SimDeviceType deviceType, string fwType)
        {
            string ret = "";
            string fwname = "RenroTor_" + fwType + ".hex";
            string fwFilePath = DownloadFolder + fwname;
            string serverLoc = DOWNLOAD_URL_BASE + "ice/";
            // Display firmware uses a different file-name prefix and server folder; every other
            // type uses the default prefix with fwType and .hex.
            if (deviceType == SimDeviceType.Display)
            {
                fwname = "UGTLCDV2-" + fwType + ".hex";
                fwFilePath = DownloadFolder + fwname;
                serverLoc = DOWNLOAD_URL_BASE + "lcd/";
            }

            // Remove Old downloads
            try
            {
                if (File.Exists(fwFilePath))
                {
                    File.Delete(fwFilePath);
                }
            }
            catch (Exception)
            {
                return ret;
            }

            // Download Firmware
            try
            {
                WebClient webClient = new WebClient();
                webClient.DownloadFile(serverLoc + fwname, fwFilePath);
            }
            catch (Exception)
            {
                return ret;
            }

            // Return FW File Name
            if (File.Exists(fwFilePath))
            {
                ret = fwFilePath;
            }

            return ret;
        }

        /// <summary>
        /// Downloads latest firmware, and returns true if succeeds
        /// </summary>
        
        public static bool DownloadLatestFirmwareSTM(SimDeviceType simDeviceType)
        {
            // Even pedal downloads need an entry in the newest-version list, although the pedal's
            // remote file name does not include the version.
            if(!_firmwareVersionsNewest.ContainsKey(simDeviceType)) return false;
            if (!InternetConnectionService.IsConnectedToInternet) return false;

            string url = DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE;

            string fwname;
            if (simDeviceType == SimDeviceType.Pedal)
            {
                fwname = FIRMWARE_NAME_BASE + FIRMWARE_NAME_SEPARATOR + simDeviceType.ToString() + ".bin";
            }
            else
            {
                // The remote name carries the newest version, e.g. "... - Wheelbase - 1.4.0.bin",
                // but the local name never does, so each download replaces one fixed file per
                // type.
                fwname = FIRMWARE_NAME_BASE + FIRMWARE_NAME_SEPARATOR + simDeviceType.ToString() + FIRMWARE_NAME_SEPARATOR + _firmwareVersionsNewest[simDeviceType] + ".bin";
            }

            // Only the bare file name here; the directory is prefixed after the folder has been
            // created.
            string fwFilePath = GetLocalFirmwareFileName(simDeviceType);

            url += fwname;

            // Remove Old downloads
            string deviceTypeString = "" + simDeviceType;
            string directoryPath = DownloadFolder + "Firmware\\" + deviceTypeString + "\\";
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // This must match GetLocalFirmwareFilePath, which the flashing code uses to find the
            // file again.
            fwFilePath = directoryPath + fwFilePath;

            try
            {
                if (File.Exists(fwFilePath))
                {
                    UnityEngine.Debug.Log("Found existing firmware file. Attempting delete");
                    File.Delete(fwFilePath);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Coulnd't delete, or find, firmware file at path: " + fwFilePath);
                UnityEngine.Debug.Log("Couldn't delete firmware file (exception: " + e + ")");
                return false;
            }
            // Download Firmware
            try
            {
                WebClient webClient = new WebClient();
                // Bypasses HTTP caches, so a file whose name stays the same across releases, like
                // the pedal file, is fetched fresh.
                webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                UnityEngine.Debug.Log("Attempting to download file: " + url + " to path: " + fwFilePath);
                webClient.DownloadFile(url, fwFilePath);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("Couldn't download firmware file (exception: " + e + ")");
                DialogBoxHandler.AddToNotificationQueue("Failed to download firmware update.\n\nPlease check your internet connection.", 3);
                return false;
            }

            // True means only that a file now sits at the expected path; its contents are not
            // checked.
            if (!File.Exists(fwFilePath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the Locally saved firmware file name
        /// </summary>
        private static string GetLocalFirmwareFileName(SimDeviceType simDeviceType)
        {
            // Same name as the local file written by DownloadLatestFirmwareSTM; the two must be
            // changed together.
            string fwname = FIRMWARE_NAME_BASE + FIRMWARE_NAME_SEPARATOR + simDeviceType.ToString() + ".bin";
            return fwname;
        }
        
        /// <summary>
        /// Gets the full path to the firmware file.
        /// </summary>
        private static string GetLocalFirmwareFilePath(SimDeviceType simDeviceType)
        {
            // Rebuilds Download\Firmware\<type>\<name> from the same pieces
            // DownloadLatestFirmwareSTM uses, without creating the folder.
            string fwname = FIRMWARE_NAME_BASE + FIRMWARE_NAME_SEPARATOR + simDeviceType.ToString() + ".bin";
            string deviceTypeString = "" + simDeviceType;
            string directoryPath = DownloadFolder + "Firmware\\" + deviceTypeString + "\\";
            return directoryPath + fwname;
        }

        /// <summary>
        /// Flashes through an external batch script run by the installed tool set, instead of the
        /// in-process DFU used by UpdateFirmwareForRenroTorDeviceWithoutBatFiles.
        /// </summary>
        public static void UpdateFirmwareForRenroTorDevice(RenroTorDevice device)
        {
            // Runs on the thread pool, so this method returns at once; callers can watch
            // IsUpdatingFirmware to see when the work ends.
            Task.Run(() =>
            {
                IsUpdatingFirmware = true;
                RenroTorDeviceIdentifier id = device.GetDeviceIdentifier();
                if (!DownloadLatestFirmwareSTM(id.DeviceType))
                {
                    ErrorInformer.AddErrorMessage("Firmware download for " + device.GetDeviceName() + " failed");
                    IsUpdatingFirmware = false;
                    return;
                }
                // Bootloader mode is requested before the tool check below, and the download must
                // succeed first, because the script flashes the file just saved.
                device.EnterBootloaderMode();

                // Start timer
                Stopwatch stopwatch = Stopwatch.StartNew();

                DialogBoxHandler.AddToNotificationQueue("Starting update of " + device.GetDeviceName() + ".", 0);

                string workingDirectory = GetInstallFolderPath() + "Firmware Update Tools\\STM\\";
                string batPath = $"{workingDirectory}{id.DeviceType}_DFU.bat";

                // The script is chosen per device type, e.g. Wheelbase_DFU.bat, and must sit next
                // to the launcher in the install folder.
                if (!File.Exists(workingDirectory + "SilentCMD.exe") || !File.Exists(batPath))
                {
                    ErrorInformer.AddMessageWithTrace("Firmware update tools not present - aborting update", Environment.StackTrace);
                    IsUpdatingFirmware = false;
                    return;
                }

                Process process = new Process();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WorkingDirectory = workingDirectory;
                process.StartInfo.FileName = "SilentCMD.exe";
                // The launcher gets the script path in quotes and appends its output to Log.txt in
                // the same folder.
                process.StartInfo.Arguments = "\"" + batPath + "\" /LOG+:\"" + workingDirectory + "Log.txt\"";
                process.Start();

                DialogBoxHandler.AddToNotificationQueue("Installing update on " + device.GetDeviceName() + ".", 7);
                process.WaitForExit(); // Wait until everything is done
                stopwatch.Stop();

                // Any run shorter than three seconds is treated as a failed flash; only elapsed
                // time is checked, not the process exit code.
                if (stopwatch.ElapsedMilliseconds < 3000)
                {
                    DialogBoxHandler.AddToNotificationQueue("Update did not succeed. Please try again or contact support", 10);
                    IsUpdatingFirmware = false;
                    return;
                }

                DialogBoxHandler.AddToNotificationQueue("Completed update of " + device.GetDeviceName() + ".", 0);

                IsUpdatingFirmware = false;
            });
        }

        /// <summary>
        /// Flashes over USB DFU in-process. The UI lock and progress bar are set up on the calling
        /// thread, and the work runs on a task whose exceptions go to OnFirmwareUpdateFailed.
        /// </summary>
        public static void UpdateFirmwareForRenroTorDeviceWithoutBatFiles(RenroTorDevice device)
        {
            InputLockerManager.EnableInputLockerAsync();
            InputLockerManager.SetLoadingBarEnableAsync(true);
            InputLockerManager.SetLoadingBarValueNormalizedAsync(0);
            // Set before the task starts, so callers see an update in progress as soon as this
            // method returns.
            IsUpdatingFirmware = true;
            // Every normal exit inside the task releases the input lock and clears the flag;
            // exceptions skip those lines and are handled by the OnlyOnFaulted continuation
            // instead.
            Task.Run(() =>
            {
                RenroTorDeviceIdentifier id = device.GetDeviceIdentifier();
                if (!DownloadLatestFirmwareSTM(id.DeviceType))
                {
                    ErrorInformer.AddErrorMessage("Firmware download for " + device.GetDeviceName() + " failed");
                    DialogBoxHandler.AddToNotificationQueue("Failed to download the update. Please check your internet connection.", 10);
                    InputLockerManager.DisableInputLockerAsync();
                    IsUpdatingFirmware = false;
                    return;
                }

                device.EnterBootloaderMode();

                Device usbDevice = null;
                bool deviceOpened = false;
                PidVidHolder pidVidHolderUsed = new PidVidHolder(0, 0, 0);
                // Bootloader IDs are tried in array order, each waiting up to its own
                // MaxWaitTimeMs, and the first that opens is kept in pidVidHolderUsed for the
                // pedal test below.
                for (int idIndex = 0; idIndex < device.BootloaderIds.Length; idIndex++)
                {
                    pidVidHolderUsed = device.BootloaderIds[idIndex];
                    deviceOpened = TryOpenUsbDevice(pidVidHolderUsed, out usbDevice);
                    if (deviceOpened)
                    {
                        break;
                    }
                }
                
                // If no ID could be opened within its wait, the update ends here, with the device
                // possibly still in bootloader mode.
                if (!deviceOpened || usbDevice == null)
                {
                    InputLockerManager.DisableInputLockerAsync();
                    DialogBoxHandler.AddToNotificationQueue("Failed to detect the device in update mode. Please try again, or contact support.", 10);
                    IsUpdatingFirmware = false;
                    return;
                }

                // Pedals found under this particular first-stage ID need a second-stage bootloader
                // before the firmware can be written; pedals found under any other ID skip
                // straight to flashing.
                if (id.DeviceType == SimDeviceType.Pedal &&
                    pidVidHolderUsed.Vid.Equals(1155) &&
                    pidVidHolderUsed.Pid.Equals(57105))
                {
                    if (UpdatePedalBootloader(usbDevice))
                    {
                        // UpdatePedalBootloader closes and disposes usbDevice, so the pedal must
                        // be found again under the ID whose vendor number matches below.
                        PidVidHolder secondBootloaderHolder = null;

                        foreach (var holder in device.BootloaderIds)
                        {
                            if (holder.Vid.Equals(9267))
                            {
                                secondBootloaderHolder = holder;
                                break;
                            }
                        }

                        if (secondBootloaderHolder == null)
                        {
                            InputLockerManager.DisableInputLockerAsync();
                            DialogBoxHandler.AddToNotificationQueue("Failed to detect the device in update mode. Please try again, or contact support.", 10);
                            IsUpdatingFirmware = false;
                            return;
                        }

                        // The new bootloader needs time to take effect, so this wait is raised to
                        // 30 seconds; the change stays on the device's holder for later attempts.
                        secondBootloaderHolder.MaxWaitTimeMs = 30000;
                        deviceOpened = TryOpenUsbDevice(secondBootloaderHolder, out usbDevice);
                    }

                    if (!deviceOpened || usbDevice == null)
                    {
                        InputLockerManager.DisableInputLockerAsync();
                        DialogBoxHandler.AddToNotificationQueue("Failed to detect the device in update mode. Please try again, or contact support.", 10);
                        IsUpdatingFirmware = false;
                        return;
                    }
                    InputLockerManager.SetMessageTextStringAsync("Bootloader update has been applied. Updating pedal software");
                }

                // Reads the file saved by DownloadLatestFirmwareSTM, found again through the
                // shared path builder.
                string firmwarePath = GetLocalFirmwareFilePath(device.GetDeviceIdentifier().DeviceType);
                byte[] firmware;
                try
                {
                    firmware = File.ReadAllBytes(firmwarePath);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddErrorMessage("Failed to read firmware file from path " + firmwarePath);
                    ErrorInformer.AddException(e);
                    InputLockerManager.DisableInputLockerAsync();
                    DialogBoxHandler.AddToNotificationQueue("Failed to read update file. Please restart RaceHub and try again, or contact support.", 10);
                    IsUpdatingFirmware = false;
                    return;
                }
                
                // The whole file is written as one segment starting at the device's firmware start
                // address.
                Segment firmwareFileToFlash = new Segment(device.AddressFirmwareStart, firmware);
                RawMemory rawFileToUpload = new RawMemory();
                rawFileToUpload.TryAddSegment(firmwareFileToFlash);
                DownloadFileToUsbDevice(usbDevice, rawFileToUpload, OnDownloadFileProgress);

                // The wheelbase gets five extra seconds to reset before the UI is unlocked and
                // completion is announced.
                if (id.DeviceType == SimDeviceType.Wheelbase)
                {
                    //wait a bit before ending the update because the device needs to reset
                    Thread.Sleep(5000);
                }

                InputLockerManager.DisableInputLockerAsync();

                DialogBoxHandler.AddToNotificationQueue("Completed update of " + device.GetDeviceName() + ".", 6);
                IsUpdatingFirmware = false;
            }).ContinueWith(OnFirmwareUpdateFailed, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// An exception thrown on the way (the device gone, a write refused) ends the update as a failure.
        /// </summary>
        private static void OnFirmwareUpdateFailed(Task update)
        {
            // Any exception thrown in the update task lands here, including USB errors during
            // flashing, and receives the same cleanup as the task's other failure paths.
            ErrorInformer.AddException(update.Exception);
            InputLockerManager.DisableInputLockerAsync();
            DialogBoxHandler.AddToNotificationQueue("Update did not succeed. Please try again or contact support", 10);
            IsUpdatingFirmware = false;
        }

        /// <summary>
        /// Consumes the device: after the write and the manifest step it is closed and disposed, so
        /// callers must reopen it to talk to it again.
        /// </summary>
        public static void DownloadFileToUsbDevice(Device usbDevice, RawMemory rawMemory, Action<object, ProgressChangedEventArgs> downloadProgressChangedMethod)
        {
            // The lambda forwards each progress report to the given callback, e.g.
            // OnDownloadFileProgress, which drives the loading bar.
            usbDevice.DownloadProgressChanged += (o, e) => downloadProgressChangedMethod(o, e);
            usbDevice.DownloadFirmware(rawMemory);
            usbDevice.Manifest();
            usbDevice.Close();
            usbDevice.Dispose();
        }

        /// <summary>
        /// Returns false only when the second-stage image can't be downloaded; once the flash
        /// starts, exceptions propagate to the update task's failure handler.
        /// </summary>
        private static bool UpdatePedalBootloader(Device usbDevice)
        {
            byte[] pedalBootloader;
            try
            {
                WebClient webClient = new WebClient();
                webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                ErrorInformer.AddErrorMessage(
                    "Attempting to download file: " + DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "stm32f103vbi_bl_2nd_stage_dfu.bin");
                pedalBootloader = webClient.DownloadData(
                    DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "stm32f103vbi_bl_2nd_stage_dfu.bin");
                webClient.Dispose();
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("Couldn't download firmware file (exception: " + e + ")");
                DialogBoxHandler.AddToNotificationQueue("Failed to download firmware update.\n\nPlease check your internet connection.", 3);
                return false;
            }

            if (pedalBootloader == null)
            {
                DialogBoxHandler.AddToNotificationQueue("Failed to download firmware update.\n\nPlease check your internet connection.", 3);
                return false;
            }
            
            // The image is placed at a fixed flash address as a single segment, unlike the
            // firmware, which uses the device's own start address.
            Segment bootloaderFileToFlash = new Segment(0x8008000, pedalBootloader);
            RawMemory rawFileToUpload = new RawMemory();
            rawFileToUpload.TryAddSegment(bootloaderFileToFlash);
            InputLockerManager.SetMessageTextStringAsync("Updating bootloader - Do not disconnect your pedals");
            usbDevice.DownloadProgressChanged += OnDownloadFileProgress;
            usbDevice.DownloadFirmware(rawFileToUpload);
            usbDevice.Manifest();
            usbDevice.Close();
            // The device is disposed here, so the caller must find the pedal again after it
            // restarts under its new bootloader.
            usbDevice.Dispose();
            InputLockerManager.SetMessageTextStringAsync("New bootloader has been downloaded. Waiting for update to be applied");
            // Resets the bar so the following firmware flash starts its progress from zero.
            InputLockerManager.SetLoadingBarValueNormalizedAsync(0);
            return true;
        }

        /// <summary>
        /// Maps a percentage to the bar's 0 to 1 range, e.g. 45 becomes 0.45; exceptions are logged
        /// here so none escapes the handler.
        /// </summary>
        private static void OnDownloadFileProgress(object sender, ProgressChangedEventArgs eventArgs)
        {
            try
            {
                ErrorInformer.AddErrorMessage($"Firmware Download Progress: {eventArgs.ProgressPercentage}");
                InputLockerManager.SetLoadingBarValueNormalizedAsync(eventArgs.ProgressPercentage / 100f);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }

        /// <summary>
        /// Polls for a device with the holder's VID and PID until MaxWaitTimeMs passes, returning
        /// true with an opened device or false with null; a wait of zero or less returns false
        /// without scanning.
        /// </summary>
        public static bool TryOpenUsbDevice(PidVidHolder pidVidHolder, out Device usbDevice)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            bool deviceFound = false;
            bool deviceOpened = false;
            long foundTimeMs = 0;
            int tries = 0;
            usbDevice = null;
            // Each pass scans, attempts an open if a match is seen, then sleeps about 100 ms, so a
            // 30000 ms wait allows at most roughly 300 passes.
            while (stopwatch.ElapsedMilliseconds < pidVidHolder.MaxWaitTimeMs)
            {
                // foundTimeMs keeps the time of the latest pass that saw the device, and once
                // deviceFound is set it stays true, so later passes keep trying to open.
                foreach (UsbRegistry usbRegistry in UsbDevice.AllDevices)
                {
                    if (usbRegistry.Vid == pidVidHolder.Vid && usbRegistry.Pid == pidVidHolder.Pid)
                    {
                        deviceFound = true;
                        foundTimeMs = stopwatch.ElapsedMilliseconds;
                    }
                }

                if (deviceFound)
                {
                    //next step after device seen
                    try
                    {
                        usbDevice = Device.OpenFirst(UsbDevice.AllDevices, pidVidHolder.Vid, pidVidHolder.Pid);
                        // Reading the DFU descriptor inside the try means any exception from it
                        // counts as a failed attempt, and the loop retries after the sleep.
                        _ = usbDevice.DfuDescriptor;
                        deviceOpened = true;
                        ErrorInformer.AddMessageWithTrace($"Found device {pidVidHolder.Vid:X4}:{pidVidHolder.Pid:X4} " +
                                                          $"after {foundTimeMs} ms, and {tries} tries", Environment.StackTrace);
                        break;
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddException(e);
                        usbDevice = null;
                    }
                }

                // tries counts completed passes before success and appears only in the success
                // log.
                tries++;
                Thread.Sleep(100);
            }

            return deviceOpened;
        }

        /// <summary>
        /// Check what the newest version of racehub is needed for firmware updates
        /// </summary>
        private static void GetRequiredRaceHubVersionsForFirmware()
        {
            // The dictionary is sized for every enum value and replaced before the online check,
            // so stale entries never survive an offline check.
            _requiredRaceHubVersionsForFirmwareUpdate =
                new Dictionary<SimDeviceType, Version>(Enum.GetValues(typeof(SimDeviceType)).Length);

            if (!InternetConnectionService.IsConnectedToInternet) return;

            DownloadAndParseTypeAndVersionFile(DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "requiredracehubversions.txt", _requiredRaceHubVersionsForFirmwareUpdate);
        }
        
        /// <summary>
        /// Get newest firmware versions so that we can check if devices are up to date
        /// </summary>
        private static void GetNewestFirmwareVersions()
        {
            // Same reset-then-fill pattern as the required versions; offline leaves it empty.
            _firmwareVersionsNewest = new Dictionary<SimDeviceType, Version>(Enum.GetValues(typeof(SimDeviceType)).Length);

            if (!InternetConnectionService.IsConnectedToInternet) return;
            DownloadAndParseTypeAndVersionFile(DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "NewestFirmwareVersions.txt", _firmwareVersionsNewest);
        }

        /// <summary>
        /// Takes a file with lines of strings in the format of "ENUM = Version" and parses it into the dictionary
        /// </summary>
        private static void DownloadAndParseTypeAndVersionFile(string filename, Dictionary<SimDeviceType, Version> dictionary)
        {
            // Expects lines such as "Wheelbase=1.2.0": the part before '=' must be a SimDeviceType
            // name and the part after a Version string.
            if (dictionary == null || filename == null) return;

            using (WebClient webClient = new WebClient())
            {
                webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                string fileContent;
                try
                {
                    fileContent = webClient.DownloadString(filename);
                }
                catch (Exception)
                {
                    ErrorInformer.AddMessageWithTrace("Unable to get download from server.\nPath: " + filename, Environment.StackTrace);
                    return;
                }

                // Splitting on '\n' alone means a trailing newline leaves an empty last line,
                // which fails parsing and is only logged.
                string[] lines = fileContent.Split('\n');
                foreach (string line in lines)
                {
                    // A line without '=' throws when the version part is read and is logged and
                    // skipped, like any other bad line; good lines before and after still count.
                    string[] splittedLine = line.Split('=');
                    try
                    {
                        SimDeviceType deviceType =
                            (SimDeviceType)Enum.Parse(typeof(SimDeviceType), splittedLine[0]);
                        Version version = Version.Parse(splittedLine[1]);

                        // A repeated device type makes Add throw, so the first entry for a type
                        // wins and the repeat is logged as a parse error.
                        dictionary.Add(deviceType, version);
                    }
                    catch (Exception)
                    {
                        ErrorInformer.AddMessageWithTrace("Error while parsing file from path " + filename, Environment.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Reads supported firmware ranges from a file named after the running application's first
        /// three version components, and falls back to a local copy when the download fails.
        /// </summary>
        private static void GetSupportedFirmwareVersions()
        {
            if (!InternetConnectionService.IsConnectedToInternet) return;

            using (WebClient webClient = new WebClient())
            {
                webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                string fileContent = null;
                // For application version 1.2.3 the file name is "<app> V1.2.3 Supported Firmware
                // Versions.txt", so each release reads its own list.
                string fileName = "RaceHub V" + CurrentVersion.ToString(3) + " Supported Firmware Versions.txt";
                string localPathToFile = DownloadFolder + fileName;
                bool didDownloadFile = false;
                try
                {
                    // A successful download overwrites the local copy, which then serves as the
                    // fallback on later failed checks.
                    webClient.DownloadFile(DOWNLOAD_URL_BASE + RACEHUB_URL_BASE + fileName, localPathToFile);
                    if (!File.Exists(localPathToFile))
                    {
                        ErrorInformer.AddMessageWithTrace("Supported firmware versions file wasn't saved properly", Environment.StackTrace);
                        return;
                    }
                    didDownloadFile = true;
                    fileContent = File.ReadAllText(localPathToFile);
                }
                catch (Exception)
                {
                    ErrorInformer.AddMessageWithTrace("Unable to get supported FW versions from server", Environment.StackTrace);

                    // The local copy is used only when the download itself failed; if the fresh
                    // file was saved but reading it threw, nothing is parsed.
                    if (!didDownloadFile && File.Exists(localPathToFile))
                    {
                        fileContent = File.ReadAllText(localPathToFile);
                    }
                }

                if (fileContent == null)
                {
                    return;
                }

                string[] lines = fileContent.Split('\n');

                foreach (string line in lines)
                {
                    // Lines look like "Pedal=1.0.0" or "Pedal=1.0.0,1.3.0"; a single value leaves
                    // the second version null.
                    string[] splittedLine = line.Split('=');
                    try
                    {
                        SimDeviceType deviceType =
                            (SimDeviceType)Enum.Parse(typeof(SimDeviceType), splittedLine[0]);

                        string[] splittedVersions = splittedLine[1].Split(',');
                        
                        Version firstParsedVersion = Version.Parse(splittedVersions[0]);

                        Version secondParsedVersion = null;

                        if (splittedVersions.Length > 1)
                        {
                            secondParsedVersion = Version.Parse(splittedVersions[1]);
                        }

                        // Uses the indexer, so a repeated type or a later check overwrites the
                        // earlier entry instead of failing.
                        _firmwareVersionsSupported[deviceType] = new MelteNoSupportedVersions(firstParsedVersion, secondParsedVersion, deviceType);
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddMessageWithTrace("Error while parsing supported firmware versions", Environment.StackTrace);
                        ErrorInformer.AddException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the running application against the version the list requires for a device
        /// type: older gives OutDated, equal gives Official, newer gives Beta, and a missing entry
        /// gives Unknown.
        /// </summary>
        public static UpdateState GetRaceHubUpdateStateForFirmware(SimDeviceType deviceType)
        {
            if (_requiredRaceHubVersionsForFirmwareUpdate.TryGetValue(deviceType, out var requiredVersion))
            {
                return CompareVersions(CurrentVersion, requiredVersion);
            }
            return UpdateState.Unknown;
        }

        /// <summary>
        /// Reads a date from fixed character positions in a firmware string, trying two layouts in
        /// turn and returning a fixed fallback date if both fail.
        /// </summary>
        public static DateTime GetFirmwareDate(string firmwareString)
        {
            DateTime ret = new DateTime(2000, 1, 1);

            try
            {
                // 10_03_20
                int day = Convert.ToInt32(firmwareString.Substring(9, 2));
                int month = Convert.ToInt32(firmwareString.Substring(12, 2));
                // The first layout needs at least 17 characters: day at index 9, month at 12 and a
                // two-digit year at 15, to which 2000 is added.
                int year = Convert.ToInt32(firmwareString.Substring(15, 2)) + 2000;
                ret = new DateTime(year, month, day);
            }
            catch
            {
                // A shorter string, non-digits or an invalid day or month fall through to the
                // second layout, which reads the same fields two characters earlier, at 7, 10 and
                // 13.
                try
                {
                    // 10.03.20
                    int day = Convert.ToInt32(firmwareString.Substring(7, 2));
                    int month = Convert.ToInt32(firmwareString.Substring(10, 2));
                    int year = Convert.ToInt32(firmwareString.Substring(13, 2)) + 2000;
                    ret = new DateTime(year, month, day);
                }
                catch
                {
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds a four-character type code from two characters of the prefix plus two of the
        /// suffix; which positions are read depends on which layout the string has.
        /// </summary>
        public static string GetFirmwareType(string firmwareString)
        {
            if (firmwareString == null)
            {
                return "";
            }

            string ret = ""; // NotSet

            // type -> SRV01_01-02-17_r
            try
            {
                // The parsed day is not used; the conversion only detects the first layout, since
                // non-digits at index 9 throw and switch to the other positions.
                int day = Convert.ToInt32(firmwareString.Substring(9, 2)); // 10_03_20
                ret = firmwareString.Substring(7, 2); // SR
                ret += firmwareString.Substring(17, 2); // SR01
            }
            catch
            {
                // The second layout takes the prefix at index 4 and the suffix at index 15.
                ret = firmwareString.Substring(4, 2); // SR
                ret += firmwareString.Substring(15, 2); // SR01
            }


            return ret;
        }

        /// <summary>
        /// Helper comparer
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static UpdateState CompareVersions(Version a, Version b)
        {
            int comparison = a.CompareTo(b);

            if (comparison < 0)
            {
                return UpdateState.OutDated;
            }

            if (comparison == 0)
            {
                return UpdateState.Official;
            }

            return UpdateState.Beta;
        }
    }
}
