using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Hardware.Hid;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The steering wheel as the program finds and drives it: the program starts as the start does and the simulated
// wheel is plugged into the hardware stand-in.
public class SteeringWheelDeviceTests : IDisposable
{
    /// <summary>
    /// DeviceChangedEvent fills this list and the test reads it while Host runs, so every access
    /// goes through the list's lock.
    /// </summary>
    readonly List<DeviceChangedEventArgs> deviceChanges = new List<DeviceChangedEventArgs>();
    SimulatedSteeringWheel simulatedWheel;
    RenroTorSteeringWheel wheel;

    public SteeringWheelDeviceTests()
    {
        AppStart.StartApp();
        GlobalDeviceManager.DeviceChangedEvent += OnDeviceChanged;
    }

    public void Dispose()
    {
        HidStack.Unplug("wheel");
        // Waits until no wheel is still initialising or connected, so the next test's app start
        // finds no device left over from this one.
        Assert.True(Host.RunUntil(() => GlobalDeviceManager.InitializingMelteNo.IsEmpty && GlobalDeviceManager.ConnectedMelteNo.IsEmpty, 10f));
        // The manager's event outlives this instance, so the handler is removed here. Otherwise
        // later tests' changes would keep landing in this list.
        GlobalDeviceManager.DeviceChangedEvent -= OnDeviceChanged;
    }

    void OnDeviceChanged(object sender, DeviceChangedEventArgs e)
    {
        lock (deviceChanges) deviceChanges.Add(e);
    }

    DeviceChangedEventArgs[] Changes(DeviceChangedEventType type)
    {
        lock (deviceChanges) return deviceChanges.Where(e => e.eventType == type).ToArray();
    }

    void PlugWheel()
    {
        // Counts the Added events first, so an Added from an earlier plug, as in the re-plug test,
        // cannot satisfy the wait.
        int added = Changes(DeviceChangedEventType.Added).Length;
        simulatedWheel = HidStack.Plug(new SimulatedSteeringWheel());
        Assert.True(Host.RunUntil(() => Changes(DeviceChangedEventType.Added).Length > added, 20f));
        // Single fails if a wheel from an earlier plug is still listed beside the new one.
        wheel = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Single();
    }

    [Fact]
    public void APluggedInWheelIsInitialisedWithItsDefaultProfileAndReportedConnected()
    {
        PlugWheel();

        Assert.True(wheel.initialized);
        Assert.Equal(new Version(1, 0, 0), ((VersionBasedFirmwareVersion)wheel.FirmwareVersion).Version);
        Assert.Equal(SteeringWheelDescriptorType.ThreeGamepads, wheel.HidDescriptorType);
        Assert.Equal(SteeringWheelProfileManager.DefaultProfileGuid, wheel.currentProfileGuid);
        Assert.Equal(50, simulatedWheel.ClutchBitePoint(1));
        Assert.NotEqual(1, simulatedWheel.LedState); // the LED init state
        // One plug raises exactly one Added, and it names the same identifier the wheel reports.
        var added = Assert.Single(Changes(DeviceChangedEventType.Added));
        Assert.Equal(wheel.GetDeviceIdentifier(), added.deviceIdentifier);
        Assert.Equal("Forte Formula Wheel", added.deviceName);
    }

    [Fact]
    public void AButtonOrAnAbsoluteEncoderOnTheWheelChangesTheInputHolderAndRaisesItsEvent()
    {
        PlugWheel();
        int changes = 0;
        // The event may be raised away from the test thread, hence the interlocked count.
        wheel.InputHolderChangedEvent += (sender, inputs) => Interlocked.Increment(ref changes);

        simulatedWheel.Press(3, true);
        simulatedWheel.SetRotaryPosition(2, 5);

        Assert.True(Host.RunUntil(() => wheel.InputHolder.GetButtons()[3] && wheel.InputHolder.GetAbsoluteEncoders()[2].position == 5, 5f));
        // At least one event per input; more are allowed.
        Assert.True(changes >= 2);
    }

    [Fact]
    public void UnpluggingTheWheelHandsItsLedsBackToTheRainbowAndDisposesItAndPluggingItInBringsItBack()
    {
        PlugWheel();
        wheel.communicationService.SetGlobalLedStateWithAction(LED_OVERALL_STATE_TYPE.LED_ACTIVE_STATE);
        Assert.True(Host.RunUntil(() => simulatedWheel.LedState == (byte)LED_OVERALL_STATE_TYPE.LED_ACTIVE_STATE, 5f));

        HidStack.Unplug(simulatedWheel.Name);

        Assert.True(Host.RunUntil(() => Changes(DeviceChangedEventType.Removed).Length == 1, 10f));
        Assert.False(wheel.connected);
        Assert.Empty(GlobalDeviceManager.GetAllDevicesOfType(SimDeviceType.SteeringWheel));
        // The simulated wheel keeps the last LED state it was sent, so this shows what was sent on
        // removal.
        Assert.Equal((byte)LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE, simulatedWheel.LedState);

        var unpluggedWheel = wheel;
        PlugWheel();
        // Plugging in again builds a new device object rather than reusing the disposed one.
        Assert.NotSame(unpluggedWheel, wheel);
    }

    [Fact]
    public void AProfileTheWheelPanelAppliesReachesTheWheel()
    {
        PlugWheel();
        var identifier = new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, SimDeviceWheelType.Formula);
        var profile = SteeringWheelDefaultProfileXmlContainer.Create(identifier, Guid.NewGuid()).ProfileXML;
        profile.rotaryModes[1] = AbsoluteEncoder.AbsoluteEncoderMode.Incremental;
        profile.clutchBitepointRight = 70;

        wheel.ApplyProfile(profile, false);

        Assert.Equal((byte)AbsoluteEncoder.AbsoluteEncoderMode.Incremental, simulatedWheel.RotaryMode(1));
        Assert.Equal(AbsoluteEncoder.AbsoluteEncoderMode.Incremental, wheel.InputHolder.GetAbsoluteEncoders()[1].mode);
        // clutchBitepointRight lands on clutch 1; clutch 0 keeps its default of 50.
        Assert.Equal(50, simulatedWheel.ClutchBitePoint(0));
        Assert.Equal(70, simulatedWheel.ClutchBitePoint(1));
    }

    [Fact]
    public void AProfileBuiltFromTheWheelKeepsItsEncoderLedsInactiveColour()
    {
        PlugWheel();
        var active = new LedColor(new Color(1f, 0f, 0f), 128);
        var inactive = new LedColor(new Color(0f, 0f, 1f), 128);
        wheel.ledControlService.SetAbsoluteEncoderLedsColor(1, active, inactive);

        var profile = new RenroTorSteeringWheelProfileXML(wheel);

        // rotaryLeds1 holds encoder 1's LEDs.
        Assert.Equal(inactive, profile.rotaryLeds1[0].inactiveColor);
    }

    [Fact]
    public void DeviceIdentifiersOfOneModelAreOneKey()
    {
        // Two identifiers with the same type, class and manufacturer hash and compare equal, so
        // the set keeps one.
        var keys = new HashSet<RenroTorDeviceIdentifier>
        {
            new RenroTorDeviceIdentifier(SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin),
            new RenroTorDeviceIdentifier(SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin)
        };

        Assert.Single(keys);
    }
}
