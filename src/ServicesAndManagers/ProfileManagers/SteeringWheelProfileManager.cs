/*
 * Holds the steering-wheel profiles loaded as XML, each keyed by guid together with the file path
 * it belongs to, in one scene-wide instance that the static methods reach through _instance. With
 * auto import on, Start asks the import service for every profile in the device directory;
 * otherwise a wheel's default profile file is imported when it is requested. Defaults come from
 * serialized containers matched by wheel identifier, and a default not yet registered is exported
 * to disk and then added. Saving writes a stored profile back to its recorded path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using UnityEngine;

namespace ServicesAndManagers.ProfileManagers
{
    public class SteeringWheelProfileManager : MonoBehaviour, IDeviceProfileManager
    {
        [SerializeField]
        private bool _autoImport = false;

        [SerializeField]
        private SteeringWheelDefaultProfileXmlContainer[] _defaultProfiles;

        public bool AutoImport { get => _autoImport; }

        public bool AutoImportComplete { get; private set; }

        public static readonly System.Guid DefaultProfileGuid;
        public static readonly string DefaultProfileFileName;

        /// <summary>
        /// A concurrent dictionary in which adding a guid that is already present replaces its
        /// container, so the last profile added with that guid wins.
        /// </summary>
        private ConcurrentDictionary<Guid, DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>> _profiles = new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>>();

        /// <summary>
        /// DefaultProfileGuid comes from TryParse of a fixed string and would be Guid.Empty if the
        /// string did not parse.
        /// </summary>
        static SteeringWheelProfileManager()
        {
            DefaultProfileFileName = "Default Steering Wheel Profile.xml";
            System.Guid.TryParse("1337c420-1337-1337-1337-a1337b69f420", out Guid id);
            SteeringWheelProfileManager.DefaultProfileGuid = id;
        }

        public static event EventHandler<RenroTorSteeringWheelProfileXML> profileAddedEvent;

        public static SteeringWheelProfileManager Instance { get => _instance; }
        private static SteeringWheelProfileManager _instance;

        private void SingletonInstanceCheck()
        {
            // A later duplicate destroys its whole GameObject, and the first instance stays as
            // _instance.
            if ((_instance != null) && (_instance != this))
            {
                Destroy(this.gameObject);
                return;
            }
            _instance = this;
        }

        private void Awake()
        {
            SingletonInstanceCheck();
        }

        private void Start()
        {
            // AutoImportComplete is set only after the import call returns, and it stays false
            // when auto import is off.
            if (_autoImport)
            {

                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(QuavaVex.MelteNo.SimDeviceType.SteeringWheel,
                Race_Hub_Scripts.MelteNo.XML.XmlImportExportType.Profile);
                AutoImportComplete = true;
            }
        }

        public RenroTorSteeringWheelProfileXML GetDefaultProfileForSteeringWheel(RenroTorSteeringWheel steeringWheel)
        {
            // Finds the serialized default by wheel identifier; without auto import, that
            // default's file is read from the device's default directory before the lookup.
            var defaultProfile = _defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(steeringWheel.GetSteeringWheelIdentifier()));
            if (defaultProfile == null)
            {
                Debug.LogError("No default profile found for steering wheel with identifier:" + steeringWheel.GetSteeringWheelIdentifier());
                return null;
            }

            if (!_autoImport)
            {
                XMLImportExportService.ImportFromPath(
                    XMLImportExportService.GetDefaultDirectoryForDeviceType(QuavaVex.MelteNo.SimDeviceType.SteeringWheel) +
                    "\\" + defaultProfile.GetDefaultFileName(steeringWheel),
                    false, false, true, Race_Hub_Scripts.MelteNo.XML.XmlImportExportType.Profile
                );
            }

            // Thanks to the short-circuit, the helper runs only when the guid is missing. Null
            // means no matching default or a failed export.
            if (!_instance._profiles.ContainsKey(defaultProfile.Guid) && !CreateDefaultProfileIfMissing(steeringWheel))
            {
                return null;
            }
            return _instance._profiles[defaultProfile.Guid].ProfileXML;
        }

        private bool CreateDefaultProfileIfMissing(RenroTorSteeringWheel steeringWheel)
        {
            var defaultProfile = _defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(steeringWheel.GetSteeringWheelIdentifier()));
            if (defaultProfile == null)
            {
                Debug.LogError("No default profile found for steering wheel with identifier:" + steeringWheel.GetSteeringWheelIdentifier());
                return false;
            }

            if (_instance._profiles.ContainsKey(defaultProfile.Guid))
            {
                return false;
            }

            // The container records this path, so later saves of the default profile write to this
            // file.
            var path = XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(QuavaVex.MelteNo.SimDeviceType.SteeringWheel) +
                "\\" + defaultProfile.GetDefaultFileName(steeringWheel);

            if (XMLImportExportService.ExportXmlToPath(
                defaultProfile.ProfileXML,
                path,
                true, Race_Hub_Scripts.MelteNo.XML.XmlImportExportType.Profile))
            {
                var xmlContainer = new DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>(defaultProfile.ProfileXML, path);
                // Registered only after the export succeeds; a failed export leaves the dictionary
                // unchanged and returns false.
                _instance._profiles.AddOrUpdate(xmlContainer.ProfileXML.guid, xmlContainer, (Guid guid, DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML> existingContainer) =>
                {
                    return xmlContainer;
                });
            }
            else
            {
                Debug.LogError("Unable to export default profile for wheel with identifier:" + steeringWheel.GetSteeringWheelIdentifier());
                return false;
            }
            return true;
        }

        public void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            // Exact type match; subclasses of RenroTorSteeringWheelProfileXML are ignored.
            if (profile.GetType() != typeof(RenroTorSteeringWheelProfileXML))
            {
                return;
            }
            AddProfile((RenroTorSteeringWheelProfileXML)profile, path, triggerEvent);
        }

        public static void AddProfile(RenroTorSteeringWheelProfileXML profile, string path, bool triggerEvent = true)
        {
            // Validation runs before registration, with the path passed along; the event carries
            // the stored container's profile unless triggerEvent is false.
            profile.ValidateValues(path);
            var profileContainer = _instance._profiles.AddOrUpdate(
            profile.guid,
            new DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>(profile, path)
            , (Guid guid, DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML> container) =>
            {
                container = new DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>(profile, path);
                return container;
            });
            if (triggerEvent && profileContainer != null)
            {
                OnProfileAddedEvent(profileContainer.ProfileXML);
            }
        }

        public void SaveProfile(Guid profileId)
        {
            SaveProfileStatic(profileId);
        }

        public static void SaveProfileStatic(Guid profileId)
        {
            // An unknown guid is reported together with the current stack trace, and nothing is
            // written.
            if (!_instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace(
                    string.Format("No profile with guid: {0}, was found", profileId),
                    Environment.StackTrace);
                return;
            }

            var container = _instance._profiles[profileId];
            XMLImportExportService.ExportXmlToPath(container.ProfileXML, container.ProfilePath, true, Race_Hub_Scripts.MelteNo.XML.XmlImportExportType.Profile);
        }

        public static void SetSettingsToProfileAndSave(Guid profileId, RenroTorSteeringWheel steeringWheel)
        {
            if (!_instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace(
                    string.Format("No profile with guid: {0}, was found", profileId),
                    Environment.StackTrace);
                return;
            }
            // Copies the wheel's current settings into the stored profile object before writing it
            // to its path.
            _instance._profiles[profileId].ProfileXML.SetSettingsFromSteeringWheel(steeringWheel);
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Returns Guid.Empty, after logging, when no default matches the wheel.
        /// </summary>
        public static Guid GetGuidForDefaultProfile(RenroTorSteeringWheel steeringWheel)
        {
            var defaultProfile = GetDefaultProfile(steeringWheel);

            if (defaultProfile == null)
            {
                Debug.LogError("No default profile found for steering wheel with identifier:" + steeringWheel.GetSteeringWheelIdentifier());
                return Guid.Empty;
            }

            return defaultProfile.Guid;
        }

        private static SteeringWheelDefaultProfileXmlContainer GetDefaultProfile(RenroTorSteeringWheel steeringWheel)
        {
            return _instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(steeringWheel.GetSteeringWheelIdentifier()));
        }

        public IRenroTorDeviceProfileXML GetProfileGeneric(Guid guid)
        {
            return GetProfile(guid);
        }

        /// <summary>
        /// Indexes the dictionary directly, so an unknown guid throws KeyNotFoundException rather
        /// than returning null.
        /// </summary>
        public static RenroTorSteeringWheelProfileXML GetProfile(Guid key)
        {
            return _instance._profiles[key].ProfileXML;
        }

        public IEnumerable<IRenroTorDeviceProfileXML> GetAllProfilesGeneric()
        {
            return GetAllProfiles();
        }

        public static IEnumerable<RenroTorSteeringWheelProfileXML> GetAllProfiles()
        {
            return _instance._profiles.Values.Select(item => item.ProfileXML);
        }

        public static int GetNumberOfProfiles()
        {
            return _instance._profiles.Count;
        }

        /// <summary>
        /// Raised with a null sender because the event is static.
        /// </summary>
        private static void OnProfileAddedEvent(RenroTorSteeringWheelProfileXML e)
        {
            profileAddedEvent?.Invoke(null, e);
        }
    }
}
