using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Hardware.Hid;
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.MelteNo.Manager;
using SFB;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The pedals as a user drives them from the start's console: the program starts as the start does, the simulated pedals
// are plugged into the hardware stand-in and the pedals panel is open.
public class PedalTests : IDisposable
{
    const string Panel = "Canvas/ContentPanel/Pedals";
    const string Curves = Panel + "/Pages/ResponseCurves";
    const string Tools = "Canvas/ContentPanel/DevPlayground/Pages/Tests/PedalTools";

    readonly ProfileFiles files = new ProfileFiles();
    readonly SimulatedPedals pedals;

    public PedalTests()
    {
        // Clears the simulated pedals' saved settings, so nothing carries over from an earlier
        // test.
        SimulatedPedals.EraseFlash();
        // Lights the developer and debug panels.
        Host.DevelopmentBuild = true;
        AppStart.StartApp();
        pedals = HidStack.Plug(new SimulatedPedals());
        // The button becomes usable only once the pedals are initialised, which can take up to 20
        // s.
        Assert.True(Host.RunUntil(() => Find<Button>("Canvas/LeftPanel/Pedals").interactable, 20f));
        Run("click Canvas/LeftPanel/Pedals");
    }

    public void Dispose()
    {
        HidStack.Unplug("pedals");
        // Both lists must be empty, so the next test's plug starts fresh.
        Assert.True(Host.RunUntil(() => GlobalDeviceManager.InitializingMelteNo.IsEmpty && GlobalDeviceManager.ConnectedMelteNo.IsEmpty, 10f));
        Host.DevelopmentBuild = false;
        files.Dispose();
    }

    static T Find<T>(string path) => Host.FindPath(path).GetComponent<T>();

    static bool Active(string path) => Host.FindPath(path).activeInHierarchy;

    static byte[] Row(byte[,] curve, int row) => Enumerable.Range(0, curve.GetLength(1)).Select(i => curve[row, i]).ToArray();

    static string State() => Host.Execute("pedals");

    static RenroTorPedal Pedal() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Single();

    // A value typed into a point's field, then the throttle curve the app takes back from the pedals.
    static void Point(int point, string value, params byte[] curve)
    {
        Run($"set {Curves}/Points/P{point} {value}");
        // The curve is read from pin 0, the throttle, as the app holds it.
        Assert.True(Host.RunUntil(() => Row(Pedal().analogSettings.AnalogPins[0].ResponseCurve, 0).SequenceEqual(curve), 5f));
        Host.RunFrames(2);
    }

    // Notifications show one after another, those of earlier tests' devices first.
    static bool Notified(string text) => Host.RunUntil(() => Host.FindPath("Canvas/Dialogs/Notification(Clone)/Box/Text")?.GetComponent<Text>().text == text, 10f);

    // A console line, then the frames a user's next line comes after (a page shown runs its Start).
    static string Run(string line)
    {
        string output = Host.Execute(line);
        Host.RunFrames(2);
        return output;
    }

    [Fact]
    public void PedalsPluggedInAreReportedConnectedAndTheirPanelShowsTheirNameAndTheClutchAsTheyReportIt()
    {
        Assert.True(Notified("Invicta Pedals connected"));
        Assert.Equal("Invicta Pedals", Find<Text>(Panel + "/Title").text);
        Assert.True(Active(Panel + "/Product/Clutch"));

        Run("pedals clutch disconnected");
        Assert.True(Host.RunUntil(() => !Active(Panel + "/Product/Clutch"), 5f));
        Run("pedals clutch connected");
        Assert.True(Host.RunUntil(() => Active(Panel + "/Product/Clutch"), 5f));
    }

