// The main scene's shell: left panel, content panels, dialogs, drop-downs, colours, overlay.
namespace RaceHub.Start.Scenes
{
    public static class ShellObjects
    {
        public static void Build()
        {
        }
    }
}
