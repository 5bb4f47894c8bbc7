using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Race_Hub_Scripts.MelteNo;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Hardware.Hid;
using MenuHandling.DialogBoxes;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices;
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using QuavaVex.Services.SoftwareUpdate;
using SFB;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The version checks and the firmware update against the update server stand-in, with the simulated wheel, wheelbase
// and pedals plugged in as the start plugs them. The wheel's panel (its update button) is not in the scene yet: the
// tests call the wheel's UpdateFirmware, which is what that button runs once its question is answered. The wheelbase's
// update runs from its panel's Debug page, the pedals' from their panel's firmware part; the developer page's tools
// flash the wheelbase too.
public class SoftwareUpdateTests : IDisposable
{
    /// <summary>
    /// Where the wheel's image is read back from the simulated flash.
    /// </summary>
    const ulong WheelFirmwareAddress = 0x08008000;
    const string WheelImage = "firmware/Calvelin RenroTor Firmware - SteeringWheel - 1.1.0.bin";
    const string PedalFirmware = "Canvas/ContentPanel/Pedals/Firmware";
    const string WheelbaseImage = "firmware/Calvelin RenroTor Firmware - Wheelbase - 1.1.0.bin";
    const string WheelbaseFirmware = "Canvas/ContentPanel/Wheelbase/Pages/Debug";
    const string DeveloperTests = "Canvas/ContentPanel/DevPlayground/Pages/Tests";

    /// <summary>
    /// xunit builds one instance per test, so each test has its own server, disposed in Dispose.
    /// </summary>
    readonly UpdateServer server = new UpdateServer();

