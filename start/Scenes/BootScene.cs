// The boot scene: the loading screen's BootUpUI, which sizes the window and loads the main scene.
using UnityEngine;

namespace RaceHub.Start.Scenes
{
    public static class BootScene
    {
        public const string Name = "Boot";

        public static void Build()
        {
            var bootUpUI = new GameObject("BootUpUI").AddComponent<BootUpUI>();
            bootUpUI.mainSceneName = MainScene.Name;
            bootUpUI.loadingSceneName = Name;
        }
    }
}
