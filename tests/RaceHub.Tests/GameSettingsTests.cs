using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Tools;
using Hardware.Hid;
using Microsoft.Win32;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using RaceHub.Start;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The games as a user meets them: the program starts as the start does, the settings panel's Games page is open, and
// the stand-in game (stubs/F1Game) runs as its own process, named as the game's.
public class GameSettingsTests
{
    const string Games = "Canvas/ContentPanel/Settings/Pages/Games";
    const string F1_22 = Games + "/Detected/GameSettingItem F1 2022";
    /// <summary>
    /// Five levels up from the test output folder is the folder that holds stubs.
    /// </summary>
    static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/F1Game/bin"));
    /// <summary>
    /// Ends in a backslash so that a game's display name can be appended as the subkey.
    /// </summary>
    static readonly string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

    static string Text(string path) => Host.FindPath(path)?.GetComponent<TMP_Text>()?.text;

    static bool Shown(string path) => Host.FindPath(path)?.activeInHierarchy == true;

    static string Input(string path) => Host.FindPath(path).GetComponent<TMP_InputField>().text;

    static string DialogText() => Host.FindPath("Canvas/Dialogs/Confirmation(Clone)/Box/Text").GetComponent<UnityEngine.UI.Text>().text;

    static void OpenGames()
    {
        AppStart.StartApp();
        Host.Execute("click Canvas/LeftPanel/Settings");
        Host.RunFrames(3);
    }

    // The stand-in game under the runtime copy named as the game's process, or --install.
    internal static Process Game(string name, params string[] args)
    {
        var start = new ProcessStartInfo(Path.Combine(Bin, name), "\"" + Path.Combine(Bin, name + ".exe") + "\" " + string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        return Process.Start(start);
    }

    static Process RunGame(Sim_ID sim, string name, params string[] args)
        => Game(name, new[] { "--port", GlobalData.GetUDPinfo(sim).UDP_Port.ToString() }.Concat(args).ToArray());

    static void Stop(Process game)
    {
        // The program must notice within 5 s that no game runs, so the next test starts without
        // one.
        if (!game.HasExited) game.Kill();
        game.WaitForExit();
        Assert.True(Host.RunUntil(() => GlobalData.SimRunning == Sim_ID.None, 5f));
    }

    [Fact]
    public void TheRunningGameIsShownDetectedAndConnectedAndNoGameOnceItStops()
    {
        OpenGames();
        Process game = RunGame(Sim_ID.F1_2022, "F1_22");
        try
        {
            // Detection and connection can take several seconds, so up to 10 are allowed.
            Assert.True(Host.RunUntil(() => Text(Games + "/GameDetected") == "F1 2022 detected | status: connected", 10f));
            Assert.Equal("The wheel's lights follow the game.", Text(Games + "/WheelInfo"));
        }
        finally
        {
            Stop(game);
        }
        Assert.True(Host.RunUntil(() => Text(Games + "/GameDetected") == "", 2f));
        Assert.Equal("No game running.", Text(Games + "/WheelInfo"));
    }

    [Theory]
    [InlineData(Sim_ID.F1_2021, "F1_2021_dx12")]
    [InlineData(Sim_ID.F1_2022, "F1_22")]
    public void TheWheelsRevsAndFlagLedsFollowTheGame(Sim_ID sim, string process)
    {
        AppStart.StartApp();
        HidStack.Plug(new SimulatedSteeringWheel());
        Process game = null;
        try
        {
            // The simulated wheel must be found and initialised before a rule can be added to its
            // LED service.
            Assert.True(Host.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Any(w => w.initialized), 20f));
            RenroTorSteeringWheel wheel = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Single();
            // A yellow-flag rule on every flag LED, as the flag lights page adds it.
            wheel.ledControlService.AddFlagLedGroupPriorityHandler(new SteeringWheelFlagLedGroupPriorityHandler<FIA_Flags>(FIA_Flags.YellowFlag, 0, 0,
                new LedColor(new Color(1f, 1f, 0f)), false, Enumerable.Repeat(true, 6).ToArray(), 100, new LedColor()));

            game = RunGame(sim, process, "--rpm", "11000", "--max-rpm", "12000", "--flag", "yellow");
            // The pattern needs a nonzero RPM line, then all six flag LEDs lit on some later line.
            Assert.True(Host.RunUntil(() => Regex.IsMatch(Host.Execute("wheel"), @"RPM [1-9]\d*;[^\n]*\n(.*\n)*flag group: flags 111111"), 20f));
        }
        finally
        {
            if (game != null) Stop(game);
            // Unplugging in finally keeps the wheel out of later tests, and the manager must drop
            // it within 10 s.
            HidStack.Unplug("wheel");
            Assert.True(Host.RunUntil(() => GlobalDeviceManager.ConnectedMelteNo.IsEmpty, 10f));
        }
    }