    public SoftwareUpdateTests()
    {
        try
        {
            AppStart.StartApp();
        }
        catch
        {
            // xunit disposes no test class whose constructor threw: its server must not outlive it.
            server.Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        // All three are unplugged in every test, including ones never plugged, so unplugging must
        // cope with an absent device.
        HidStack.Unplug("wheel");
        HidStack.Unplug("pedals");
        HidStack.Unplug("wheelbase");
        Host.DevelopmentBuild = false;
        // Waits until the manager holds no device, so the next test starts with none connected.
        Assert.True(Host.RunUntil(() => GlobalDeviceManager.InitializingMelteNo.IsEmpty && GlobalDeviceManager.ConnectedMelteNo.IsEmpty, 10f));
        server.Dispose();
        // The notifications still queued would show in the next test.
        var queue = (ConcurrentQueue<Tuple<string, float>>)typeof(DialogBoxHandler).GetField("notificationQueue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        while (queue.TryDequeue(out _)) { }
    }

    static RenroTorSteeringWheel PlugWheel()
    {
        HidStack.Plug(new SimulatedSteeringWheel());
        return Back<RenroTorSteeringWheel>(null);
    }

    // The device connected and initialised, other than the one given.
    static T Back<T>(T before) where T : RenroTorDevice
    {
        T device = null;
        // An updated device comes back as a new object; skipping the old one and requiring
        // initialized waits for the new one to finish starting.
        Assert.True(Host.RunUntil(() => (device = GlobalDeviceManager.GetAllDevicesOfType<T>().FirstOrDefault(d => d != before && d.initialized)) != null, 20f));
        return device;
    }

    // The device connected and initialised, other than the one given, with its panel open (on the page given).
    static T BackInItsPanel<T>(T before, string panel, string page = null) where T : RenroTorDevice
    {
        var device = Back(before);
        // The button lights only once the device is connected, and a click before that would open
        // nothing.
        Assert.True(Host.RunUntil(() => Host.FindPath("Canvas/LeftPanel/" + panel).GetComponent<Button>().interactable, 20f));
        Host.Execute("click Canvas/LeftPanel/" + panel);
        // Frames for the panel and then the page to open.
        Host.RunFrames(2);
        if (page != null)
            Host.Execute($"click Canvas/ContentPanel/{panel}/Menu/{page}");
        Host.RunFrames(2);
        return device;
    }

    static RenroTorPedal PedalsBackInTheirPanel(RenroTorPedal before) => BackInItsPanel(before, "Pedals");

    static RenroTorWheelbase WheelbaseBackInItsPanel(RenroTorWheelbase before) => BackInItsPanel(before, "Wheelbase", "Debug");

    static bool UpdateButtonLit => Host.FindPath(PedalFirmware + "/Update").GetComponent<Button>().interactable;

    static bool WheelbaseUpdateButtonLit => Host.FindPath(WheelbaseFirmware + "/UpdateFirmware").GetComponent<Button>().interactable;

    static bool Notified(string text) => Host.Execute("tree Canvas/Dialogs").Contains(text);

    static bool OverlayOn => Host.FindPath("Canvas/InputLocker/Overlay").activeSelf;

    // Clicks the update button and answers its question; the overlay is on until the update ends.
    static void UpdateFrom(string button)
    {
        Host.Execute("click " + button);
        Host.RunFrames(2);
        Host.Execute("click Canvas/Dialogs/UserAsk(Clone)/Box/Buttons/Yes");

        // The overlay must come on within 2 s, and the update must then end within 30 s.
        Assert.True(Host.RunUntil(() => OverlayOn, 2f));
        Assert.True(Host.RunUntil(() => !SoftwareUpdateService.IsUpdatingFirmware, 30f));
    }

    [Fact]
    public void TheHourlyCheckFindsTheWheelOutdatedAndSaysSo()
    {
        var wheel = PlugWheel();

        // Runs now the check the app otherwise makes every hour.
        UpdateServer.CheckForUpdates();

        Assert.Equal(UpdateState.Official, SoftwareUpdateService.softwareUpdateState);
        Assert.Equal(UpdateState.OutDated, wheel.FirmwareVersion.UpdateState);
        Assert.True(Host.RunUntil(() => Notified("New Wheel update available."), 15f));
    }

    [Fact]
    public void WithTheServerStoppedTheCheckReportsNothing()
    {
        // Neither check, before or after the plug, reaches the server, so the wheel's state stays
        // Unknown.
        server.Stop();
        UpdateServer.CheckForUpdates();
        var wheel = PlugWheel();

        UpdateServer.CheckForUpdates();

        Assert.Equal(UpdateState.Unknown, wheel.FirmwareVersion.UpdateState);
        // Gives a notification time to appear before asserting that none did.
        Host.RunFor(4f);
        Assert.False(Notified("update available"));
    }

    [Fact]
    public void UpdatingTheWheelFlashesTheImageAndBringsItBackWithTheNewVersion()
    {
        var wheel = PlugWheel();
        UpdateServer.CheckForUpdates();

        Assert.True(Host.RunUntil(() => Host.FindPath("Canvas/LeftPanel/SteeringWheel").GetComponent<Button>().interactable, 10f));
        Host.Execute("click Canvas/LeftPanel/SteeringWheel");
        Host.RunFrames(2);
        Host.Execute("click Canvas/ContentPanel/SteeringWheel/Header/Update");
        Host.RunFrames(2);
        Host.Execute("click Canvas/Dialogs/UserAsk(Clone)/Box/Buttons/Yes");

        Assert.True(Host.RunUntil(() => OverlayOn, 2f));
        var bar = Host.FindPath("Canvas/InputLocker/Overlay/LoadingBar/Fill").transform;
        var progress = new List<float>();
        // Samples the bar every frame until the update ends: it must pass through 0 and end at 1.
        Assert.True(Host.RunUntil(() => { progress.Add(bar.localScale.x); return !SoftwareUpdateService.IsUpdatingFirmware; }, 20f));
        Host.RunFrames(2);
        Assert.Contains(0f, progress);
        Assert.Equal(1f, bar.localScale.x);
        var updated = Back(wheel);
        Assert.Equal(new Version(1, 1, 0), ((VersionBasedFirmwareVersion)updated.FirmwareVersion).Version);
        Assert.Equal(UpdateState.Official, updated.FirmwareVersion.UpdateState);
        var image = File.ReadAllBytes(server.PathOf(WheelImage));
        // The flash must hold the server's image byte for byte.
        Assert.Equal(image, HidStack.Find("wheel").Flash.Read(WheelFirmwareAddress, image.Length));
        Assert.True(Host.RunUntil(() => Notified("Completed update of Forte Formula Wheel."), 20f));
        Assert.False(OverlayOn);
    }

    [Fact]
    public void AnImageMissingOnTheServerEndsTheUpdateWithAMessageAndLeavesTheWheelAsItWas()
    {
        var wheel = PlugWheel();
        UpdateServer.CheckForUpdates();
        // Deleted after the check, so an update is still offered but its download fails.
        File.Delete(server.PathOf(WheelImage));

        wheel.UpdateFirmware();

        Assert.True(Host.RunUntil(() => !SoftwareUpdateService.IsUpdatingFirmware, 10f));
        Assert.True(Host.RunUntil(() => Notified("Failed to download"), 10f));
        Host.RunFrames(2);
        Assert.False(OverlayOn);
        Assert.True(HidStack.Find("wheel").PluggedIn);
        // The same object: the wheel was never disconnected.
        Assert.Same(wheel, GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Single());
        Assert.Equal(new Version(1, 0, 0), ((VersionBasedFirmwareVersion)wheel.FirmwareVersion).Version);
    }

    [Fact]
    public void AWheelGoneDuringTheDownloadEndsTheUpdateAndReleasesTheOverlay()
    {
        // An image that takes a while to write.
        File.WriteAllText(server.PathOf(WheelImage), "1.1.0\n" + new string('x', 64 * 100));
        var wheel = PlugWheel();
        UpdateServer.CheckForUpdates();

        wheel.UpdateFirmware();
        // Unplugs once the flash already holds the start of the image, so the wheel is lost
        // mid-update.
        Assert.True(Host.RunUntil(() => HidStack.Find("wheel").Flash.ImageVersion(WheelFirmwareAddress) != null, 15f));
        HidStack.Unplug("wheel");

        Assert.True(Host.RunUntil(() => !SoftwareUpdateService.IsUpdatingFirmware, 10f));
        Assert.True(Host.RunUntil(() => Notified("Update did not succeed"), 10f));
        Host.RunFrames(2);
        Assert.False(OverlayOn);
    }

    [Fact]
    public void AnUnreadableAppVersionIsSkippedAndTheDevicesAreStillChecked()
    {
        // "1.0." does not parse as a version.
        File.WriteAllText(server.PathOf("racehub/currentswversion.txt"), "1.0.");
        var wheel = PlugWheel();

        UpdateServer.CheckForUpdates();

        Assert.Equal(UpdateState.OutDated, wheel.FirmwareVersion.UpdateState);
    }

    [Fact]
    public void TheVersionListsDecideTheUpdateStateAndTheirBadLinesAreSkipped()
    {
        // Blank lines, "\r\n" endings, a type named Gearbox and an unparsable Pedal value must all
        // be skipped without losing the valid lines.
        File.WriteAllText(server.PathOf("firmware/requiredracehubversions.txt"), "SteeringWheel=1.0.0\n\nGearbox=1.0.0\nWheelbase=2.0.0\nPedal=one\r\nDisplay=0.9.0");
        File.WriteAllText(server.PathOf("firmware/NewestFirmwareVersions.txt"), "SteeringWheel=1.1.0\r\nWheelbase=1.1.0\nPedal=1.1.0\nbroken");

        UpdateServer.CheckForUpdates();

        UpdateState StateOf(SimDeviceType type, string version) =>
            SoftwareUpdateService.CheckFirmwareVersionVsOnline(type, new VersionBasedFirmwareVersion(Version.Parse(version)));
        // Older than the newest is OutDated, equal is Official, and newer is Beta.
        Assert.Equal(UpdateState.OutDated, StateOf(SimDeviceType.SteeringWheel, "1.0.9"));
        Assert.Equal(UpdateState.Official, StateOf(SimDeviceType.SteeringWheel, "1.1.0"));
        Assert.Equal(UpdateState.Beta, StateOf(SimDeviceType.SteeringWheel, "1.2.0"));
        Assert.Equal(UpdateState.Unknown, StateOf(SimDeviceType.Wheelbase, "1.0.0")); // needs a newer app
        Assert.Equal(UpdateState.Unknown, StateOf(SimDeviceType.Pedal, "1.0.0")); // its line does not parse
        Assert.Equal(UpdateState.Unknown, StateOf(SimDeviceType.Display, "1.0.0")); // no newest version
        // The wheelbase line requires app version 2.0.0, which is newer than this app, so the app
        // is OutDated for it.
        Assert.Equal(UpdateState.OutDated, SoftwareUpdateService.GetRaceHubUpdateStateForFirmware(SimDeviceType.Wheelbase));
    }

    [Fact]
    public void DateBasedFirmwareIsComparedWithTheNextFirmwareDateByDay()
    {
        UpdateServer.CheckForUpdates(); // the server's next firmware date is 2026-01-10

        UpdateState StateOf(string built) =>
            SoftwareUpdateService.CheckFirmwareVersionSTM(DateBasedFirmwareVersion.FromSTMDateTimeMacro(built), SimDeviceType.Pedal);
        // The strings follow the C __DATE__ then __TIME__ layout, with a one-digit day padded by a
        // space. Only the day counts: the last second of the day before is OutDated, and any hour
        // on the day itself is Official.
        Assert.Equal(UpdateState.OutDated, StateOf("Jan  9 202623:59:59"));
        Assert.Equal(UpdateState.Official, StateOf("Jan 10 202608:00:00"));
        Assert.Equal(UpdateState.Beta, StateOf("Feb  1 202600:00:00"));
        Assert.Equal(UpdateState.Unknown, SoftwareUpdateService.CheckFirmwareVersionSTM(new DateBasedFirmwareVersion(DateTime.Today), SimDeviceType.Display)); // no RaceHub version required
    }

    [Fact]
    public void OutdatedPedalsAreReportedAndTheirFirmwarePanelOffersTheUpdate()
    {
        UpdateServer.CheckForUpdates();
        // EraseFlash is static, so it clears what an earlier test flashed and the pedals start
        // outdated.
        SimulatedPedals.EraseFlash();
        HidStack.Plug(new SimulatedPedals());

        PedalsBackInTheirPanel(null);

        Assert.True(Host.RunUntil(() => Notified("New Pedals update available."), 15f));
        string panel = Host.Execute("tree " + PedalFirmware);
        Assert.Contains("25.08.2021", panel);
        Assert.Contains("A firmware update is available for your pedals", panel);
        Assert.True(UpdateButtonLit);
    }

    [Fact]
    public void ThePedalsUpdateButtonFlashesBothStagesAndBringsThePedalsBackWithTheNewFirmware()
    {
        UpdateServer.CheckForUpdates();
        SimulatedPedals.EraseFlash();
        HidStack.Plug(new SimulatedPedals());
        var pedals = PedalsBackInTheirPanel(null);

        UpdateFrom(PedalFirmware + "/Update");

        // The second-stage bootloader and the pedal firmware each land at their own address.
        foreach (var (address, file) in new[] { (0x08008000UL, "stm32f103vbi_bl_2nd_stage_dfu.bin"), (0x08010000UL, "Calvelin RenroTor Firmware - Pedal.bin") })
        {
            var image = File.ReadAllBytes(server.PathOf("firmware/" + file));
            Assert.Equal(image, HidStack.Find("pedals").Flash.Read(address, image.Length));
        }
        // After flashing, the pedals come back as a new device.
        var updated = PedalsBackInTheirPanel(pedals);
        Assert.Equal(new DateTime(2026, 1, 10, 12, 0, 0), ((DateBasedFirmwareVersion)updated.FirmwareVersion).Date);
        Assert.Equal(UpdateState.Official, updated.FirmwareVersion.UpdateState);
        Assert.True(Host.RunUntil(() => Notified("Completed update of Invicta Pedals."), 20f));
        Assert.False(OverlayOn);
        string panel = Host.Execute("tree " + PedalFirmware);
        Assert.Contains("10.01.2026", panel);
        Assert.Contains("Your pedals are up to date", panel);
        Assert.False(UpdateButtonLit);
    }

    [Fact]
    public void AnOutdatedWheelbaseIsReportedAndItsPanelOffersTheUpdate()
    {
        UpdateServer.CheckForUpdates();
        HidStack.Plug(new SimulatedWheelbase());

        WheelbaseBackInItsPanel(null);

        Assert.True(Host.RunUntil(() => Notified("New Wheelbase update available."), 15f));
        string page = Host.Execute("tree " + WheelbaseFirmware);
        Assert.Contains("Wheelbase update available", page);
        Assert.Contains("Version 1.0.0", page);
        Assert.True(WheelbaseUpdateButtonLit);
    }

    [Fact]
    public void TheWheelbasesUpdateButtonFlashesTheImageAndBringsTheWheelbaseBackWithTheNewVersion()
    {
        UpdateServer.CheckForUpdates();
        HidStack.Plug(new SimulatedWheelbase());
        var wheelbase = WheelbaseBackInItsPanel(null);

        UpdateFrom(WheelbaseFirmware + "/UpdateFirmware");

        var image = File.ReadAllBytes(server.PathOf(WheelbaseImage));
        Assert.Equal(image, HidStack.Find("wheelbase").Flash.Read(0x90000000, image.Length));
        var updated = WheelbaseBackInItsPanel(wheelbase);
        Assert.Equal(new Version(1, 1, 0), ((VersionBasedFirmwareVersion)updated.FirmwareVersion).Version);
        Assert.True(Host.RunUntil(() => Notified("Completed update of Invicta Wheelbase."), 20f));
        Assert.False(OverlayOn);
        Assert.Contains("Wheelbase is up to date", Host.Execute("tree " + WheelbaseFirmware));
        Assert.False(WheelbaseUpdateButtonLit);
    }

    [Fact]
    public void TheDeveloperPageChangesTheWheelbasesHardwareIdAndFlashesAChosenImageIntoIt()
    {
        Host.DevelopmentBuild = true;
        // Started again with the flag set, since the constructor started the app without it and
        // the developer button stays unlit.
        AppStart.StartApp();
        HidStack.Plug(new SimulatedWheelbase());
        var wheelbase = BackInItsPanel<RenroTorWheelbase>(null, "DevPlayground");

        Host.Execute($"set {DeveloperTests}/WheelbaseTest/HardwareId 1"); // Forte
        Host.Execute($"click {DeveloperTests}/WheelbaseTest/SetHardwareId");
        // A new hardware id brings the wheelbase back as a new device with a new serial number.
        wheelbase = Back(wheelbase);
        Assert.Equal("D27-000123", wheelbase.SerialNumber);
        // Changing the hardware id must not count as a firmware update.
        Assert.False(SoftwareUpdateService.IsUpdatingFirmware);

        string chosen = server.PathOf("chosen.bin");
        // The first line is the version the flashed wheelbase reports back.
        File.WriteAllText(chosen, "1.2.0\nAn image chosen by hand.");
        Host.Execute("wheelbase bootloader");
        // The flash needs the wheelbase in its bootloader, seen once its DFU ids show.
        Assert.True(Host.RunUntil(() => HidStack.Find("wheelbase").DfuIds != null, 5f));
        // A chosen file that cannot be read ends the flash with its error in the log.
        Assert.Contains("FileNotFoundException", AppStart.Logged(() =>
        {
            // The next file dialog answers with a path that does not exist.
            StandaloneFileBrowser.QueueAnswer(server.PathOf("missing.bin"));
            Host.Execute($"click {DeveloperTests}/LibUsbDfuTest/FlashBin");
            Host.RunFor(2f);
        }));
        StandaloneFileBrowser.QueueAnswer(chosen);
        Host.Execute($"click {DeveloperTests}/LibUsbDfuTest/FlashBin");
        // Flashing the chosen file brings the wheelbase back with that file's version, 1.2.0.
        Assert.Equal(new Version(1, 2, 0), ((VersionBasedFirmwareVersion)Back(wheelbase).FirmwareVersion).Version);
    }
}
