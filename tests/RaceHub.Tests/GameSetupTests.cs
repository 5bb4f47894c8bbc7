using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Assets.Race_Hub_Scripts.MelteNo;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Tools;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using Hardware.Hid;
using QuavaVex.MelteNo.Manager;
using QuavaVex.Services.SoftwareUpdate;
using SFB;
using TMPro;
using UnityEngine.StandIn;
using Xunit;

// Setting a game up from the settings panel's Games page (ports, plugins, folders, the device list patch, guides), and the rules under it:
// the connection state's time-outs, the INI files, the port checks and the plugin checks.
public class GameSetupTests : IDisposable
{
    const string Games = "Canvas/ContentPanel/Settings/Pages/Games";
    const string F1_22 = Games + "/Detected/GameSettingItem F1 2022";
    static string UserData => SoftwareUpdateService.GetWinUserDataPath();

    readonly string folder = Path.Combine(Path.GetTempPath(), "racehub-game-" + Guid.NewGuid().ToString("N"));
    readonly List<Sim_ID> chosenFolders = new List<Sim_ID>();
    readonly int f1Port;
    readonly List<UDPForwarding> f1Forwardings;
    /// <summary>
    /// Field initialisers run before the constructor body, so this list holds only the INI files
    /// missing before the app starts. Dispose deletes just those and leaves the user's existing
    /// files. File.Delete does not throw for a file that is already gone.
    /// </summary>
    readonly string[] newFiles = new[] { "UDP_Config\\UDP_Receive.ini", "UDP_Config\\F1_2022.ini", "SimInstallPaths.ini" }
        .Select(file => UserData + file).Where(file => !File.Exists(file)).ToArray();

    public GameSetupTests()
    {
        AppStart.StartApp();
        Directory.CreateDirectory(folder);
        // The user's port and forwardings are read before any test changes them, so Dispose can
        // put them back.
        f1Port = GlobalData.GetUDPinfo(Sim_ID.F1_2022).UDP_Port;
        f1Forwardings = GlobalData.GetUDPForwardingList(Sim_ID.F1_2022);
    }

    // Puts back the user's ports and forwardings and the folders the test chose; deletes the files it made.
    public void Dispose()
    {
        // Forwardings go first: a receive port that equals a forwarding's port is refused as
        // UsedForForwarding, so restoring the port before clearing them could fail.
        foreach (UDPForwarding forwarding in GlobalData.GetUDPForwardingList(Sim_ID.F1_2022)) GlobalData.RemoveUDPForwarding(Sim_ID.F1_2022, forwarding);
        GlobalData.SetUDPReceivePort(Sim_ID.F1_2022, f1Port);
        // Re-added only after the port is back, so a forwarding added by a test does not survive.
        foreach (UDPForwarding forwarding in f1Forwardings) GlobalData.AddUDPForwarding(Sim_ID.F1_2022, forwarding);
        foreach (Sim_ID sim in chosenFolders) GlobalData.RemoveSimInstallationPath(sim);
        Directory.Delete(folder, true);
        foreach (string file in newFiles) File.Delete(file);
    }

    void ChooseFolder(Sim_ID sim, bool pluginGame)
    {
        // Listed before the assert, so Dispose clears the path even when the assert fails.
        chosenFolders.Add(sim);
        // On success the path comes back with a trailing backslash. A refused folder gives null or
        // empty.
        Assert.Equal(folder + "\\", GlobalData.SetSimInstallationPath(sim, folder, pluginGame));
    }

    static void OpenGames()
    {
        AppStart.StartApp();
        Host.Execute("click Canvas/LeftPanel/Settings");
        Host.RunFrames(3);
    }

    static string Dialog()
    {
        Host.RunFrames(2);
        string text = Host.FindPath("Canvas/Dialogs/Confirmation(Clone)/Box/Title").GetComponent<UnityEngine.UI.Text>().text + ": "
            + Host.FindPath("Canvas/Dialogs/Confirmation(Clone)/Box/Text").GetComponent<UnityEngine.UI.Text>().text;
        // Return closes the confirmation, so the next Dialog call reads the next clone and not
        // this one.
        Host.Execute("key Return");
        Host.RunFrames(2);
        return text;
    }

