using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Assets.Race_Hub_Scripts.Services.SimData;
using RaceHub.Start;
using RaceHub.Start.Scenes;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// Starts the program as start/RaceHub.exe does, without its console: boot scene, then the main scene.
public static class AppStart
{
    // The keys every Windows has, which the start creates before anything reads GlobalData: tests that use GlobalData
    // without starting the program (rules, buffers, profiles) read them too, whichever test runs first.
    [ModuleInitializer]
    internal static void CreateRegistryKeys() => Program.CreateRegistryKeys();

    public static void StartApp()
    {
        // A new program: the handlers the last one's devices left on the telemetry's static events go with it.
        foreach (string name in new[] { nameof(GlobalData.SimRunningChangedEvent), nameof(GlobalData.ConnectionStateChangedEvent) })
            typeof(GlobalData).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Host.Reset();
        Program.CreateRegistryKeys();
        Program.RegisterScenes();
        Host.LoadScene(BootScene.Name);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == MainScene.Name, 5f));
        Host.RunFrames(2);
    }

    // What the program prints (Debug.Log*, a click's exceptions) while the action runs.
    public static string Logged(Action action)
    {
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
