using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Preset;
using RaceHub.Start.Scenes.Shell;
using RaceHub.Start.Scenes.SteeringWheel;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The rules the shift-light page rests on: the light patterns (rulesets), the presets of the row of 15 limit
// sliders and the linear preset the LEDs follow when no limits come from the game.
public class ShiftLightRuleTests
{
    readonly List<(float value, int index)> reported = new List<(float, int)>();

    SliderGroupHandler Limits(ShiftLightDropdownSettings pattern)
    {
        // Clears the scene so "RevLimits" below finds only this group.
        Host.Reset();
        var g = new GameObject("RevLimits");
        // The group stays inactive until its 15 sliders are set, so it starts with all of them in
        // place.
        g.SetActive(false);
        var sliders = Enumerable.Range(0, 15).Select(i => WheelWidgets.Slider(g.transform, "Limit" + i)).ToList();
        var group = g.AddComponent<SliderGroupHandler>().Set("sliders", sliders);
        g.SetActive(true);
        group.SetNewRuleset(SliderGroupRuleset.GetRulesetFromShiftLightSetting(pattern), true);
        group.AddSliderDragAction((value, index) => reported.Add((value, index)));
        return group;
    }

    static List<float> Convert(ShiftLightDropdownSettings pattern, List<float> values)
        => SliderGroupRuleset.GetRulesetFromShiftLightSetting(pattern).ConvertValuesFromLeftToRightToRuleset(values);

    [Fact]
    public void PatternsPlaceAscendingLimitsFromTheLeftFromTheCentreOrFromBothEnds()
    {
        var steps = Enumerable.Range(0, 15).Select(i => (float)i).ToList();

        Assert.Equal(steps, Convert(ShiftLightDropdownSettings.LEFTTORIGHT, steps));
        // Mirrored patterns have 8 steps, spread over the 15 values: step d takes value 2d.
        Assert.Equal(new float[] { 14, 12, 10, 8, 6, 4, 2, 0, 2, 4, 6, 8, 10, 12, 14 }, Convert(ShiftLightDropdownSettings.CENTERTOSIDE, steps));
        Assert.Equal(new float[] { 0, 2, 4, 6, 8, 10, 12, 14, 12, 10, 8, 6, 4, 2, 0 }, Convert(ShiftLightDropdownSettings.SIDETOCENTER, steps));
    }

    [Fact]
    public void APresetSetsAndReportsEveryLimitOnItsCurveInThePatternsOrder()
    {
        SliderGroupHandler limits = Limits(ShiftLightDropdownSettings.CENTERTOSIDE);

        limits.SetSliderValuesExponential(2f);

        List<float> values = limits.GetSliderValuesAsList();
        // The centre takes step 0 of the curve, (1/15)^2 = 1/225, and each end the last step,
        // (15/15)^2 = 1.
        Assert.Equal(1f / 225f, values[7], 5);
        Assert.Equal(1f, values[0], 5);
        // Index 3 and index 11 lie 4 places either side of the centre and mirror each other.
        Assert.Equal(values[3], values[11]);
        // Every one of the 15 limits is reported exactly once.
        Assert.Equal(Enumerable.Range(0, 15), reported.Select(r => r.index).OrderBy(i => i));

        reported.Clear();
        limits.SetSliderValuesExponentialInverse(1.5f);
        // On the inverse curve the centre gets 1 - (14/15)^1.5.
        Assert.Equal(1f - (float)System.Math.Pow(14f / 15f, 1.5f), limits.GetSliderValuesAsList()[7], 5);
        // Only limits that move are reported: both ends stay at the top.
        Assert.Equal(Enumerable.Range(1, 13), reported.Select(r => r.index).OrderBy(i => i));
    }

    [Fact]
    public void DraggingALightOfAMirroredPatternMovesAndReportsItsMirrorImage()
    {
        SliderGroupHandler limits = Limits(ShiftLightDropdownSettings.SIDETOCENTER);

        // Setting the value acts as a drag and runs the drag action.
        Host.FindPath("RevLimits/Limit2").GetComponent<Slider>().value = 0.4f;

        Assert.Equal(0.4f, limits.GetSliderValuesAsList()[12]);
        // In SIDETOCENTER index 2 mirrors index 14 - 2 = 12, and both are reported in that order.
        Assert.Equal(new[] { (0.4f, 2), (0.4f, 12) }, reported);
        Assert.Equal(2, limits.GetSliderWithHighestValueIndex());
    }

    [Fact]
    public void WithoutTheGamesLimitsTheLightsSpreadFrom75To96PercentAndBlinkAt98()
    {
        ShiftLightPresetLinear preset = ShiftLightPresetService.GetLinearPreset(Sim_ID.None);

        List<float> limits = preset.GetValues(15);
        // The limits rise by (96 - 75) / 14 = 1.5 per light: 75, 76.5, … 96.
        Assert.Equal(75f, limits[0]);
        Assert.Equal(76.5f, limits[1], 4);
        Assert.Equal(96f, limits[14], 4);
        Assert.Equal(98f, preset.BlinkValue);
        // A single light takes the top value, 96.
        Assert.Equal(new List<float> { 96f }, preset.GetValues(1));
    }
}