    static string SavePorts(string portIn, string portOut)
    {
        Host.Execute($"set {F1_22}/PortSetup/PortIn {portIn}");
        Host.Execute($"set {F1_22}/PortSetup/PortOut {portOut}");
        Host.Execute($"click {F1_22}/PortSetup/Save");
        return Dialog();
    }

    [Fact]
    public void SavedPortsAreWrittenAndTheGamesDataGoesOnToTheForwardingPortAndABadPortIsRefused()
    {
        ChooseFolder(Sim_ID.F1_2022, false);
        OpenGames();

        // The in port is written to UDP_Receive.ini and the out port, a forwarding, to
        // F1_2022.ini.
        Assert.Equal("Ports saved: Saved", SavePorts("20746", "20747"));
        Assert.Contains("port = 20746", File.ReadAllText(UserData + "UDP_Config\\UDP_Receive.ini"));
        Assert.Contains("port = 20747", File.ReadAllText(UserData + "UDP_Config\\F1_2022.ini"));
        // The in and out ports swap.
        Assert.Equal("Ports saved: Saved", SavePorts("20747", "20746"));
        // In and out may not be equal.
        Assert.Equal("Forwarding port not saved: The port is already in use", SavePorts("20747", "20747"));
        // Port 80 is under 1024, so the field keeps its last valid value.
        Host.Execute($"set {F1_22}/PortSetup/PortIn 80");
        Assert.Equal("20747", Host.FindPath(F1_22 + "/PortSetup/PortIn").GetComponent<TMP_InputField>().text);

        SavePorts("20747", "20746");
        // Bound before the game starts, so the first forwarded datagram has a listener.
        using (var forwarded = new UdpClient(new IPEndPoint(IPAddress.Loopback, 20746)))
        {
            // With no forward, Receive throws after 10 s instead of hanging the test.
            forwarded.Client.ReceiveTimeout = 10000;
            // The game sends to the in port, 20747; the app must pass its data on to 20746.
            Process game = GameSettingsTests.Game("F1_22", "--port", "20747");
            try
            {
                IPEndPoint from = null;
                byte[] datagram = forwarded.Receive(ref from);
                // The game's first two bytes, read as UInt16, are 2022, so the datagram is the
                // game's own data passed on.
                Assert.Equal(2022, BitConverter.ToUInt16(datagram, 0));
            }
            finally
            {
                game.Kill();
                // The process must be gone before the app is expected to see no game running.
                game.WaitForExit();
            }
        }
        Assert.True(Host.RunUntil(() => GlobalData.SimRunning == Sim_ID.None, 5f));
    }

    [Fact]
    public void APluginGamesFolderIsChosenAndItsPluginInstalledAndUninstalledWithItsCheckIcon()
    {
        // An empty AMS.exe is enough for the folder to count as the game's.
        File.WriteAllText(Path.Combine(folder, "AMS.exe"), "");
        string plugins = Path.Combine(SoftwareUpdateService.GetCommonDataPath().Replace('\\', '/'), "Plugins");
        // Only a plugins folder this test created is deleted afterwards.
        bool shipped = File.Exists(Path.Combine(plugins, "RaceHub_rFactor_SMF_x86.dll"));
        Directory.CreateDirectory(plugins);
        // An empty source DLL is enough; Install copies it into the game's Plugins folder.
        File.WriteAllText(Path.Combine(plugins, "RaceHub_rFactor_SMF_x86.dll"), "");
        chosenFolders.Add(Sim_ID.AMS);
        string installed = Path.Combine(folder, "Plugins", "RaceHub_rFactor_SMF_x86.dll");
        try
        {
            OpenGames();
            // Queued before the click, since the click opens the folder picker.
            StandaloneFileBrowser.QueueAnswer(folder);
            Host.Execute($"click {Games}/NotDetected/GameSettingItem Automobilista/Add");
            Assert.Equal("Folder saved: The game's folder is saved.", Dialog());

            Host.Execute($"click {Games}/Detected/GameSettingItem Automobilista/PluginSetup/Install");
            Assert.Equal("Plugin installed: The plugin is installed", Dialog());
            Assert.True(File.Exists(installed));
            Assert.True(Host.FindPath($"{Games}/Detected/GameSettingItem Automobilista/Check").activeInHierarchy);
            Host.Execute($"click {Games}/Detected/GameSettingItem Automobilista/PluginSetup/Uninstall");
            Assert.Equal("Plugin removed: The plugin is removed", Dialog());
            Assert.False(File.Exists(installed));
            Assert.False(Host.FindPath($"{Games}/Detected/GameSettingItem Automobilista/Check").activeInHierarchy);
        }
        finally
        {
            if (!shipped) Directory.Delete(plugins, true);
        }
    }

