/*
 * Checks the developer switches. The autopilot must reach campaign level 2 on its own, and level
 * jumps, distance jumps, invulnerability and unlimited fuel must each change game state as named.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class DeveloperTests : SceneTest
{
    [Fact]
    public void AutoPilotFliesALevelOnItsOwn()
    {
        Start();
        Press(KeyCode.Return);
        Game.AutoPilot = true;
        Frames(4000, () => Game.CampaignLevel == 2);
        Assert.Equal(2, Game.CampaignLevel);
        Assert.Equal(FlightState.Flying, Game.State);
        Assert.True(Game.Score >= 2500);
    }

    [Fact]
    public void DeveloperCallsDoWhatTheirNamesSay()
    {
        Start();
        // Level 101 is rejected and level 42 is accepted.
        Assert.False(Game.StartDeveloperLevel(101));
        Assert.True(Game.StartDeveloperLevel(42));
        Assert.Equal(42, Game.CampaignLevel);
        Assert.Equal(FlightState.Flying, Game.State);
        Game.JumpTo(300f);
        Assert.Equal(300f, Game.Distance);
        Game.DeveloperInvulnerable = true;
        Frames(200);
        // While invulnerable, Damage returns false and all 3 lives stay; once it is switched off,
        // Damage returns true and a life is lost.
        Assert.False(Game.Damage());
        Assert.Equal(3, Game.Lives);
        Game.DeveloperUnlimitedFuel = true;
        Frames(2);
        Assert.Equal(100f, Game.Fuel);
        Game.DeveloperInvulnerable = false;
        Assert.True(Game.Damage());
        Assert.Equal(2, Game.Lives);
    }
}
}
