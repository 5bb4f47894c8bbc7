using System;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;

namespace ServicesAndManagers.ProfileManagers
{
    /// <summary>
    /// Hands imported wheelbase presets on. The wheelbase panel takes each new preset from
    /// profileAddedEvent.
    /// </summary>
    public static class WheelbaseProfileManager
    {
        public static event EventHandler<WheelbaseProfileXML> profileAddedEvent;

        public static void AddProfile(WheelbaseProfileXML profile, string path, bool triggerEvent = true)
        {
            // Validated before it is handed on, so presets have already passed ValidateValues.
            profile.ValidateValues(path);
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
