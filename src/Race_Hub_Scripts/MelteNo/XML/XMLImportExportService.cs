using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MenuHandling.DialogBoxes;
using QuavaVex.MelteNo;
using QuavaVex.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using ServicesAndManagers.ProfileManagers;
using SFB;

namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// Saves device profiles and presets as xml files and loads them back. A loaded profile is
    /// handed to the profile manager of its device type.
    /// </summary>
    public static class XMLImportExportService
    {
        private const string FileExtension = "xml";

        /// <summary>
        /// The xml class of each device type's profiles. A file is recognised by its root element.
        /// </summary>
        private static readonly Dictionary<SimDeviceType, Type> ProfileTypes = new Dictionary<SimDeviceType, Type>
        {
            {SimDeviceType.SteeringWheel, typeof(RenroTorSteeringWheelProfileXML)},
            {SimDeviceType.Wheelbase, typeof(WheelbaseProfileXML)},
            {SimDeviceType.Pedal, typeof(RenroTorPedalProfileXML)},
        };

        /// <summary>
        /// Folder of a device type's profile files, below the user's RaceHub folder
        /// </summary>
        public static string GetDefaultBaseDirectoryForDeviceType(SimDeviceType deviceType)
        {
            return SoftwareUpdateService.GetWinUserDataPath() + "Profiles\\" + deviceType;
        }

        /// <summary>
        /// Folder that imports read from and file dialogs open in. It is created if missing.
        /// </summary>
        public static string GetDefaultDirectoryForDeviceType(SimDeviceType deviceType)
        {
            var directory = GetDefaultBaseDirectoryForDeviceType(deviceType);
            Directory.CreateDirectory(directory);
            return directory;
        }

        #region Export

        /// <summary>
        /// Asks for a file and saves the xml to it
        /// </summary>
        /// <param name="xml">profile to save</param>
        /// <param name="deviceType">device type the profile belongs to</param>
        /// <param name="setDefaultFolderToWheel">open the dialog in the device type's folder</param>
        /// <param name="importType">profile or preset</param>
        public static void ExportXml(IRenroTorDeviceProfileXML xml, SimDeviceType deviceType, bool setDefaultFolderToWheel, XmlImportExportType importType)
        {
            var directory = setDefaultFolderToWheel ? GetDefaultDirectoryForDeviceType(deviceType) : string.Empty;
            var path = StandaloneFileBrowser.SaveFilePanel("Export " + importType, directory, xml.DefaultFileName, FileExtension);
            // An empty path means the dialog was cancelled.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            ExportXmlToPath(xml, path, true, importType);
        }

        public static void ExportXml<TXml, TProfile, TDevice>(TXml xml, SimDeviceType deviceType, bool setDefaultFolderToWheel, XmlImportExportType importType)
            where TXml : IRenroTorDeviceProfileXML
        {
            ExportXml(xml, deviceType, setDefaultFolderToWheel, importType);
        }

        /// <summary>
        /// Saves the xml to path, creating its folder if needed
        /// </summary>
        /// <returns>true when the file was written</returns>
        public static bool ExportXmlToPath(IRenroTorDeviceProfileXML xml, string path, bool overwrite, XmlImportExportType importType)
        {
            if (!overwrite && File.Exists(path))
            {
                ErrorInformer.AddErrorMessage("XMLImportExportService - file already exists: " + path);
                return false;
            }

            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var serializer = new XmlSerializer(xml.ProfileType);
                using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
                {
                    serializer.Serialize(writer, xml);
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
                return false;
            }

            return true;
        }

        #endregion

        #region Import

        /// <summary>
        /// Asks for a file and imports it into the device type's folder and profile manager
        /// </summary>
        public static void ImportXML(SimDeviceType deviceType, XmlImportExportType importType)
        {
            var paths = StandaloneFileBrowser.OpenFilePanel("Import " + importType, GetDefaultDirectoryForDeviceType(deviceType), FileExtension, false);
            // No path means the dialog was cancelled.
            if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
            {
                return;
            }

            // Only a profile of the device type asked for is taken; anything else is refused with a message.
            Type fileType = null;
            try
            {
                fileType = GetProfileTypeOfFile(paths[0]);
            }
            catch (Exception e) when (e is XmlException || e is IOException)
            {
            }

            if (fileType != ProfileTypes[deviceType])
            {
                DialogBoxHandler.AddToNotificationQueue("Not a " + deviceType + " profile: " + Path.GetFileName(paths[0]));
                return;
            }

            ImportFromPath(paths[0], true, true, false, importType);
        }

        /// <summary>
        /// Imports every xml file in the device type's folder, without raising profile added events
        /// </summary>
        public static void ImportAllProfilesFromDeviceDirectory(SimDeviceType deviceType, XmlImportExportType importType)
        {
            foreach (var path in Directory.GetFiles(GetDefaultDirectoryForDeviceType(deviceType), "*." + FileExtension))
            {
                ImportFromPath(path, false, false, true, importType);
            }
        }

        /// <summary>
        /// Loads the profile in the file and hands it to the profile manager of its device type
        /// </summary>
        /// <param name="path">xml file</param>
        /// <param name="copyToDefaultDirectory">copy the file into the device type's folder first, and keep the profile there</param>
        /// <param name="triggerEvent">whether the manager raises its profile added event</param>
        /// <param name="silent">whether a missing or unreadable file goes unreported</param>
        /// <param name="importType">profile or preset</param>
        /// <returns>the loaded profile, or null</returns>
        public static IRenroTorDeviceProfileXML ImportFromPath(string path, bool copyToDefaultDirectory, bool triggerEvent, bool silent, XmlImportExportType importType)
        {
            if (!File.Exists(path))
            {
                if (!silent)
                {
                    ErrorInformer.AddErrorMessage("XMLImportExportService - file not found: " + path);
                }
                return null;
            }

            IRenroTorDeviceProfileXML profile;
            SimDeviceType deviceType;
            try
            {
                var profileType = GetProfileTypeOfFile(path);
                if (profileType == null)
                {
                    if (!silent)
                    {
                        ErrorInformer.AddErrorMessage("XMLImportExportService - not a profile file: " + path);
                    }
                    return null;
                }

                deviceType = ProfileTypes.First(x => x.Value == profileType).Key;
                var serializer = new XmlSerializer(profileType);
                using (var reader = XmlReader.Create(path))
                {
                    profile = (IRenroTorDeviceProfileXML)serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                if (!silent)
                {
                    ErrorInformer.AddException(e);
                }
                return null;
            }

            if (copyToDefaultDirectory)
            {
                var copyPath = GetDefaultDirectoryForDeviceType(deviceType) + "\\" + Path.GetFileName(path);
                if (!string.Equals(Path.GetFullPath(copyPath), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(path, copyPath, true);
                }
                path = copyPath;
            }

            AddProfileToManager(profile, path, triggerEvent);
            return profile;
        }

        /// <summary>
        /// The profile class whose xml root element the file starts with, or null
        /// </summary>
        private static Type GetProfileTypeOfFile(string path)
        {
            using (var reader = XmlReader.Create(path))
            {
                reader.MoveToContent();
                return ProfileTypes.Values.FirstOrDefault(type =>
                    type.GetCustomAttribute<XmlRootAttribute>()?.ElementName == reader.LocalName);
            }
        }

        /// <summary>
        /// Pedal profiles have no profile manager, so they are only loaded.
        /// </summary>
        private static void AddProfileToManager(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent)
        {
            switch (profile)
            {
                case RenroTorSteeringWheelProfileXML steeringWheelProfile:
                    SteeringWheelProfileManager.AddProfile(steeringWheelProfile, path, triggerEvent);
                    break;
                case WheelbaseProfileXML wheelbaseProfile:
                    WheelbaseProfileManager.AddProfile(wheelbaseProfile, path, triggerEvent);
                    break;
            }
        }

        #endregion
    }
}
