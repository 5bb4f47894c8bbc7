using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Xunit;

// The sim data buffer of a wheel LED group, used as the LED service uses it: each rule's sim data is
// added and the rule registered, the rules ask for slots by level, the buffer is built and then sent
// (the sender clears dirty).
public class SimDataBufferTests
{
    static LedPriorityHandler<KeyShort> Rule(SteeringWheelSimDataBuffer buffer, ISimData simData, KeyShort key, int level)
    {
        var rule = new LedPriorityHandler<KeyShort>(key, new LedPriority { activeValue = 1 }, level);
        buffer.AddSimDataObject(simData);
        buffer.RegisterLedPriorityHandler(simData, rule);
        return rule;
    }

    static SimDataObject<KeyShort> Data(KeyShort key) => SimDataTranslatorSimple.GetValueDataDictionary(key);

    [Fact]
    public void SlotsGoToTheMostImportantDataAndOnlyChangedValuesAreWrittenAndSent()
    {
        // Slots are handed out smallest first, once per data, and the rules send them as their
        // dependency.
        var rpm = new SteeringWheelSimDataBuffer(10, SteeringWheelLedGroupType.RPM);
        var drs = Data(KeyShort.DRS);
        var rev = Data(KeyShort.OrigRevPercent);
        var drsRule = Rule(rpm, drs, KeyShort.DRS, 10);
        var revRule = Rule(rpm, rev, KeyShort.OrigRevPercent, 20);

        Assert.True(rpm.GetIndexForSimData(drs, 10));
        Assert.True(rpm.GetIndexForSimData(rev, 20));
        Assert.True(rpm.GetIndexForSimData(drs, 10));

        var led = new SteeringWheelRpmLed();
        led.priorities[0] = drsRule.Priority;
        led.priorities[1] = revRule.Priority;
        var command = led.ToRpmPrioritiesUsbCommandStruct();
        Assert.Equal(0, command.priority1.DependencyIndex);
        Assert.Equal(1, command.priority2.DependencyIndex);
        Assert.Equal(255, command.priority3.DependencyIndex);

        drs.UpdateSimData(KeyShort.DRS, true);
        rev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.5, false, 2));
        rpm.BuildSimDataBuffer();
        Assert.Equal(new ushort[] { 10000, 5000, 0, 0, 0, 0, 0, 0, 0, 0 }, rpm.SimDataBuffer);
        Assert.True(rpm.dirty);

        // Only a changed value is rewritten and marks the buffer for sending.
        var push = new SteeringWheelSimDataBuffer(10, SteeringWheelLedGroupType.PushButton);
        var pushRev = Data(KeyShort.OrigRevPercent);
        Rule(push, pushRev, KeyShort.OrigRevPercent, 0);
        push.GetIndexForSimData(pushRev, 0);
        pushRev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.25, false, 2));
        push.BuildSimDataBuffer();
        push.dirty = false;

        push.BuildSimDataBuffer();
        Assert.False(push.dirty);

        pushRev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.75, false, 2));
        push.BuildSimDataBuffer();
        Assert.True(push.dirty);
        Assert.Equal(7500, push.SimDataBuffer[0]);

        // A full buffer gives the slot of the least important data to more important data.
        var full = new SteeringWheelSimDataBuffer(2, SteeringWheelLedGroupType.RPM);
        var fullRev = Data(KeyShort.OrigRevPercent);
        var fullDrsAllowed = Data(KeyShort.DrsAllowed);
        var fullDrs = Data(KeyShort.DRS);
        var fullRevRule = Rule(full, fullRev, KeyShort.OrigRevPercent, 20);
        var fullDrsAllowedRule = Rule(full, fullDrsAllowed, KeyShort.DrsAllowed, 10);
        var fullDrsRule = Rule(full, fullDrs, KeyShort.DRS, 1);
        full.GetIndexForSimData(fullRev, 20);
        full.GetIndexForSimData(fullDrsAllowed, 10);

        // Two passes of the LED service, each asking for every rule's slot by level.
        for (int pass = 0; pass < 2; pass++)
        {
            full.GetIndexForSimData(fullDrs, 1);
            full.GetIndexForSimData(fullDrsAllowed, 10);
        }

        Assert.Equal(0, fullDrsRule.Priority.gameDataBufferIndex);
        Assert.Equal(1, fullDrsAllowedRule.Priority.gameDataBufferIndex);
        Assert.Equal(255, fullRevRule.Priority.gameDataBufferIndex);
        // Nothing less important than it is left to give way.
        Assert.False(full.GetIndexForSimData(fullRev, 20));
        Assert.Equal(255, fullRevRule.Priority.gameDataBufferIndex);

        // The first request of more important data gets its slot, passing over data that holds none.
        var first = new SteeringWheelSimDataBuffer(2, SteeringWheelLedGroupType.RPM);
        var firstRev = Data(KeyShort.OrigRevPercent);
        var firstDrsAllowed = Data(KeyShort.DrsAllowed);
        var firstDrs = Data(KeyShort.DRS);
        var firstRevRule = Rule(first, firstRev, KeyShort.OrigRevPercent, 20);
        Rule(first, firstDrsAllowed, KeyShort.DrsAllowed, 10);
        first.GetIndexForSimData(firstRev, 20);
        first.GetIndexForSimData(firstDrsAllowed, 10);
        Rule(first, Data(KeyShort.Gear), KeyShort.Gear, 30);
        var firstDrsRule = Rule(first, firstDrs, KeyShort.DRS, 1);

        Assert.True(first.GetIndexForSimData(firstDrs, 1));
        Assert.Equal(0, firstDrsRule.Priority.gameDataBufferIndex);
        Assert.Equal(255, firstRevRule.Priority.gameDataBufferIndex);

        // Cleared slots are sent as zeros and the next build writes the values back.
        var flag = new SteeringWheelSimDataBuffer(18, SteeringWheelLedGroupType.Flag);
        var flagDrs = Data(KeyShort.DRS);
        Rule(flag, flagDrs, KeyShort.DRS, 0);
        flag.GetIndexForSimData(flagDrs, 0);
        flagDrs.UpdateSimData(KeyShort.DRS, true);
        flag.BuildSimDataBuffer();
        flag.dirty = false;

        flag.ClearBuffer();
        Assert.True(flag.SimDataBuffer.All(value => value == 0));
        Assert.True(flag.dirty);

        flag.dirty = false;
        flag.BuildSimDataBuffer();
        Assert.True(flag.dirty);
        Assert.Equal(10000, flag.SimDataBuffer[0]);
    }
}