    [Fact]
    public void AxisLinesMoveThePedalBarsAndThePedalsInputsMoveTheCalibrationBars()
    {
        Run("axis Throttle 0.25");
        Run("axis Brake 0.75");
        Assert.Equal(0.75f, Find<Slider>(Panel + "/Pages/Calibration/Bars/Brake").value);
        Assert.Equal(0.25f, Find<Slider>(Panel + "/Pages/Calibration/Bars/Throttle").value);

        // 32768 of 65535 is about half.
        Run("pedals clutch 32768");
        Assert.True(Host.RunUntil(() => Math.Abs(Find<Slider>(Panel + "/Pages/Calibration/Calibration/Clutch/Input").value - 0.5f) < 0.01f, 5f));
    }

    [Fact]
    public void TheColourPickerSetsThePedalsColourSavedAfterTheDelayAndTheSwitchTurnsItBlack()
    {
        Run("click " + Panel + "/Menu/LED");
        Run("set " + Panel + "/Pages/LED/Colour/Picker/Handles/Hue 0.5");
        // A hue of 0.5 is cyan.
        Assert.True(Host.RunUntil(() => pedals.Rgb.SequenceEqual(new byte[] { 0, 255, 255 }), 5f));
        Assert.Contains("settings differ from the saved ones", State());
        // The colour is saved to the pedals only after a delay.
        Assert.True(Host.RunUntil(() => State().Contains("saved: all settings, settings as saved"), 5f));
        Run("click " + Panel + "/Pages/LED/Colour/DefaultColor");
        Assert.True(Host.RunUntil(() => pedals.Rgb.SequenceEqual(new byte[] { 255, 57, 0 }), 5f));

        Run("click " + Panel + "/Pages/LED/OnOff");
        Assert.True(Host.RunUntil(() => pedals.Rgb.SequenceEqual(new byte[] { 0, 0, 0 }), 5f));
    }

    [Fact]
    public void APresetButtonSendsItsCurveAndHighlightsAndTheChartsPointsAreSent()
    {
        Run("click " + Panel + "/Menu/ResponseCurves");
        // The colour of a preset button that is not selected.
        Color normal = Find<Image>(Curves + "/Presets/Brake/Out").color;
        Assert.NotEqual(normal, Find<Image>(Curves + "/Presets/Brake/Linear").color);

        Run("click " + Curves + "/Presets/Brake/Out");
        // Brake is pin 1.
        Assert.True(Host.RunUntil(() => Row(pedals.ResponseCurve(1), 0).SequenceEqual(new byte[] { 0, 7, 16, 29, 53, 100 }), 5f));
        Assert.True(Host.RunUntil(() => Find<Image>(Curves + "/Presets/Brake/Out").color != normal, 2f));
        Assert.Equal(normal, Find<Image>(Curves + "/Presets/Brake/Linear").color);

        Run("set " + Curves + "/Points/P2 70");
        // Raising P2 from 40 to 70 lifts P3, which was 60, to 70.
        Assert.True(Host.RunUntil(() => Row(pedals.ResponseCurve(0), 0).SequenceEqual(new byte[] { 0, 20, 70, 70, 80, 100 }), 5f));
    }

    [Fact]
    public void APointRaisedOrLoweredPastItsNeighboursTakesThemAlongWithin100AndTextThatIsNoNumberIsWrittenBackAsZero()
    {
        Run("click " + Panel + "/Menu/ResponseCurves");
        // Raising P1 to 70 lifts P2 (40) and P3 (60) to 70.
        Point(1, "70", 0, 70, 70, 70, 80, 100);
        Point(2, "90", 0, 70, 90, 90, 90, 100);
        // Lowering P5 from 100 to 95 leaves the points before it alone.
        Point(5, "95", 0, 70, 90, 90, 90, 95);
        // P3 at 98 lifts P4 and P5 to 98.
        Point(3, "98", 0, 70, 90, 98, 98, 98);
        // Lowering P5 to 95 pulls P3 and P4 down to 95.
        Point(5, "95", 0, 70, 90, 95, 95, 95);
        Run($"set {Curves}/Points/P2 -");
        Assert.Equal("0", Find<InputField>(Curves + "/Points/P2").text);

        // 150 is capped at 100, and P5 follows it to 100.
        Host.Execute($"set {Curves}/Points/P4 150");
        Assert.Equal("100", Find<InputField>(Curves + "/Points/P5").text);
        Assert.Contains("60:95 80:100 100:100]", Host.Execute("tree " + Curves + "/ResponseCurveChart"));
    }

