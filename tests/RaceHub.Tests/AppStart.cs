using RaceHub.Start;
using RaceHub.Start.Scenes;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// Starts the program as start/RaceHub.exe does, without its console: boot scene, then the main scene.
public static class AppStart
{
    public static void StartApp()
    {
        Host.Reset();
        Program.CreateRegistryKeys();
        Program.RegisterScenes();
        Host.LoadScene(BootScene.Name);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == MainScene.Name, 5f));
        Host.RunFrames(2);
    }
}
