using System;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Xunit;

// What the games publish (GlobalSimData) as the LED service takes it: its subscriptions pull the
// values and translate them into the numbers the wheel compares with its limits.
public class SimDataTranslationTests : IDisposable
{
    public SimDataTranslationTests()
    {
        GlobalSimData.Clear();
    }

    public void Dispose()
    {
        SimDataSubscriptionService.SimDataSubscriptions.TryRemove(KeyShort.RPM_Bar, out _);
        SimDataSubscriptionService.SimDataSubscriptions.TryRemove(KeyShort.Gear, out _);
        GlobalSimData.Clear();
    }

    // The subscriptions the LED service adds for itself (AddCriticalSimSubscriptionsIfMissing).
    static SimDataCustomDoubleAsPercent<KeyShort> RevBar()
    {
        SimDataSubscriptionService.SimDataSubscriptions.TryAdd(KeyShort.RPM_Bar, new SimDataCustomDoubleAsPercent<KeyShort>(KeyShort.RPM_Bar, new CustomDouble()));
        return (SimDataCustomDoubleAsPercent<KeyShort>)SimDataSubscriptionService.SimDataSubscriptions[KeyShort.RPM_Bar];
    }

    static SimDataGear<KeyShort> Gear()
    {
        SimDataSubscriptionService.SimDataSubscriptions.TryAdd(KeyShort.Gear, new SimDataGear<KeyShort>(KeyShort.Gear, "N"));
        return (SimDataGear<KeyShort>)SimDataSubscriptionService.SimDataSubscriptions[KeyShort.Gear];
    }

    // A shift light's limit as it is sent to the wheel.
    static ushort Limit(float percent) => new SteeringWheelRpmLed { RpmActiveLimit = percent }.ToRpmLedUsbCommandStruct().RpmActiveLimit;

    [Fact]
    public void TheRevBarAndGearReachTheWheelInItsScaleAndClearingPutsThemBackToNoData()
    {
        var bar = RevBar();
        var gear = Gear();
        GlobalSimData.SetMaxRPM(12000);
        GlobalSimData.UpdateRPM(9000, true);

        SimDataSubscriptionService.UpdateAllSubscriptions();
        Assert.True(bar.Dirty);
        Assert.Equal(Limit(75f), bar.GetSimDataBufferValue());

        // Over the shift point the LED service forces 110 %, the blink limit of sim control.
        bar.UpdateSimData(KeyShort.RPM_Bar, new CustomDouble(1.1, false, 2));
        Assert.Equal(Limit(110f), bar.GetSimDataBufferValue());

        // Clearing the sim data puts every subscription back to no data and marks it changed.
        GlobalSimData.SetMaxRPM(10000);
        GlobalSimData.UpdateRPM(5000, true);
        GlobalSimData.UpdateGear(4);
        SimDataSubscriptionService.UpdateAllSubscriptions();
        Assert.Equal(4, gear.GetSimDataBufferValue());
        bar.Dirty = false;
        gear.Dirty = false;

        SimDataSubscriptionService.ClearAllSimDataValues();

        Assert.Equal(0, bar.GetSimDataBufferValue());
        Assert.Equal("N", gear.Gear);
        Assert.True(bar.Dirty);
        Assert.True(gear.Dirty);
    }
}
