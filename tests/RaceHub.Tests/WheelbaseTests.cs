using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Race_Hub_Scripts.MelteNo;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Assets.Race_Hub_Scripts.Util;
using Hardware.Hid;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using QuavaVex.Services.SoftwareUpdate;
using SFB;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The wheelbase as a user drives it from the start's console: the program starts as the start does, the simulated
// wheelbase is plugged into the hardware stand-in and each change is read back from the wheelbase's own state.
public class WheelbaseTests : IDisposable
{
    const string Panel = "Canvas/ContentPanel/Wheelbase";
    const string Torque = Panel + "/Pages/Torque";
    const string Damping = Torque + "/Sliders/Advanced/Damping";
    SimulatedWheelbase device;
    RenroTorWheelbase wheelbase;

    public WheelbaseTests()
    {
        AppStart.StartApp();
        // The setting is kept in the playerprefs file under the user profile, so a value left at 1
        // by an earlier run would carry into this one.
        SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, false);
    }

    public void Dispose()
    {
        HidStack.Unplug("wheelbase");
        SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, false);
        Host.DevelopmentBuild = false;
        // The next test's Plug takes the first RenroTorWheelbase it finds, so a device still
        // initializing or connected from this test would be picked up instead.
        Assert.True(Host.RunUntil(() => GlobalDeviceManager.InitializingMelteNo.IsEmpty && GlobalDeviceManager.ConnectedMelteNo.IsEmpty, 10f));
        // The panel closes and the mediator lets go of the wheelbase, as the program does after an unplug.
        Host.RunFor(0.5f);
    }

    // Plugs the wheelbase in and opens its panel, on its own profile (the third) when asked.
    void Plug(bool ownProfile = false)
    {
        device = HidStack.Plug(new SimulatedWheelbase());
        // The assignment inside the condition keeps the wheelbase that ended the wait.
        Assert.True(Host.RunUntil(() => (wheelbase = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().FirstOrDefault()) != null, 20f));
        Run("wait 0.5", "click Canvas/LeftPanel/Wheelbase", "wait 0.5");
        if (ownProfile)
            Run("key LeftShift+DownArrow", "wait 0.3", "key LeftShift+DownArrow", "wait 0.5");
    }

    // Console lines as typed at the start; each is taken.
    static void Run(params string[] lines)
    {
        foreach (string line in lines)
            Assert.DoesNotMatch("^(error|not |nothing|unknown|no )", Host.Execute(line));
    }

    // Answers the export's file dialog and then the import's with the same file; returns what the export wrote.
    static string ExportAndImport(string exportButton, string importButton, string file)
    {
        StandaloneFileBrowser.QueueAnswer(file);
        Run("click " + exportButton);
        string written = File.ReadAllText(file);
        Import(importButton, file);
        return written;
    }

    static void Import(string button, string file)
    {
        StandaloneFileBrowser.QueueAnswer(file);
        Run("click " + button, "wait 0.5");
    }

    static string Text(string path) => Host.FindPath(path).GetComponent<TMPro.TMP_Text>().text;

    [Fact]
    public void APluggedInWheelbaseIsReportedConnectedAndItsPanelShowsItsProfilesSettingsAndWarnings()
    {
        Plug();

        Assert.Contains("Invicta Wheelbase connected", Host.Execute("tree Canvas/Dialogs"));
        // The title is a UI Text, not a TMP text, so Text() cannot read it.
        Assert.Equal("Invicta", Host.FindPath(Panel + "/Title").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("Default", Text(Panel + "/Profiles/Header/Current"));
        Assert.Equal("Low torque", Text("Canvas/LeftPanel/Wheelbase/Status"));
        Run("click " + Panel + "/Menu/Torque");
        Assert.Equal("900", Text(Torque + "/Sliders/Advanced/RotationRange/Value"));

        Run("wheelbase fault followerror on", "wait 0.6");
        Assert.Equal("Follow error", Text(Panel + "/Warnings/Warning/Box/Title"));
        Run("wheelbase fault followerror off", "wait 0.6");
        Assert.False(Host.FindPath(Panel + "/Warnings").activeSelf);
    }

    [Fact]
    public void ProfilesAreSelectedRenamedAddedMadeDefaultAndDeletedButTheReadOnlyOnesRefuseEdits()
    {
        Plug(true);
        Assert.Equal(2, device.ActiveProfile);

        Run("key F2", "wait 0.3", "set Canvas/Dialogs/EnterText(Clone)/Box/InputField Rally", "key Return", "wait 0.5");
        Assert.Equal("Rally", device.ProfileName(2));
        Run("click " + Panel + "/Profiles/Header", "click " + Panel + "/Profiles/Selector/Add", "wait 0.3",
            "set Canvas/Dialogs/EnterText(Clone)/Box/InputField Drift", "key Return", "wait 0.5");
        // A new profile is appended at index 3 and becomes active.
        Assert.Equal("Drift", device.ProfileName(3));
        Assert.Equal(3, device.ActiveProfile);
        Run("click " + Panel + "/ProfileButtons/DefaultPreset/Radio", "wait 0.3");
        Assert.Contains("default profile 3", Host.Execute("wheelbase"));

        // This deletes profile 2 (Rally). Drift moves down into index 2, leaving three profiles.
        Run("key LeftShift+UpArrow", "wait 0.3", "key LeftShift+Delete", "wait 0.5");
        Assert.Equal("Drift", device.ProfileName(2));
        Assert.StartsWith("Drift", Text(Panel + "/Profiles/Header/Current"));
        Assert.Equal(3, wheelbase.profiles.Count);

        // A further Shift+Up reaches profile 1, which is read-only. Its damping must stay 15
        // despite the 0.9 attempt.
        Run("key LeftShift+UpArrow", "wait 0.5", "click " + Panel + "/Menu/Torque");
        Assert.Contains("not interactable", Host.Execute("set " + Damping + " 0.9"));
        Assert.Contains("Mode change isn't possible with a read-only profile.", AppStart.Logged(() => Run("click " + Torque + "/Advanced/Switch")));
        Assert.Contains("rename an uneditable dropdown menu item", AppStart.Logged(() => Run("key F2", "wait 0.3")));
        Assert.Equal("GT3", Text(Panel + "/Profiles/Header/Current"));
        Assert.Equal(15, device.ProfileSetting(1, (int)WheelbaseProfileSettings.addr_damping));
    }

    [Fact]
    public void TorqueSlidersTheModeSwitchSafetySlidersHighTorqueAndNotificationsReachTheWheelbase()
    {
        Plug(true);
        Run("click " + Panel + "/Menu/Torque", "set " + Damping + " 0.3", "set " + Torque + "/Sliders/Advanced/OverallForce 1", "wait 0.5");
        Assert.Equal(30, device.ProfileSetting(2, (int)WheelbaseProfileSettings.addr_damping));
        Assert.Equal(30, device.ProfileSetting(2, (int)WheelbaseProfileSettings.addr_main_gain)); // 8 Nm of the 27 Nm at low torque

        Run("click " + Torque + "/Advanced/Switch", "wait 0.2", "click Canvas/Dialogs/UserAsk(Clone)/Box/Buttons/Yes",
            "set " + Torque + "/Sliders/Simple/Weight 0.8", "wait 0.5");
        Assert.Contains("profile 2 \"My profile\": simple", Host.Execute("wheelbase"));
        Assert.Equal(40, device.ProfileSetting(2, (int)WheelbaseProfileSettings.addr_inertia));

        Run("click " + Panel + "/Menu/Safety", "set " + Panel + "/Pages/Safety/HandsOff 0", "wait 0.2",
            "click Canvas/Dialogs/UserAsk(Clone)/Box/Buttons/Yes", "set " + Panel + "/Pages/Safety/AutomaticCentering 0.8", "wait 0.5");
        // The hands-off level lives in the low two bits of the options word, so only those bits
        // are masked out.
        Assert.Equal(0u, device.HardwareSetting((int)WheelbaseHardwareSettings.addr_simucube_options) & 3);
        Assert.Equal(80u, device.HardwareSetting((int)WheelbaseHardwareSettings.addr_desktop_spring_gain));

        Run("click " + Panel + "/Menu/Torque", "click " + Torque + "/HighTorque/Switch", "wait 0.2",
            "click Canvas/Dialogs/WarningUserAsk(Clone)/Box/CheckBox/Box", "click Canvas/Dialogs/WarningUserAsk(Clone)/Box/Buttons/Yes", "wait 0.6");
        Assert.True(device.HighTorque);
        Assert.Equal("High torque mode", Text(Panel + "/HighTorqueWarning/Box/Title"));
        // After the ticked warning, the setting is stored as 1 on disk. This is why the
        // constructor and Dispose reset it.
        Assert.Contains("WheelbaseAutoEnableHighTorque\t1", File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "RaceHub", "playerprefs")));

        Run("click " + Panel + "/Menu/Notifications", "click " + Panel + "/Pages/Notifications/DeviceStart/Switch",
            "click " + Panel + "/Pages/Notifications/TorqueClipping/Switch", "wait 0.5");
        Assert.Equal(0u, device.HardwareSetting((int)WheelbaseHardwareSettings.addr_various_settings_bits_1));
        // The hands-off bits were set to 0 above, so the word holds just the one notification
        // flag.
        Assert.Equal(4u, device.HardwareSetting((int)WheelbaseHardwareSettings.addr_simucube_options));
    }

    [Fact]
    public void SaveWritesTheFlashResetReadsItBackAndRevertRestoresTheProfile()
    {
        Plug(true);
        // Before any save, Revert restores the value the profile had on arrival, which is 10.
        Run("click " + Panel + "/Menu/Torque", "set " + Damping + " 0.6", "wait 0.3", "click " + Panel + "/ProfileButtons/Revert", "wait 0.5");
        Assert.Equal(10, device.ProfileSetting(2, (int)WheelbaseProfileSettings.addr_damping));
        Assert.Equal("10", Text(Damping + "/Value"));

        Run("set " + Damping + " 0.3", "wait 0.3", "click " + Panel + "/ProfileButtons/Save", "wait 0.5");
        Assert.False(device.Unsaved);
        Assert.Contains("flash (same as the settings)", Host.Execute("wheelbase"));
        Assert.False(Host.FindPath(Panel + "/ProfileButtons/Save").GetComponent<UnityEngine.UI.Button>().interactable);
        Run("set " + Damping + " 0.6", "wait 0.3", "click " + Panel + "/ProfileButtons/Revert", "wait 0.5");
        // After the save, Revert goes back to the saved 30, not the original 10.
        Assert.Equal(30, device.ProfileSetting(2, (int)WheelbaseProfileSettings.addr_damping));

        // Reset reads the flash back, so the unsaved 0.7 is lost and nothing is left unsaved.
        Run("set " + Torque + "/Sliders/Advanced/Inertia 0.7", "wait 0.3", "click " + Panel + "/ProfileButtons/Reset", "wait 1");
        Assert.Equal(10, device.ProfileSetting(2, (int)WheelbaseProfileSettings.addr_inertia));
        Assert.Equal("10", Text(Torque + "/Sliders/Advanced/Inertia/Value"));
        Assert.False(device.Unsaved);
    }

    [Fact]
    public void CenterCalibrationShowsTheWheelsAngleAndSetsTheCenterWhereItStands()
    {
        Plug();
        Run("wheelbase angle 90", "wait 0.3");
        // The panel shows the angle with the opposite sign to the console's.
        Assert.Contains("turned -90°", Host.Execute("tree " + Panel + "/Pages/CenterCalibration/Wheel"));

        Run("click " + Panel + "/Pages/CenterCalibration/SetCenter", "wait 0.3");
        Assert.Equal(90, device.Centre);
        Assert.DoesNotContain("turned", Host.Execute("tree " + Panel + "/Pages/CenterCalibration/Wheel"));
    }

    [Fact]
    public void TheLedIsSwitchedOffAndOnGivenAColourAndItsDefaultColour()
    {
        Plug();
        const string Led = Panel + "/Pages/LED";
        Run("click " + Panel + "/Menu/LED", "click " + Led + "/LedOn/Switch", "wait 0.3");
        Assert.Contains("LED off, colour #FF7B00", Host.Execute("wheelbase"));
        Run("click " + Led + "/LedOn/Switch", "set " + Led + "/Colour/Hue 0.5", "wait 0.3");
        // A hue of 0.5 is half way round the colour wheel, which is cyan.
        Assert.Contains("LED on, colour #00FFFF", Host.Execute("wheelbase"));

        Run("click " + Led + "/DefaultColour", "wait 0.3");
        Assert.Contains("LED on, colour #FF7B00", Host.Execute("wheelbase"));
    }

    [Fact]
    public void APresetIsExportedAndImportedAsANewProfileOrOverTheCurrentOneAndAnotherFileIsRefused()
    {
        Plug(true);
        string file = Path.Combine(Path.GetTempPath(), "wheelbase-preset-test.xml");
        Assert.Contains("<RaceHubWheelbasePreset", ExportAndImport(Panel + "/ProfileButtons/Export", Panel + "/ProfileButtons/ImportAsNew", file));
        Assert.Equal("My profile", device.ProfileName(3));
        Assert.Equal(3, device.ActiveProfile);

        // This replaces every value of 10 with 33, damping among them, and renames the profile.
        File.WriteAllText(file, File.ReadAllText(file).Replace("<Val>10</Val>", "<Val>33</Val>").Replace("My profile", "Rally"));
        Import(Panel + "/ProfileButtons/ImportOverCurrent", file);
        Assert.Equal(33, device.ProfileSetting(3, (int)WheelbaseProfileSettings.addr_damping));
        Assert.StartsWith("Rally", Text(Panel + "/Profiles/Header/Current"));
        Run("click " + Panel + "/Menu/Torque");
        Assert.Equal("33", Text(Damping + "/Value"));

        File.WriteAllText(file, "<?xml version=\"1.0\"?><Something/>");
        Import(Panel + "/ProfileButtons/ImportAsNew", file);
        Assert.True(Host.RunUntil(() => Host.FindPath("Canvas/Dialogs/Notification(Clone)/Box/Text")?.GetComponent<Text>().text == "wheelbase-preset-test.xml is not a Wheelbase preset", 10f));
        // The refused file adds no profile: three built-in ones plus the one imported as new.
        Assert.Equal(4, wheelbase.profiles.Count);
    }

    [Fact]
    public void TheTestScriptShowsTheInputExportsAndImportsAProfileAndKeepsASerialWhosePrefixItDoesNotKnow()
    {
        // The app is started again so that its start runs with the flag set. Dispose clears the
        // flag for the next test.
        Host.DevelopmentBuild = true;
        AppStart.StartApp();
        Plug();
        const string Test = "Canvas/ContentPanel/DevPlayground/Pages/Tests/WheelbaseTest";
        Run("wheelbase angle -45", "click Canvas/LeftPanel/DevPlayground", "wait 0.3");
        Assert.Equal("-45", Text(Test + "/InputActual"));

        string file = Path.Combine(Path.GetTempPath(), "wheelbase-profile-test.xml");
        Assert.Contains("<Name>Default</Name>", ExportAndImport(Test + "/ExportProfile", Test + "/ImportProfile", file));
        Assert.Equal(3, wheelbase.profiles.Count); // the wheelbase panel, closed, takes no import
        // The export also leaves a copy, under the same name, in the default directory for
        // wheelbases.
        Assert.True(File.Exists(Path.Combine(Race_Hub_Scripts.MelteNo.XML.XMLImportExportService.GetDefaultDirectoryForDeviceType(QuavaVex.MelteNo.SimDeviceType.Wheelbase), Path.GetFileName(file))));

        Run($"set {Test}/HardwareId 6", $"click {Test}/SetHardwareId", "wait 3"); // Pagani
        Assert.Contains("plugged in, firmware 1.0.0, serial D26-000123", Host.Execute("wheelbase"));
    }

    [Fact]
    public void UnpluggingTheWheelbaseDarkensItsButtonAndClosesItsPanelAndPluggingItInBringsItBack()
    {
        Plug();
        Run("unplug wheelbase", "wait 1.5");
        Assert.Contains("[button (not interactable)]", Host.Execute("tree Canvas/LeftPanel/Wheelbase"));
        Assert.False(Host.FindPath(Panel).activeSelf);

        Run("plug wheelbase");
        Assert.True(Host.RunUntil(() => Host.FindPath("Canvas/LeftPanel/Wheelbase").GetComponent<UnityEngine.UI.Button>().interactable, 20f));
        Run("click Canvas/LeftPanel/Wheelbase", "wait 0.5");
        Assert.Equal("Default", Text(Panel + "/Profiles/Header/Current"));
    }

    [Fact]
    public void AWheelbasePluggedInDuringAFirmwareUpdateIsInitializedOnlyAfterIt()
    {
        SoftwareUpdateService.IsUpdatingFirmware = true;
        try
        {
            device = HidStack.Plug(new SimulatedWheelbase());
            // Waiting until the wheelbase is initializing confirms it was seen before checking
            // that it did not connect.
            Assert.True(Host.RunUntil(() => !GlobalDeviceManager.InitializingMelteNo.IsEmpty, 20f));
            Host.RunFor(1f);
            Assert.True(GlobalDeviceManager.ConnectedMelteNo.IsEmpty);
        }
        finally
        {
            // This is in finally so that a failing assertion cannot leave the flag set. While it
            // is set, a wheelbase stays initializing and is never connected.
            SoftwareUpdateService.IsUpdatingFirmware = false;
        }
        Assert.True(Host.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Any(), 10f));
    }

    // The rules the jobs rest on.

    [Fact]
    public void AStatusReplySetsTheStatusAndFaultBitsAndRaisesTheProfileAndHighTorqueEvents()
    {
        var invicta = new RenroTorWheelbaseInvicta("", null, null);
        int changedProfile = -1;
        bool? highTorque = null;
        invicta.ProfileChangedEvent += (sender, index) => changedProfile = index;
        invicta.HighTorqueModeChangedEvent += (sender, on) => highTorque = on;

        // 0b0110 sets bits 1 and 2, read back as unsaved settings and high torque, while standby
        // falls in a clear bit. Motor fault bit 2 is over-temperature, and drive status bit 1 is
        // undervoltage.
        invicta.ParseStatusReplyPacket(new WheelbaseStatusReplyPacket
        {
            simucubeStatusBits = 0b0110, motorfaults = 0b100, driveStatus = 0b010, motorFaultLocationID = 3, activeProfileIndex = 2, defaultProfileIndex = 1,
        });

        Assert.True(invicta[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status);
        Assert.True(invicta.HighTorqueModeOn);
        Assert.False(invicta[WheelbaseSimucubeStatusBits.SERVO_STANDBY_BIT].Status);
        Assert.True(invicta[WheelbaseMotorFaultBits.FLT_OVERTEMP].Status);
        Assert.False(invicta[WheelbaseMotorFaultBits.FLT_FOLLOWERROR].Status);
        Assert.True(invicta[WheelbaseSMPFaults.SMP_UNDERVOLTAGE].Status);
        Assert.Equal(3u, invicta.MotorFaultLocationID);
        // The profile and high-torque events fire while the packet is parsed.
        Assert.Equal((2, true, 1), (changedProfile, highTorque.Value, (int)invicta.DefaultProfileIndex));
    }

    [Fact]
    public void TheHandsOffLevelAndTheOptionFlagsShareOneBitfieldAndAnOutOfRangeLevelIsNotSent()
    {
        Plug();
        wheelbase.ResonanceReductionEnabled = true;
        wheelbase.HandsOffDetectionLevel = 3;
        // Level 4 is out of range, so it is not sent and the level stays 3.
        wheelbase.HandsOffDetectionLevel = 4;
        wheelbase.TrackingCenterDampingPosition = true;

        // The level 3 fills the low two bits. The two flags sit in bits 3 and 4, giving 0b11011.
        // Bit 2 stays clear.
        Assert.True(Host.RunUntil(() => device.HardwareSetting((int)WheelbaseHardwareSettings.addr_simucube_options) == 0b11011, 5f));
        Assert.Equal(3, wheelbase.HandsOffDetectionLevel);
        // Reading the hardware settings back decodes the same word into the flags.
        wheelbase.communicationService.GetHardwareSettingsWithAction();
        Assert.True(Host.RunUntil(() => wheelbase.TrackingCenterDampingPosition && wheelbase.ResonanceReductionEnabled && !wheelbase.TorqueSaturationSoundEnabled, 5f));
    }

    [Fact]
    public void TheOverallForceRangeFollowsTheRatedCurrentOrTheMaximumTorqueAndTheHighTorqueMode()
    {
        Plug();
        var mediator = Host.FindPath("WheelbaseMediator").GetComponent<WheelbaseDataMediator>();
        var holder = mediator.sliderDataHandlersOverallForce[0];
        // The range is set by a private method, reached through reflection.
        void SetRange() => typeof(WheelbaseDataMediator).GetMethod("SetOverallForceSliderRange", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mediator, null);
        (float, float, float, int) Range() => (holder.dataHandlers[0].rawRangeMinCustom, holder.dataHandlers[0].rawRangeMaxCustom, holder.normalizedToHumanFriendlyMaxVal, holder.slider.pipCount);

        SetRange();
        // At low torque the slider spans 3 to 8 Nm of 27 Nm: 3/27 is 11.1 % and 8/27 rounds to 30
        // %. At half a newton-metre apart, (8 − 3) / 0.5 + 1 gives 11 pips.
        Assert.Equal((11.1f, 30f, 8f, 11), Range()); // 3 to 8 Nm of 18 A at 1.5 Nm/A
        wheelbase[WheelbaseHardwareSettings.addr_max_motor_current] = 0; // no rated current: from the maximum torque
        SetRange();
        // With the rated current at 0, the maximum torque gives the same 27 Nm, so the range does
        // not change.
        Assert.Equal((11.1f, 30f, 8f, 11), Range());

        wheelbase.communicationService.ActivateHighTorqueWithAction();
        Assert.True(Host.RunUntil(() => wheelbase.HighTorqueModeOn, 5f));
        SetRange();
        // High torque widens the top to the full 27 Nm (100 %). That gives (27 − 3) / 0.5 + 1 = 49
        // pips.
        Assert.Equal((11.1f, 100f, 27f, 49), Range());
    }

    [Fact]
    public void TheWheelbaseAnswersEachCommandInItsReplyLayoutAndARefusedProfileIsReadBack()
    {
        var profile = new WheelbaseProfile { Name = "A name longer than sixteen bytes", IsSimple = true };
        profile.SetSetting(WheelbaseProfileSettings.addr_slew_rate_limit, 9500);
        profile.SetSimpleUISetting(WheelbaseProfile.SimpleUISetting.Smoothness, 70);
        var bytes = StructUtil.Serialize(WheelbaseProfilePacket.FromProfile(profile, 4, true));
        // The serialized profile must fit in the buffer after the command header's payload offset.
        Assert.True(bytes.Length <= RenroTorWheelbase.BufferSize - WheelbaseCommandHeader.PayloadOffset);
        var read = bytes.Deserialize<WheelbaseProfilePacket>(0).ToWheelbaseProfile();
        // The name is cut to 16 bytes, and the guid survives the round trip. A profile read from a
        // packet is not dirty.
        Assert.Equal(("A name longer th", true, 9500, 70, profile.guid, false), (read.Name, read.IsSimple, read.Settings[WheelbaseProfileSettings.addr_slew_rate_limit], read.GetSimpleUISetting(WheelbaseProfile.SimpleUISetting.Smoothness), read.guid, read.Dirty));

        Plug();
        string log = AppStart.Logged(() =>
        {
            // The wheelbase refuses a write to profile 0. After the refusal is logged, the profile
            // is read back, so the local 99 returns to 10.
            wheelbase.SetProfileSetting(0, WheelbaseProfileSettings.addr_damping, 99);
            Assert.True(Host.RunUntil(() => wheelbase.profiles[0].Settings[WheelbaseProfileSettings.addr_damping] == 10, 5f));
        });
        Assert.Contains("Wheelbase SetProfile - the wheelbase answered Refused", log);
        Assert.Equal(10, device.ProfileSetting(0, (int)WheelbaseProfileSettings.addr_damping));
    }

    [Fact]
    public void ASaveStillQueuedWhenTheWheelbaseGoesSendsItsEditedProfilesAgain()
    {
        Plug();
        wheelbase.SetProfileSetting(2, WheelbaseProfileSettings.addr_inertia, 20);
        Assert.True(Host.RunUntil(() => wheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status, 5f));
        var queue = wheelbase.SafeFileHandleDAO.queue;
        var gate = new ManualResetEventSlim();
        // This blocks the queue's worker until the gate is set. Everything queued after it waits,
        // so what PrepareForDispose does to the queue can be observed.
        queue.Enqueue(gate.Wait); // holds the queue's worker
        // An empty queue means the worker has taken the blocking entry and is parked on it.
        Assert.True(SpinWait.SpinUntil(() => queue.IsEmpty, 2000));

        wheelbase.profiles[2].SetSetting(WheelbaseProfileSettings.addr_damping, 33);
        for (int i = 0; i < 4; i++)
            wheelbase.communicationService.GetHardwareSettingsWithAction();
        wheelbase.SaveSettings();
        // PrepareForDispose drops the four queued reads and queues the save again, so at most two
        // entries remain. The save still carries profile 2's local edit of damping to 33, which
        // was never sent on its own.
        wheelbase.PrepareForDispose();
        Assert.True(SpinWait.SpinUntil(() => queue.Count <= 2, 2000)); // the queue cleared and the save queued again
        gate.Set();

        Assert.True(Host.RunUntil(() => wheelbase.ReadyToDispose, 5f));
        // Damping 33 arrives only through the re-queued save. Inertia 20 was sent before the queue
        // was held. The save leaves nothing unsaved.
        Assert.Equal((33, 20, false), (device.ProfileSetting(2, (int)WheelbaseProfileSettings.addr_damping), device.ProfileSetting(2, (int)WheelbaseProfileSettings.addr_inertia), device.Unsaved));
    }
}
