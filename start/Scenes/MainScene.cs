// The main scene: the app's window content.
namespace RaceHub.Start.Scenes
{
    public static class MainScene
    {
        public const string Name = "Main";

        public static void Build()
        {
            // ShellObjects must run first, since the later parts look up the panels it builds by
            // ContentPanelType.
            var panels = ShellObjects.Build();
            DeviceObjects.Build();
            SteeringWheel.SteeringWheelPanel.Build(panels);
            Pedals.PedalsPanel.Build(panels);
            Games.GameSettings.Build(panels);
            Wheelbase.WheelbasePanel.Build(panels);
        }
    }
}
