using System;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Xunit;

// The LED priority handlers as the LED service uses them: registered on the subscription of their sim
// value, which tells them every new value; they are then active (chosen for the wheel) or not.
public class LedPriorityTests : IDisposable
{
    public LedPriorityTests()
    {
        GlobalSimData.Clear();
    }

    public void Dispose()
    {
        SimDataSubscriptionService.SimDataSubscriptionsFlags.TryRemove(FIA_Flags.BlueFlag, out _);
        SimDataSubscriptionService.SimDataSubscriptions.TryRemove(KeyShort.DRS, out _);
        GlobalSimData.Clear();
    }

    [Fact]
    public void AnLedRuleFollowsTheValueOfItsSimDataAndAFlagRuleItsFlag()
    {
        // A rule on the rev percent: active above its active value, blinking above its blink value.
        var rev = SimDataTranslatorSimple.GetValueDataDictionary(KeyShort.OrigRevPercent);
        var revRule = new LedPriorityHandler<KeyShort>(KeyShort.OrigRevPercent, new LedPriority
        {
            activeValue = ConverterUtil.ToUshortWithPercent(50f, true, true),
            blinkValue = ConverterUtil.ToUshortWithPercent(90f, true, true)
        }, 0);
        rev.RegisterLedPriorityHandler(revRule);

        rev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.5, false, 2));
        Assert.False(revRule.IsActive);

        rev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.6, false, 2));
        Assert.True(revRule.ActiveValueMet);
        Assert.False(revRule.BlinkValueMet);

        rev.UpdateSimData(KeyShort.OrigRevPercent, new CustomDouble(0.95, false, 2));
        Assert.True(revRule.BlinkValueMet);

        // The DRS rule of the test pattern, as SetTestLedPriorities builds it: on while DRS is above 1,
        // following the DRS the game publishes.
        var drsRule = new LedPriorityHandler<KeyShort>(KeyShort.DRS, new LedPriority { activeValue = 1 }, 10);
        SimDataSubscriptionService.SimDataSubscriptions.TryAdd(KeyShort.DRS, SimDataTranslatorSimple.GetValueDataDictionary(KeyShort.DRS));
        SimDataSubscriptionService.SimDataSubscriptions[KeyShort.DRS].RegisterLedPriorityHandler(drsRule);

        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, true);
        SimDataSubscriptionService.UpdateAllSubscriptions();
        Assert.True(drsRule.IsActive);

        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, false);
        SimDataSubscriptionService.UpdateAllSubscriptions();
        Assert.False(drsRule.IsActive);

        // A flag group rule, as the flag lights panel builds it (active value 0): active while its
        // flag is shown.
        var flagRule = new SteeringWheelFlagLedGroupPriorityHandler<FIA_Flags>(FIA_Flags.BlueFlag, 0, 0,
            new LedColor(new UnityEngine.Color(0f, 0f, 1f)), false, new[] { true, true, false, false, true, true }, 100, new LedColor());
        SimDataSubscriptionService.SimDataSubscriptionsFlags.TryAdd(FIA_Flags.BlueFlag, SimDataTranslatorSimple.GetValueFlagDictionary(FIA_Flags.BlueFlag));
        var flag = SimDataSubscriptionService.SimDataSubscriptionsFlags[FIA_Flags.BlueFlag];
        flag.RegisterLedPriorityHandler(flagRule);
        flag.Dirty = false;

        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
        SimDataSubscriptionService.UpdateAllSubscriptions();
        Assert.True(flagRule.IsActive);
        Assert.True(flag.Dirty);

        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
        SimDataSubscriptionService.UpdateAllSubscriptions();
        Assert.False(flagRule.IsActive);
    }
}
