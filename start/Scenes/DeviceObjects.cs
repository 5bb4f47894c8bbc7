// The main scene's device holders: the objects the device layer needs awake before a device is found.
using QuavaVex.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using Race_Hub_Scripts.Utils;
using RaceHub.Start.Scenes.Shell;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;

namespace RaceHub.Start.Scenes
{
    public static class DeviceObjects
    {
        public static void Build()
        {
            // A wheel starts its gamepad readers only while the player runs.
            new GameObject("DebugManager").AddComponent<DebugManager>();

            // A wheel's initialization applies its model's default profile.
            var profileManager = new GameObject("SteeringWheelProfileManager").AddComponent<SteeringWheelProfileManager>();
            var forteFormula = new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, SimDeviceWheelType.Formula);
            profileManager.Set("_defaultProfiles", new[]
            {
                SteeringWheelDefaultProfileXmlContainer.Create(forteFormula, SteeringWheelProfileManager.DefaultProfileGuid),
            });
        }
    }
}
