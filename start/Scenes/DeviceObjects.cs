// The main scene's device holders: the objects the device layer needs awake before a device is found.
namespace RaceHub.Start.Scenes
{
    public static class DeviceObjects
    {
        public static void Build()
        {
        }
    }
}