    [Fact]
    public void AnExportedProfileIsAppliedOnImportAfterItsQuestionAndAnotherFileIsRefused()
    {
        string profile = files.PathOf("pedals.xml");
        StandaloneFileBrowser.QueueAnswer(profile);
        Run("click " + Panel + "/Export");
        Assert.True(File.Exists(profile));
        Run("click " + Panel + "/Menu/ResponseCurves");
        Run("click " + Curves + "/Presets/Throttle/In");
        // The In preset puts 55 at point 1. The import below must bring back the exported 20.
        Assert.True(Host.RunUntil(() => pedals.ResponseCurve(0)[0, 1] == 55, 5f));

        Run("click " + Panel + "/Import");
        Assert.Equal("Import a profile", Find<Text>("Canvas/Dialogs/UserAsk(Clone)/Box/Title").text);
        StandaloneFileBrowser.QueueAnswer(profile);
        Run("click Canvas/Dialogs/UserAsk(Clone)/Box/Buttons/Yes");
        Assert.True(Host.RunUntil(() => pedals.ResponseCurve(0)[0, 1] == 20, 5f));

        string other = files.PathOf("other.xml");
        // The root is not a pedal profile, so the import is refused.
        File.WriteAllText(other, "<RaceHubWheelbasePreset />");
        Run("click " + Panel + "/Import");
        StandaloneFileBrowser.QueueAnswer(other);
        Run("click Canvas/Dialogs/UserAsk(Clone)/Box/Buttons/Yes");
        Assert.True(Notified("other.xml is not a Pedal profile"));
    }

    [Fact]
    public void TheDeveloperToolsSetCalibrationColourSerialAndHardwareIdAndRequestTheBootloader()
    {
        Run("click Canvas/LeftPanel/DevPlayground");
        Run("set " + Tools + "/Pin 1");
        Run("set " + Tools + "/Method 1");
        Run("set " + Tools + "/CalibrationValue 60000");
        Run("set " + Tools + "/SerialInput AB12345678");
        Run("set " + Tools + "/HardwareId 4");
        Run("click " + Tools + "/SetHardwareId");

        Assert.True(Host.RunUntil(() => State().Contains("hardware id 4"), 5f));
        Assert.Equal("AB12345678", pedals.Serial);
        // Factory defaults put the calibration back.
        Assert.Equal(ushort.MaxValue, pedals.CalibrationMax(1));
        Run("click " + Tools + "/Bootloader");
        // The bootloader request puts the pedals in DFU mode.
        Assert.True(Host.RunUntil(() => State().Contains("in DFU mode as 0483:DF11"), 5f));
    }

    [Fact]
    public void AColourSetJustBeforeTheToolsSwitchThePedalHolderOffAndOnIsSavedAndSoIsTheNext()
    {
        Run("click " + Panel + "/Menu/LED");
        Run("set " + Panel + "/Pages/LED/Colour/Picker/Handles/Hue 0.5");
        Run("click Canvas/LeftPanel/DevPlayground");
        // The pending colour is still saved when the tools panel switches the pedal holder off.
        Assert.True(Host.RunUntil(() => State().Contains("saved: all settings, settings as saved"), 5f));

        Run("click Canvas/LeftPanel/Pedals");
        Run("click " + Panel + "/Menu/LED");
        Run("set " + Panel + "/Pages/LED/Colour/Picker/Handles/Hue 0.3");
        Assert.True(Host.RunUntil(() => State().Contains("settings differ from the saved ones"), 5f));
        Assert.True(Host.RunUntil(() => State().Contains("settings as saved"), 5f));
    }

