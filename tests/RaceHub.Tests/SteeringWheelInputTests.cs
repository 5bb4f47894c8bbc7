using QuavaVex.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Xunit;

// The wheel's input state as the wheel's report parser fills it (its counts as the wheel makes it); a
// setter that reports a change makes the wheel raise its input changed event.
public class SteeringWheelInputTests
{
    [Fact]
    public void TheHatSwitchShowsOnlyItsLatestDirectionAndReportsOnlyChanges()
    {
        var inputs = new SteeringWheelInputHolder(null, 20, 3, 6, 2, 2);
        var hat = inputs.GetKinkySwitches()[1];

        Assert.True(inputs.SetKinkySwitchHatSwitchInput(1, HatSwitchInput.Up));
        Assert.False(inputs.SetKinkySwitchHatSwitchInput(1, HatSwitchInput.Up));
        Assert.True(hat.up);

        Assert.True(inputs.SetKinkySwitchHatSwitchInput(1, HatSwitchInput.Right));
        Assert.True(hat.right);
        Assert.False(hat.up);

        Assert.True(inputs.SetKinkySwitchHatSwitchInput(1, HatSwitchInput.Centered));
        Assert.False(hat.right);
    }
}
