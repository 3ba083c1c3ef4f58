using System.Collections.Generic;
using Xunit;

namespace RiverStrike.Tests {
public class RulesTests
{
    [Fact]
    public void SimulationClockStepsFixedFramesAndDropsStalls()
    {
        var clock = new RiverSimulationClock(); var steps = new List<float>();
        Assert.True(clock.Advance(1 / 30d, steps.Add));
        Assert.Equal(2, steps.Count);
        Assert.All(steps, s => Assert.Equal((float)RiverSimulationClock.Step, s));
        Assert.False(clock.Advance(.26, steps.Add));
        Assert.Equal(2, steps.Count);
        Assert.Equal(0f, clock.Remainder);
    }
}
}
