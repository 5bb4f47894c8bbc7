using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Race_Hub_Scripts.Services.SimData;
using Hardware.Hid;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The steering wheel panel as a user meets it from the start's console, with the simulated wheel plugged in: the
// header, the Buttons, ShiftLights and FlagLights pages, the gamepad mode, profiles and the developer page's LED tests;
// and the colour wheel picker.
public class SteeringWheelPanelTests : IDisposable
{
    const string Panel = "Canvas/ContentPanel/SteeringWheel";
    const string Buttons = Panel + "/Pages/Buttons";
    const string Selector = Buttons + "/Wheel/ForteFormula(Clone)";
    const string ShiftLights = Panel + "/Pages/ShiftLights";
    /// <summary>
    /// The Yes button of the confirmation dialog that import and the gamepad toggle open.
    /// </summary>
    const string Dialog = "Canvas/Dialogs/UserAsk(Clone)/Box/Buttons/Yes";

    readonly ProfileFiles files = new ProfileFiles();
    SimulatedSteeringWheel simulatedWheel;

    public void Dispose()
    {
        UnplugWheel();
        // These globals are static and set by the tests, so they are put back here for the next
        // one.
        GlobalData.SimRunning = Sim_ID.None;
        GlobalData.SetConnectionState(ConnectionState.Off);
        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
        Host.DevelopmentBuild = false;
        files.Dispose();
        // The next test's wheel starts from its model's default profile again.
        string profiles = XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.SteeringWheel);
        if (Directory.Exists(profiles)) Directory.Delete(profiles, true);
    }

    void StartWithWheel(bool development = false)
    {
        // Set before the app starts, since the developer page is only asked for after a start with
        // this flag.
        Host.DevelopmentBuild = development;
        AppStart.StartApp();
        PlugWheel();
    }

    void PlugWheel()
    {
        simulatedWheel = HidStack.Plug(new SimulatedSteeringWheel());
        // The left panel's SteeringWheel button becoming interactable is the sign that the wheel
        // has been found; the wait is up to 20 seconds.
        Assert.True(Host.RunUntil(() => Host.FindPath("Canvas/LeftPanel/SteeringWheel").GetComponent<Button>().interactable, 20f));
        Host.RunFrames(2);
    }

    static void UnplugWheel()
    {
        // The same name that HidStack.Find("wheel") looks up.
        HidStack.Unplug("wheel");
        Assert.True(Host.RunUntil(() => GlobalDeviceManager.InitializingMelteNo.IsEmpty && GlobalDeviceManager.ConnectedMelteNo.IsEmpty, 10f));
    }

    /// <summary>
    /// The console returns an empty string on success; any other text is its error and fails the
    /// test.
    /// </summary>
    static void Run(string line) => Assert.Equal("", Host.Execute(line));

    static void Open(string page)
    {
        Run("click Canvas/LeftPanel/SteeringWheel");
        Run("click " + Panel + "/Menu/" + page);
        Host.RunFrames(2);
    }

    /// <summary>
    /// A path that does not exist counts as not shown.
    /// </summary>
    static bool Shown(string path) => Host.FindPath(path)?.activeInHierarchy == true;

    /// <summary>
    /// Settings reach the wheel asynchronously, so its console text is polled for up to 5 seconds.
    /// </summary>
    bool WheelShows(string text) => Host.RunUntil(() => simulatedWheel.Console(new string[0]).Contains(text), 5f);

    [Fact]
    public void OpeningThePanelShowsTheWheelAndMakesItsLedsActiveAndAnotherPanelHandsThemBack()
    {
        StartWithWheel();
        Open("Buttons");

        Assert.Equal("Forte Formula", Host.FindPath(Panel + "/Header/Name").GetComponent<Text>().text);
        Assert.Equal("Version 1.0.0", Host.FindPath(Panel + "/Header/FirmwareVersion").GetComponent<TextMeshProUGUI>().text);
        Assert.False(Host.FindPath(Panel + "/Header/Update").GetComponent<Button>().interactable);
        Assert.True(WheelShows("LED state active"));

        Run("click Canvas/LeftPanel/Settings");
        Assert.True(WheelShows("LED state standalone"));
    }

    [Fact]
    public void TheButtonsPageLightsLiveInputsAndSendsTheSelectedPartsColourAndTheBitePoint()
    {
        StartWithWheel();
        Open("Buttons");

        simulatedWheel.Press(3, true);
        // The part's Lit indicator follows the live press.
        Assert.True(Host.RunUntil(() => Shown(Selector + "/Button3/Pressed/Lit"), 5f));
        Run("click " + Selector + "/Button3");
        Assert.True(Shown(Buttons + "/ButtonSettings"));
        Run("click " + Buttons + "/ButtonSettings/Colors/LEDSelector(Clone)#0");
        Assert.True(WheelShows("push-button led 3: active #FF0000/128, inactive #FF0000/128"));
        // Brightness 0.5 gives the colour's value 0.3 + 0.5 * 0.7, however often the slider moved before.
        Run("set " + Buttons + "/Brightness 0.4");
        Run("set " + Buttons + "/Brightness 0.5");
        // 0.65 of FF is 165.75, which rounds to A6.
        Assert.True(WheelShows("push-button led 3: active #A60000/128, inactive #A60000/128"));

        Run("click " + Selector + "/PaddleLeft");
        // One combined bite point of 0.3 becomes 30 on both clutches.
        Run("set " + Buttons + "/PaddleSettings/Calibration/Combined/BitePoint 0.3");
        Assert.True(Host.RunUntil(() => simulatedWheel.ClutchBitePoint(0) == 30 && simulatedWheel.ClutchBitePoint(1) == 30, 5f));
    }

    [Fact]
    public void APaletteRebuiltAndGivenItsActionAgainRunsItOncePerClickOnItsOffCell()
    {
        StartWithWheel();
        Open("Buttons");
        Run("click " + Selector + "/Button3");
        var colors = Host.FindPath(Buttons + "/ButtonSettings/Colors").GetComponent<LEDSelectorGroup>();
        int offClicks = 0;
        for (int i = 0; i < 2; i++)
        {
            colors.RebuildSelectors();
            // An index of -1 is the off cell. Rebuilding twice and adding the action twice must
            // still count one click.
            colors.AddSelectorActionToGroup((color, index) => offClicks += index == -1 ? 1 : 0);
        }

        Run("click " + Buttons + "/ButtonSettings/ColorsOff");
        Assert.Equal(1, offClicks);
    }

    [Fact]
    public void AChangeWhoseWheelIsUnpluggedBeforeItsSaveLeavesTheNextWheelsChangesSaved()
    {
        StartWithWheel();
        Open("Buttons");
        Run("click " + Selector + "/PaddleLeft");
        Run("set " + Buttons + "/PaddleSettings/Calibration/Combined/BitePoint 0.3");
        UnplugWheel(); // within the half second before the save
        // The half-second save comes due while no wheel is plugged in.
        Host.RunFor(1f);
        PlugWheel();
        Open("Buttons");
        Run("click " + Selector + "/PaddleLeft");
        Run("set " + Buttons + "/PaddleSettings/Calibration/Combined/BitePoint 0.4");
        // Passes the half-second save delay for the second wheel's change.
        Host.RunFor(1f);

        UnplugWheel();
        AppStart.StartApp();
        PlugWheel();
        // After a restart the wheel gets 40, so the unplugged wheel's pending save did not block
        // this one.
        Assert.True(Host.RunUntil(() => simulatedWheel.ClutchBitePoint(0) == 40, 5f));
    }

    [Fact]
    public void AnEncoderStepLightsItsIndicatorForItsPulse()
    {
        StartWithWheel();
        Open("Buttons");

        Run("wheel turn 2 +");
        Assert.True(Host.RunUntil(() => Shown(Selector + "/Encoder2/Plus/Lit"), 5f));
        // The indicator goes out again on its own, since a step is a single pulse.
        Assert.True(Host.RunUntil(() => !Shown(Selector + "/Encoder2/Plus/Lit"), 5f));
    }

    [Fact]
    public void ShiftLightsPreviewTheRevsAndInManualSetupSendThePresetsLimits()
    {
        StartWithWheel();
        Open("ShiftLights");
        // Waits until the revs preview has sent a nonzero RPM.
        Assert.True(Host.RunUntil(() => !simulatedWheel.Console(new string[0]).Contains("RPM 0;"), 5f));

        Run("click " + ShiftLights + "/ManualSetup");
        Run("click " + ShiftLights + "/Presets/Exponential");
        // Gamma 2: light n of 15 at ((n + 1) / 15)^2 of the bar, in whole percent.
        Assert.True(WheelShows("shift light 1: active #00FF00/128 from 200,"));
        Assert.True(WheelShows("shift light 14: active #0000FF/128 from 10000,"));
    }

    // The rev limit sliders from the left, in whole percent as the wheel keeps them.
    static double[] Limits() => Enumerable.Range(0, 15).Select(i => Math.Round(Host.FindPath(ShiftLights + "/RevLimits/Limit" + i).GetComponent<Slider>().value, 2)).ToArray();

    [Fact]
    public void APatternChosenInManualSetupLeavesTheLimitsAndTheGamesLimitsShowItOnTheSlidersAfterARestartToo()
    {
        StartWithWheel();
        Open("ShiftLights");
        // Light i at (i + 1) / 15, from 0.07 up to 1.0.
        var leftToRight = Enumerable.Range(1, 15).Select(n => Math.Round(n / 15.0, 2)).ToArray();
        // Light i at (2 * |i - 7| + 1) / 15: the centre light 7 at 0.07 and both ends at 1.0.
        var centreFirst = Enumerable.Range(0, 15).Select(i => Math.Round((2 * Math.Abs(i - 7) + 1) / 15.0, 2)).ToArray();

        Run("click " + ShiftLights + "/ManualSetup");
        Run("click " + ShiftLights + "/Pattern/Header");
        Run("click " + ShiftLights + "/Pattern/Selector/DropDownMenuItem(Clone)#1");
        Host.RunFrames(2);
        // The pattern sets the sliders at once, left to right.
        Assert.Equal(leftToRight, Limits());
        Assert.True(WheelShows("shift light 14: active #0000FF/128 from 10000,"));

        // Leaving manual setup sends the game's limits, and the sliders turn to the centre-first
        // pattern.
        Run("click " + ShiftLights + "/ManualSetup");
        Assert.True(WheelShows("shift light 7: active #FF0000/128 from 7500,"));
        Assert.True(Host.RunUntil(() => Limits().SequenceEqual(centreFirst), 2f));
        Host.RunFor(1f); // saved half a second after the change

        UnplugWheel();
        AppStart.StartApp();
        PlugWheel();
        Open("ShiftLights");
        Assert.Equal(centreFirst, Limits());
    }

    [Fact]
    public void AFlagsToggleAddsItsRuleWhichLightsTheWheelsFlagGroupWhileTheSimShowsTheFlag()
    {
        StartWithWheel();
        Open("FlagLights");
        var wheel = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Single();

        Run("click " + Panel + "/Pages/FlagLights/BlueFlag/Enabled");
        Assert.Contains(wheel.ledControlService.GetFlagLedGroupPriorityHandlers(), h => FIA_Flags.BlueFlag.Equals(h.Identifier));

        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
        // The flag, the connection and a running sim are all set before the wheel is expected to
        // light; Dispose resets all three.
        GlobalData.SetConnectionState(ConnectionState.Connected);
        GlobalData.SimRunning = Sim_ID.Test;
        Assert.True(WheelShows("flag group: flags 111111, over priority 0, blink timeout 500, active #0000FF/127"));

        Run("click " + Panel + "/Pages/FlagLights/BlueFlag/Enabled");
        Assert.DoesNotContain(wheel.ledControlService.GetFlagLedGroupPriorityHandlers(), h => FIA_Flags.BlueFlag.Equals(h.Identifier));
    }

    [Fact]
    public void TheGamepadToggleAsksAndThenRestartsTheWheelWithOneGamepad()
    {
        StartWithWheel();
        Open("Buttons");
        var wheel = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Single();

        Run("click " + Panel + "/Header/ThreeGamepads");
        Assert.True(Shown(Dialog));
        Run("click " + Dialog);
        // The wheel restarts, so the simulated device is looked up again by name. It is null while
        // re-plugged, hence the == true.
        Assert.True(Host.RunUntil(() => ((SimulatedSteeringWheel)HidStack.Find("wheel"))?.Console(new string[0]).Contains("HID descriptor one gamepad") == true, 10f));
        // The wheel as it was before the restart is gone, and so is its LED worker.
        Assert.True(Host.RunUntil(() => !wheel.ledControlService.IsWorkerAlive(), 5f));
    }

    [Fact]
    public void ChangesAreSavedAndReappliedAfterARestartAndAnExportedProfileImportsBackWithItsFlags()
    {
        StartWithWheel();
        Open("FlagLights");
        Run("click " + Panel + "/Pages/FlagLights/YellowFlag/Enabled");
        Open("Buttons");
        Run("click " + Selector + "/PaddleLeft");
        Run("set " + Buttons + "/PaddleSettings/Calibration/Combined/BitePoint 0.3");
        // The file dialog returns this queued path instead of asking.
        StandaloneFileBrowser.QueueAnswer(files.PathOf("exported.xml"));
        Run("click " + Panel + "/Header/Export");
        // Longer than the half-second save delay, so the change is saved before the unplug.
        Host.RunFor(1.5f);

        UnplugWheel();
        AppStart.StartApp();
        PlugWheel();
        Assert.True(Host.RunUntil(() => simulatedWheel.ClutchBitePoint(0) == 30, 5f));
        Open("FlagLights");
        Assert.True(Shown(Panel + "/Pages/FlagLights/YellowFlag/Enabled/On"));

        Run("click " + Panel + "/Pages/FlagLights/YellowFlag/Enabled");
        // A well-formed file whose root is a pedal profile.
        File.WriteAllText(files.PathOf("pedals.xml"), "<RaceHubPedalProfile />");
        foreach (string file in new[] { "pedals.xml", "exported.xml" })
        {
            StandaloneFileBrowser.QueueAnswer(files.PathOf(file));
            Run("click " + Panel + "/Header/Import");
            Run("click " + Dialog);
            Host.RunFor(1f);
            // The pedals' profile is refused: the flag stays off until the exported profile comes in.
            Assert.Equal(file == "exported.xml", Shown(Panel + "/Pages/FlagLights/YellowFlag/Enabled/On"));
        }
        // Its message comes after the wheel's "connected" one.
        Assert.True(Host.RunUntil(() => Host.FindPath("Canvas/Dialogs/Notification(Clone)/Box/Text")?.GetComponent<Text>().text == "pedals.xml is not a SteeringWheel profile", 10f));
    }

    [Fact]
    public void AnAppliedProfileBringsBackItsFlagRulesInTheirOrderWithTheirLightsAndBlinkRate()
    {
        StartWithWheel();
        var wheel = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Single();
        var identifier = new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, SimDeviceWheelType.Formula);
        var profile = SteeringWheelDefaultProfileXmlContainer.Create(identifier, Guid.NewGuid()).ProfileXML;
        profile.flagLedGroupPriorityHandlersXml = new List<FlagLedGroupPriorityHandlerXML>
        {
            new FlagLedGroupPriorityHandlerXML { identifierTypePresentable = "Flag", identifierValue = "BlueFlag", priorityLevel = 4, blinkRateMs = 250, ledControlBits = new[] { true, false, false, false, false, true } },
            new FlagLedGroupPriorityHandlerXML { identifierTypePresentable = "Flag", identifierValue = "YellowFlag", priorityLevel = 1 },
        };

        wheel.ApplyProfile(profile, false);

        // Rules come back ordered by priority level, 1 before 4, not in the list's order.
        var rules = wheel.ledControlService.GetFlagLedGroupPriorityHandlers().Cast<SteeringWheelFlagLedGroupPriorityHandler<FIA_Flags>>().ToList();
        Assert.Equal(new[] { FIA_Flags.YellowFlag, FIA_Flags.BlueFlag }, rules.Select(r => r.Identifier).ToArray());
        Assert.Equal(new[] { 1, 4 }, rules.Select(r => r.PriorityLevel).ToArray());
        // rules[1] is BlueFlag, the only rule given a blink rate and LED bits.
        Assert.Equal(250, rules[1].priority.blinkRateMs);
        Assert.Equal(new[] { true, false, false, false, false, true }, rules[1].priority.ledControlBits);
    }

    [Fact]
    public void TheDevelopersLedTestsDriveTheRevsTheLedStateTheFlagGroupAndTheButtonAndRotaryLeds()
    {
        StartWithWheel(true);
        const string Tests = "Canvas/ContentPanel/DevPlayground/Pages/Tests/WheelLedTests";
        Run("click Canvas/LeftPanel/DevPlayground");

        // Rpm 50 shows on the wheel as RPM 5000.
        Run("set " + Tests + "/Rpm 50");
        // The LED state is sent no sooner than 5 ms after the last RPM value.
        Host.RunFor(0.1f);
        Run("set " + Tests + "/Rpm/LedState 2");
        Run("click " + Tests + "/Rpm/SetLedState");
        foreach (string test in new[] { "FlagLeds", "PushButtonLeds", "RotaryLeds" })
        {
            // Saturation and value at 1 give each picker's full colour.
            Run("set " + Tests + "/" + test + "/Picker/Saturation 1");
            Run("set " + Tests + "/" + test + "/Picker/Value 1");
        }
        Assert.True(WheelShows("RPM 5000;"));
        Assert.True(WheelShows("LED state active"));
        Assert.True(WheelShows("flag group: flags 111111, over priority 0, blink timeout 0, active #FF0000/127"));
        Assert.True(WheelShows("switch 1 led 1: active #0000FF/127, inactive #FF0000/127"));
        Assert.True(WheelShows("rotary 2: mode absolute, leds active #FF0000/128"));
    }

    [Fact]
    public void TheRpmTestsAutoSweepRunsWithoutAWheelAndMovesAPluggedInWheelsRevs()
    {
        Host.DevelopmentBuild = true;
        AppStart.StartApp();
        Run("click Canvas/LeftPanel/DevPlayground");
        // The sweep is switched on with no wheel plugged in, and three frames must log no
        // exception.
        Host.FindPath("Canvas/ContentPanel/DevPlayground/Pages/Tests/WheelLedTests/Rpm").GetComponent<rpmTestScript>().autoRpm = true;
        Assert.DoesNotContain("Exception", AppStart.Logged(() => Host.RunFrames(3)));

        PlugWheel();
        // Leaving the page and opening it again makes it pick up the newly plugged wheel.
        Run("click Canvas/LeftPanel/Settings");
        Run("click Canvas/LeftPanel/DevPlayground");
        // The sweep starts at 80 % and climbs.
        Assert.True(Host.RunUntil(() => int.Parse(Regex.Match(simulatedWheel.Console(new string[0]), @"RPM (\d+);").Groups[1].Value) > 8500, 5f));
    }

    [Fact]
    public void TheColourWheelTakesAGivenColoursHueAndSaturationAndTakesClicksWhileBright()
    {
        // A bare scene with no app start: only the picker exists.
        Host.Reset();
        var g = new GameObject("ColorPicker");
        // Inactive while its fields are set, because Unity runs Awake and OnEnable of added
        // components only once the object is activated.
        g.SetActive(false);
        g.AddComponent<Image>();
        var picker = g.AddComponent<ColorPicker>();
        picker.brightnessSlider = new GameObject("Brightness").AddComponent<Slider>();
        // Full brightness: the picker takes clicks only while bright.
        picker.brightnessSlider.value = 1;
        picker.pickerObj = new GameObject("Marker");
        g.SetActive(true);

        picker.SetActualColor(Color.red);
        // Red at brightness 1 keeps hue 0 and saturation 1, so it comes back unchanged.
        Assert.Equal(Color.red, picker.pickedColor);
        picker.OnEnter();
        Assert.True(picker.isDraggable);
    }
}