    [Fact]
    public void WithNoPedalsTheToolsBootloaderModeDoesNothing()
    {
        HidStack.Unplug("pedals");
        Assert.True(Host.RunUntil(() => GlobalDeviceManager.ConnectedMelteNo.IsEmpty, 10f));
        AppStart.StartApp();
        Run("click Canvas/LeftPanel/DevPlayground");

        // What a click's listeners throw is logged.
        Assert.DoesNotContain("Exception", AppStart.Logged(() => Run("click " + Tools + "/BootloaderMode")));
    }

    [Fact]
    public void TheDebugTextShowsThePedalsPropertyEventsAndCurves()
    {
        Run("click " + Panel + "/Menu/ResponseCurves");
        Run("click " + Curves + "/Presets/Clutch/In");
        Run("click Canvas/LeftPanel/Debug");

        Assert.True(Host.RunUntil(() => Find<Text>("Canvas/ContentPanel/Debug/Pages/Debug/Texts/Column1").text.Contains("Response Curve: 0,55,75,86,94,100"), 5f));
        Run("pedals clutch disconnected");
        Assert.True(Host.RunUntil(() => Find<Text>("Canvas/ContentPanel/Debug/Pages/Debug/Texts/Column1").text.Contains("Clutch connection: False"), 5f));
        Assert.Contains("0, 55, 75, 86, 94, 100, 0, 20, 40, 60, 80, 100, ", Find<Text>("Canvas/ContentPanel/Debug/Pages/Debug/PedalCurves").text);
    }

    [Fact]
    public void QuittingWaitsForThePedalHoldersTimerAndUnpluggingDarkensTheButtonUntilPluggedInAgain()
    {
        var button = Find<Button>("Canvas/LeftPanel/Pedals");
        HidStack.Unplug("pedals");
        Assert.True(Host.RunUntil(() => !button.interactable, 5f));
        HidStack.Plug("pedals");
        Assert.True(Host.RunUntil(() => button.interactable, 20f));

        var clock = Stopwatch.StartNew();
        Assert.Contains("quit refused", Host.Execute("quit"));
        Assert.True(Host.RunUntil(() => Host.QuitRequested, 10f));
        // The quit waits at least 2.5 s for the pedal holder's timer.
        Assert.InRange(clock.Elapsed.TotalSeconds, 2.5, 10);
        // Frames again, for the pedals to be let go of.
        AppStart.StartApp();
    }

    [Fact]
    public void ACurveSetOnThePedalsIsACopyRaisedAsAnEventAndSavedSettingsOutliveAReplug()
    {
        var pedal = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Single();
        DevicePropertyEventArgs raised = null;
        pedal.propertyChangedEvent += (sender, e) => { if (e.property == DevicePropertyEventType.ResponseCurve) raised = e; };

        // Preset 1 is the curve starting 0, 7, 16 that is checked below.
        pedal.analogService.SetFullResponseCurve(2, PedalMapPresetController.presets[1]);
        Assert.True(Host.RunUntil(() => raised != null, 5f));
        Assert.Equal(2, raised.pin);
        ((byte[,])raised.value)[0, 1] = 99;
        Assert.Equal(7, PedalMapPresetController.presets[1][0, 1]);

        pedal.generalFunctionsService.SaveAllSettings();
        Assert.True(Host.RunUntil(() => State().Contains("settings as saved"), 5f));
        HidStack.Unplug("pedals");
        // A new device reads the flash the constructor erased, so only the saved settings can come
        // back.
        var replugged = HidStack.Plug(new SimulatedPedals());
        Assert.Equal(new byte[] { 0, 7, 16, 29, 53, 100 }, Row(replugged.ResponseCurve(2), 0));
    }
}
