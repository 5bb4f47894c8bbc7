using System.Reflection;
using Assets.Race_Hub_Scripts.Services.SimData;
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
        // As the start does, before anything reads GlobalData (whose type initializer reads the installed programs).
        Program.CreateRegistryKeys();
        // A new program: the handlers the last one's devices left on the telemetry's static events go with it.
        foreach (string name in new[] { nameof(GlobalData.SimRunningChangedEvent), nameof(GlobalData.ConnectionStateChangedEvent) })
            typeof(GlobalData).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Host.Reset();
        Program.RegisterScenes();
        Host.LoadScene(BootScene.Name);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == MainScene.Name, 5f));
        Host.RunFrames(2);
    }
}