    [Fact]
    public void InstalledGamesAreListedApartFromTheOthersWithTheirStateIcons()
    {
        // The stand-in's --install writes what the game's installer leaves; the detection reads it.
        Game("F1_2021_dx12", "--install").WaitForExit();
        try
        {
            var found = Assets.Race_Hub_Scripts.Services.SimData.Tools.InstallationCheck.FindGames(
                new System.Collections.Generic.Dictionary<Sim_ID, string> { { Sim_ID.F1_2021, "F1 2021" }, { Sim_ID.ACC, "Assetto Corsa Competizione" } });
            // The install path found is Bin with a trailing backslash, as --install wrote it.
            Assert.Equal(Bin + "\\", found[Sim_ID.F1_2021].Install_Path);
            Assert.False(found.ContainsKey(Sim_ID.ACC));
        }
        finally
        {
            // With false, a key that is already gone raises no error.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "F1 2021", false);
        }

        OpenGames();
        int supported = GlobalData.GetSimDisplayNamesDictionary().Count;
        var detected = Host.FindPath(Games + "/Detected").transform.Cast<Transform>().Select(t => t.GetComponent<GameSettingItemHandler>().game.simID).ToList();
        var notDetected = Host.FindPath(Games + "/NotDetected").transform.Cast<Transform>().Select(t => t.GetComponent<GameSettingItemHandler>().game.simID).ToList();
        // Every supported game lands in exactly one of the two lists, chosen by its install state.
        Assert.Equal(supported, detected.Count + notDetected.Count);
        Assert.All(detected, sim => Assert.True(GlobalData.IsInstalled(sim)));
        Assert.All(notDetected, sim => Assert.False(GlobalData.IsInstalled(sim)));
        Assert.DoesNotContain(new[] { "Check", "CheckGray", "Unknown", "Info" }, icon => Shown(Games + "/NotDetected/GameSettingItem Assetto Corsa Competizione/" + icon));
        Assert.True(Shown(Games + "/NotDetected/GameSettingItem Assetto Corsa Competizione/Add"));
    }

    // Forza Motorsport 7 from the store is found in the store apps' activation data, however many of its entries name the
    // game; a Windows without that data (the start's empty key here) is searched all the same.
    [Fact]
    public void TheStoreAppsActivationDataFindsForzaOnceAndItsAbsenceStopsNoSearch()
    {
        const string ActivationKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\AppModel\StateRepository\Cache\Activation\Data";
        Func<Dictionary<Sim_ID, InstallationInfo>> find = () => InstallationCheck.FindGames(new Dictionary<Sim_ID, string> { { Sim_ID.FMS_7, "Forza Motorsport 7" } });
        try
        {
            foreach (string entry in new[] { "App1", "App2" })
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ActivationKey + "\\" + entry)) key.SetValue("Executable", "ForzaMotorsport7.exe");
            }
            Assert.True(find()[Sim_ID.FMS_7].isInstalled);

            // Without the activation key the search still runs, and Forza is simply not found.
            Registry.LocalMachine.DeleteSubKeyTree(ActivationKey);
            Assert.False(find().ContainsKey(Sim_ID.FMS_7));
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(ActivationKey, false);
            // This restores the keys the program's start creates, including the empty activation
            // key.
            Program.CreateRegistryKeys();
        }
    }
}
