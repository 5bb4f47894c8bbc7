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
    public void SlotsAreHandedOutSmallestFirstOncePerDataAndTheRulesSendThemAsTheirDependency()
    {
        var buffer = new SteeringWheelSimDataBuffer(10, SteeringWheelLedGroupType.RPM);
        var drs = Data(KeyShort.DRS);
        var rev = Data(KeyShort.OrigRevPercent);
        var drsRule = Rule(buffer, drs, KeyShort.DRS, 10);
        var revRule = Rule(buffer, rev, KeyShort.OrigRevPercent, 20);

        Assert.True(buffer.GetIndexForSimData(drs, 10));
        Assert.True(buffer.GetIndexForSimData(rev, 20));
        Assert.True(buffer.GetIndexForSimData(drs, 10));

        var led = new SteeringWheelRpmLed();
        led.priorities[0] = drsRule.Priority;
        led.priorities[1] = revRule.Priority;
        var command = led.ToRpmPrioritiesUsbCommandStruct();
        Assert.Equal(0, command.priority1.DependencyIndex);
        Assert.Equal(1, command.priority2.DependencyIndex);
        Assert.Equal(255, command.priority3.DependencyIndex);

        drs.UpdateSimData(KeyShort.DRS, true);
        rev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.5, false, 2));
        buffer.BuildSimDataBuffer();
        Assert.Equal(new ushort[] { 10000, 5000, 0, 0, 0, 0, 0, 0, 0, 0 }, buffer.SimDataBuffer);
        Assert.True(buffer.dirty);
    }

    [Fact]
    public void OnlyAChangedValueIsRewrittenAndMarksTheBufferForSending()
    {
        var buffer = new SteeringWheelSimDataBuffer(10, SteeringWheelLedGroupType.PushButton);
        var rev = Data(KeyShort.OrigRevPercent);
        Rule(buffer, rev, KeyShort.OrigRevPercent, 0);
        buffer.GetIndexForSimData(rev, 0);
        rev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.25, false, 2));
        buffer.BuildSimDataBuffer();
        buffer.dirty = false;

        buffer.BuildSimDataBuffer();
        Assert.False(buffer.dirty);

        rev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.75, false, 2));
        buffer.BuildSimDataBuffer();
        Assert.True(buffer.dirty);
        Assert.Equal(7500, buffer.SimDataBuffer[0]);
    }

    [Fact]
    public void AFullBufferGivesTheSlotOfTheLeastImportantDataToMoreImportantData()
    {
        var buffer = new SteeringWheelSimDataBuffer(2, SteeringWheelLedGroupType.RPM);
        var rev = Data(KeyShort.OrigRevPercent);
        var drsAllowed = Data(KeyShort.DrsAllowed);
        var drs = Data(KeyShort.DRS);
        var revRule = Rule(buffer, rev, KeyShort.OrigRevPercent, 20);
        var drsAllowedRule = Rule(buffer, drsAllowed, KeyShort.DrsAllowed, 10);
        var drsRule = Rule(buffer, drs, KeyShort.DRS, 1);
        buffer.GetIndexForSimData(rev, 20);
        buffer.GetIndexForSimData(drsAllowed, 10);

        // Two passes of the LED service, each asking for every rule's slot by level.
        for (int pass = 0; pass < 2; pass++)
        {
            buffer.GetIndexForSimData(drs, 1);
            buffer.GetIndexForSimData(drsAllowed, 10);
        }

        Assert.Equal(0, drsRule.Priority.gameDataBufferIndex);
        Assert.Equal(1, drsAllowedRule.Priority.gameDataBufferIndex);
        Assert.Equal(255, revRule.Priority.gameDataBufferIndex);
        // Nothing less important than it is left to give way.
        Assert.False(buffer.GetIndexForSimData(rev, 20));
        Assert.Equal(255, revRule.Priority.gameDataBufferIndex);
    }

    [Fact]
    public void ClearedSlotsAreSentAsZerosAndTheNextBuildWritesTheValuesBack()
    {
        var buffer = new SteeringWheelSimDataBuffer(18, SteeringWheelLedGroupType.Flag);
        var drs = Data(KeyShort.DRS);
        Rule(buffer, drs, KeyShort.DRS, 0);
        buffer.GetIndexForSimData(drs, 0);
        drs.UpdateSimData(KeyShort.DRS, true);
        buffer.BuildSimDataBuffer();
        buffer.dirty = false;

        buffer.ClearBuffer();
        Assert.True(buffer.SimDataBuffer.All(value => value == 0));
        Assert.True(buffer.dirty);

        buffer.dirty = false;
        buffer.BuildSimDataBuffer();
        Assert.True(buffer.dirty);
        Assert.Equal(10000, buffer.SimDataBuffer[0]);
    }
}
