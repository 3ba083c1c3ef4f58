/*
 * Plays a campaign level to its end through the scene. From a restored flight 60 short of the
 * bridge, with the developer's invulnerability on, holding fire brings the bridge to zero health
 * for 1000 points. Flying on then carries the run into level 2 without leaving flight, and the
 * level's score, medal and unlock progress are recorded and saved. A second test checks that
 * NextMission moves from level 4 to 5.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class LevelTests : SceneTest
{
    [Fact]
    public void ShootTheBridgeDownCompleteTheLevelAndFlyOnIntoTheNext()
    {
        Start();
        Press(KeyCode.Return);
        Game.DeveloperInvulnerable = true;
        var snapshot = Game.CaptureFlight();
        snapshot.position = RiverRoute.Point(Game.Mission.Bridge - 60f);
        // The route is set to position.z minus offset so the snapshot stays consistent and
        // RestoreFlight accepts it.
        snapshot.route = snapshot.position.z - snapshot.offset;
        Assert.True(Game.RestoreFlight(snapshot));
        StandIn.Hold(KeyCode.Space);
        Frames(90, () => Game.BridgeHealth == 0);
        StandIn.Release(KeyCode.Space);
        Assert.Equal(0, Game.BridgeHealth);
        Assert.Equal(1000, Game.Score);
        Assert.Contains("GEÇİT AÇIK — DEVAM ET", Screen);
        Frames(400, () => Game.CampaignLevel == 2);
        Assert.Equal(FlightState.Flying, Game.State);
        Assert.Equal(2500, Game.Score);
        Assert.Equal(1, Game.BridgesPassed);
        Assert.Equal(2500, Game.LevelScore(1));
        Assert.Equal(3, Game.LevelMedal(1));
        Assert.Equal(1, Game.Settings.unlocked);
        Assert.Equal(2, Game.Settings.highestLevel);
        Assert.Equal(2, Game.Settings.resumeLevel);
        Assert.Contains("\"resumeLevel\": 2", File.ReadAllText(Path.Combine(Data, "river-progress-v1.json")));
        Assert.Equal(Game.Mission.bridgeHits, Game.BridgeHealth);
        float distance = Game.Distance;
        Frames(60);
        Assert.True(Game.Distance > distance + 15f);
        Assert.Contains("002 / 100 · TUR 1 · Zümrüt Orman", Screen);
    }

    [Fact]
    public void NextMissionFliesTheNextLevel()
    {
        Start();
        Assert.True(Game.StartDeveloperLevel(4));
        Game.NextMission();
        Assert.Equal(5, Game.CampaignLevel);
        Assert.Equal(FlightState.Flying, Game.State);
    }
}
}
