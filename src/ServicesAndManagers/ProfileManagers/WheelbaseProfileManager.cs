using System;
using System.Collections.Concurrent;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;

namespace ServicesAndManagers.ProfileManagers
{
    /// <summary>
    /// Store of imported wheelbase presets keyed by guid. The wheelbase panel takes each new preset
    /// from profileAddedEvent.
    /// </summary>
    public static class WheelbaseProfileManager
    {
        /// <summary>
        /// Concurrent so presets can be added while other code reads them.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, DeviceProfileXmlContainer<WheelbaseProfileXML>> _profiles = new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<WheelbaseProfileXML>>();

        public static event EventHandler<WheelbaseProfileXML> profileAddedEvent;

        public static void AddProfile(WheelbaseProfileXML profile, string path, bool triggerEvent = true)
        {
            // Validated before storing, so stored presets have already passed ValidateValues.
            profile.ValidateValues(path);
            // An existing guid is replaced by a new container with this preset and path.
            var profileContainer = new DeviceProfileXmlContainer<WheelbaseProfileXML>(profile, path);
            _profiles.AddOrUpdate(profile.guid, profileContainer, (guid, container) => profileContainer);
            if (triggerEvent)
            {
                OnProfileAddedEvent(profile);
            }
        }

        private static void OnProfileAddedEvent(WheelbaseProfileXML e)
        {
            // Raised with a null sender because the event is static.
            profileAddedEvent?.Invoke(null, e);
        }
    }
}