    [Fact]
    public void AGameWithoutPluginIsAddedByHandKeptOverARestartAndRemoved()
    {
        // Such a game's folder is the drive c:\, under Mono a folder of that name in the working directory, made as the README
        // says (Mono cannot delete it again: it stays).
        Directory.CreateDirectory("c:\\");
        chosenFolders.Add(Sim_ID.AC);
        OpenGames();
        Host.Execute($"click {Games}/NotDetected/GameSettingItem Assetto Corsa/Add");
        // OpenGames starts the app again, so the Detected entry must come from the saved paths.
        OpenGames();
        Assert.True(Host.FindPath($"{Games}/Detected/GameSettingItem Assetto Corsa/Remove").activeInHierarchy);
        Host.Execute($"click {Games}/Detected/GameSettingItem Assetto Corsa/Remove");
        Host.RunFrames(2);
        Assert.True(Host.FindPath($"{Games}/NotDetected/GameSettingItem Assetto Corsa/Add").activeInHierarchy);
    }

    [Fact]
    public void ACodemastersGamesDeviceListIsPatchedForTheWheelbaseAndKeptInABakCopy()
    {
        const string Dr2 = Games + "/Detected/GameSettingItem DiRT Rally 2.0";
        string defines = Path.Combine(folder, "input", "devices", "device_defines.xml");
        // A device id is {PID VID-0000-0000-0000-504944564944}; this entry stands for another
        // wheelbase and must survive the patch.
        const string original = "<device_list>\n  <device id=\"{00001111-0000-0000-0000-504944564944}\" name=\"simucube2_pro\" type=\"wheel\" />\n</device_list>";
        chosenFolders.Add(Sim_ID.DR2);
        HidStack.Plug("wheelbase");
        try
        {
            // The wheelbase may take up to 20 s to initialise before the patch can use it.
            Assert.True(Host.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Any(), 20f));
            RenroTorWheelbase wheelbase = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Single();
            OpenGames();
            StandaloneFileBrowser.QueueAnswer(folder);
            Host.Execute($"click {Games}/NotDetected/GameSettingItem DiRT Rally 2.0/Add");
            Host.RunFrames(2);
            // With no device list in the game's folder the patch fails.
            Host.Execute($"click {Dr2}/Patch");
            Assert.Equal("Game not patched: The game's device list could not be patched.", Dialog());

            Directory.CreateDirectory(Path.GetDirectoryName(defines));
            File.WriteAllText(defines, original);
            Host.Execute($"click {Dr2}/Patch");
            Assert.Equal("Game patched: The game now knows the wheelbase.", Dialog());
            // The .bak copy holds the file exactly as it was before the patch.
            Assert.Equal(original, File.ReadAllText(defines + ".bak"));
            Match usb = Regex.Match(wheelbase.GetDeviceUSBPath(), "vid_(....)&pid_(....)");
            // For example, "vid_1234&pid_abcd" gives "{ABCD1234-0000-0000-0000-504944564944}": PID
            // before VID, upper case.
            string id = $"{{{usb.Groups[2].Value}{usb.Groups[1].Value}-0000-0000-0000-504944564944}}".ToUpper();
            XElement added = XDocument.Load(defines).Root.Elements().Single(device => (string)device.Attribute("id") == id);
            Assert.Equal("Calvelin " + wheelbase.GetDeviceName(), (string)added.Attribute("name"));
            Assert.Equal("wheel", (string)added.Attribute("type"));
            // Patched: the button goes.
            Assert.False(Host.FindPath(Dr2 + "/Patch").activeInHierarchy);
        }
        finally
        {
            HidStack.Unplug("wheelbase");
            // Waits until no device is left, so the next test plugs into an empty list.
            Assert.True(Host.RunUntil(() => GlobalDeviceManager.ConnectedMelteNo.IsEmpty, 10f));
        }
    }

    [Fact]
    public void AGamesGuideOpensItsPdf()
    {
        ChooseFolder(Sim_ID.AMS_2, false);
        OpenGames();
        // The common data path already ends in a separator, so the file name is appended directly.
        Assert.Contains("OpenURL: " + SoftwareUpdateService.GetCommonDataPath() + "AMS_2.pdf",
            AppStart.Logged(() => Host.Execute($"click {Games}/Detected/GameSettingItem Automobilista 2/Guide")));
    }

    [Fact]
    public void TheConnectionIsPausedAndThenLostWhenTheGameFallsSilent()
    {
        string self = Process.GetCurrentProcess().ProcessName.ToLower();
        // These are statics shared by every test, so the originals are kept and restored in
        // finally.
        TimeSpan pause = GlobalData.pauseTimeOut, error = GlobalData.errorTimeOut;
        // At 0.5 s and 1.5 s, Paused should come within 2 s of silence and Lost within 3 s.
        GlobalData.pauseTimeOut = TimeSpan.FromMilliseconds(500);
        GlobalData.errorTimeOut = TimeSpan.FromMilliseconds(1500);
        // Maps this test process's own name to F1_2022, so the app sees the game as running.
        GlobalData.simProcessNames[self] = Sim_ID.F1_2022;
        try
        {
            SimConnect.Start();
            Assert.True(Host.RunUntil(() => GlobalData.ConnectionInfo == ConnectionState.Waiting, 5f));
            // Until the port is open a datagram is lost: it goes again until one has come in.
            using (var client = new UdpClient())
            {
                Assert.True(Host.RunUntil(() =>
                {
                    client.Send(new byte[24], 24, "127.0.0.1", GlobalData.GetUDPinfo(Sim_ID.F1_2022).UDP_Port);
                    return GlobalData.ConnectionInfo == ConnectionState.Connected;
                }, 5f));
            }
            Assert.True(Host.RunUntil(() => GlobalData.ConnectionInfo == ConnectionState.Paused, 2f));
            Assert.True(Host.RunUntil(() => GlobalData.ConnectionInfo == ConnectionState.Lost, 3f));
        }
        finally
        {
            // Once the name is removed no game runs, and the state must fall back to Off.
            GlobalData.simProcessNames.Remove(self);
            GlobalData.pauseTimeOut = pause;
            GlobalData.errorTimeOut = error;
        }
        Assert.True(Host.RunUntil(() => GlobalData.ConnectionInfo == ConnectionState.Off, 5f));
    }

    [Fact]
    public void PortsAreCheckedForRangeRunningGameAndForwardingAndKeptInTheIniFiles()
    {
        // Valid ports are 1024 to 65535 inclusive. Anything else, text included, gives -1.
        Assert.Equal(-1, GlobalData.PortInputValidate("1023"));
        Assert.Equal(1024, GlobalData.PortInputValidate("1024"));
        Assert.Equal(65535, GlobalData.PortInputValidate("65535"));
        Assert.Equal(-1, GlobalData.PortInputValidate("65536"));
        Assert.Equal(-1, GlobalData.PortInputValidate("port"));
        Assert.Equal(PortResult.OutOfRange, GlobalData.SetUDPReceivePort(Sim_ID.F1_2022, 80));
        // AMS does not use UDP, so it has no receive port.
        Assert.Equal(PortResult.NotUsingUDP, GlobalData.SetUDPReceivePort(Sim_ID.AMS, 20746));

        var forwarding = new UDPForwarding { IP_Str = "127.0.0.1", port = 20748, active = true, format = "2022" };
        Assert.Equal(PortResult.Success, GlobalData.AddUDPForwarding(Sim_ID.F1_2022, forwarding).result);
        // Adding the same forwarding twice is refused.
        Assert.Equal(PortResult.AlreadySet, GlobalData.AddUDPForwarding(Sim_ID.F1_2022, forwarding).result);
        Assert.Equal(PortResult.UsedForForwarding, GlobalData.SetUDPReceivePort(Sim_ID.F1_2022, 20748));
        Assert.Equal(PortResult.Success, GlobalData.SetUDPReceivePort(Sim_ID.F1_2022, 20749));
        // \r is stripped so the check holds with either line ending.
        Assert.Contains("[F1_2022]\nport = 20749", File.ReadAllText(UserData + "UDP_Config\\UDP_Receive.ini").Replace("\r", ""));

        // A forwarding section that cannot be read is dropped from the file.
        string forwardings = UserData + "UDP_Config\\F1_2022.ini";
        // "nine" is no port number, so this section cannot be read.
        File.AppendAllText(forwardings, "\n[FW_9]\nIP = 127.0.0.1\nport = nine\nactive = True\nFormat = 2022\n");
        // Only ports above 20745 are compared, so the user's own lower forwardings do not matter.
        Assert.Equal(new[] { 20748 }, GlobalData.GetUDPForwardingList(Sim_ID.F1_2022).Select(f => f.port).Where(p => p > 20745));
        Assert.DoesNotContain("FW_9", File.ReadAllText(forwardings));
    }

    [Fact]
    public void APluginGamesFolderMustHoldTheGameAndItsPluginStateFollowsThePluginFiles()
    {
        // A plugin game's folder without its exe is refused with null or empty.
        Assert.True(string.IsNullOrEmpty(GlobalData.SetSimInstallationPath(Sim_ID.rF2, folder, true)));
        Directory.CreateDirectory(Path.Combine(folder, "Bin64"));
        File.WriteAllText(Path.Combine(folder, "Bin64", "rFactor2.exe"), "");
        ChooseFolder(Sim_ID.rF2, true);
        Assert.Contains("[rF2]\npath = " + folder + "\\", File.ReadAllText(UserData + "SimInstallPaths.ini").Replace("\r", ""));
        // The folder is known but no plugin file is present, so the state is Disabled.
        Assert.Equal(is_enabled.Disabled, GlobalData.GetEnabledState(Sim_ID.rF2));

        Directory.CreateDirectory(Path.Combine(folder, "Bin64", "Plugins"));
        File.WriteAllText(Path.Combine(folder, "Bin64", "Plugins", "RaceHub_rF2_SMM_x64.dll"), "");
        // The state is read from the plugin file on disk, not stored.
        Assert.Equal(is_enabled.Enabled, GlobalData.GetEnabledState(Sim_ID.rF2));
        // Disabling deletes the plugin file.
        Assert.Equal(is_enabled.Disabled, GlobalData.SetEnabledState(Sim_ID.rF2, false));
        Assert.False(File.Exists(Path.Combine(folder, "Bin64", "Plugins", "RaceHub_rF2_SMM_x64.dll")));

        GlobalData.RemoveSimInstallationPath(Sim_ID.rF2);
        // With no folder the state cannot be known.
        Assert.Equal(is_enabled.Unknown, GlobalData.GetEnabledState(Sim_ID.rF2));
    }
}
