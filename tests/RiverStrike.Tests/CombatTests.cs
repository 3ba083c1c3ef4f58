/*
 * Tests combat, bombing and refuelling by starting a scene, picking live targets by name, moving
 * the plane with JumpTo and running it frame by frame through the SceneTest helpers. Each test
 * asserts that Hunt, given a target and a stop condition, returns true, then checks score, lives,
 * bombs, fuel and on-screen text. Most tests set DeveloperInvulnerable so the plane lasts through
 * the attack. Two tests edit a captured flight snapshot and restore it to set score or fuel
 * directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class CombatTests : SceneTest
{
    [Fact]
    public void ABoatFallsToTwoHitsAndFiveThousandPointsGiveAnAirframe()
    {
        Start();
        Press(KeyCode.Return);
        var snapshot = Game.CaptureFlight();
        // The boat's 150 points take the score from 4900 to 5050, past the reward mark of 5000,
        // which is why one extra life is expected below.
        snapshot.score = 4900; snapshot.reward = 5000;
        Assert.True(Game.RestoreFlight(snapshot));
        Frames(1);
        Game.DeveloperInvulnerable = true;
        // Picks the nearest active boat more than 80 units ahead, so it has been neither passed
        // nor reached.
        var boat = Targets("Patrol boat").Where(t => t.gameObject.activeSelf && t.position.z > Game.Distance + 80).OrderBy(t => t.position.z).First();
        var pips = boat.GetComponentsInChildren<Renderer>().Where(r => r.name == "Armour indicator").ToArray();
        Assert.Equal(2, pips.Length);
        Game.JumpTo(boat.position.z - 45f);
        // This hunt stops once the second pip's material is named metal; the boat must still be
        // alive, and the first pip must show shotMaterial.
        Assert.True(Hunt(boat, () => pips[1].sharedMaterial.name == "metal"));
        Assert.True(boat);
        Assert.Equal("shotMaterial", pips[0].sharedMaterial.name);
        // !boat uses Object's bool conversion, so it becomes true only once the boat is destroyed.
        Assert.True(Hunt(boat, () => !boat));
        Assert.Equal(5050, Game.Score);
        Assert.Equal(4, Game.Lives);
        Assert.Contains("+1 UÇAK · İKMAL DESTEĞİ", Screen);
    }

    [Theory]
    [InlineData("Helicopter patrol")]
    [InlineData("Enemy interceptor")]
    [InlineData("Hot air balloon")]
    public void AirTargetsCanBeShotDown(string kind)
    {
        Start();
        Assert.True(Game.StartDeveloperLevel(2));
        Game.DeveloperInvulnerable = true;
        Game.AutoPilot = true;
        var all = Targets(kind);
        Frames(3000, () => all.Any(t => t.gameObject.activeSelf));
        Game.AutoPilot = false;
        var target = all.First(t => t.gameObject.activeSelf);
        int score = Game.Score;
        Assert.True(Hunt(target, () => !target));
        // The check uses >= because other points may be earned meanwhile; a balloon must give at
        // least 60 and the other kinds at least 150.
        Assert.True(Game.Score >= score + (kind == "Hot air balloon" ? 60 : 150));
    }

    [Fact]
    public void TheBridgeTankCanBeShotFromItsBank()
    {
        Start();
        Press(KeyCode.Return);
        Game.DeveloperInvulnerable = true;
        var tank = Targets("Bridge road tank")[0];
        float bridge = Game.Mission.Bridge;
        Game.JumpTo(bridge - 240f);
        // Fly up along the tank's own bank; in the last 70 before the bridge, turn toward it and fire.
        for (int i = 0; i < 900 && tank; i++)
        {
            // The tank's side is chosen by comparing its x with the river centre at the bridge.
            bool left = tank.position.x < RiverRoute.Center(bridge);
            float ahead = Game.Distance + 40f, bank = RiverRoute.Center(ahead) + (left ? -1 : 1) * (RiverRoute.Width(ahead) - 3f);
            // All three keys are released each frame, so only this frame's choice stays held.
            foreach (var key in new[] { KeyCode.A, KeyCode.D, KeyCode.Space }) StandIn.Release(key);
            if (bridge - Game.Distance < 70f) { StandIn.Hold(left ? KeyCode.A : KeyCode.D); StandIn.Hold(KeyCode.Space); }
            else if (Mathf.Abs(bank - Game.Player.position.x) > .5f) StandIn.Hold(bank > Game.Player.position.x ? KeyCode.D : KeyCode.A);
            // Within 25 of the bridge the plane is pulled back to 70 before it, so the turning run
            // repeats until the tank falls or 900 frames pass.
            if (bridge - Game.Distance < 25f) Game.JumpTo(bridge - 70f);
            StandIn.Frame();
        }
        Assert.False(tank);
        Assert.Equal(150, Game.Score);
    }

    [Fact]
    public void BombsClearTheBlastAndBreakTheBridgeInRange()
    {
        Start();
        Press(KeyCode.Return);
        Game.DeveloperInvulnerable = true;
        var boat = Targets("Patrol boat").Where(t => t.gameObject.activeSelf && t.position.z > Game.Distance + 80).OrderBy(t => t.position.z).First();
        Game.JumpTo(boat.position.z - 30f);
        Frames(2);
        var near = Targets("Patrol boat").Where(t => t.gameObject.activeSelf && RiverContactRules.InBlast(t.position, Game.Player.position)).ToArray();
        Assert.NotEmpty(near);
        Press(KeyCode.LeftShift);
        // One bomb is spent here, and the bridge keeps its health of 2 because it is out of range.
        Assert.Equal(2, Game.Bombs);
        Assert.Equal(2, Game.BridgeHealth);
        Assert.All(near, t => Assert.False(t));
        Assert.Equal(150 * near.Length, Game.Score);
        Game.JumpTo(Game.Mission.Bridge - 45f);
        Frames(2);
        Press(KeyCode.LeftShift);
        Assert.Equal(1, Game.Bombs);
        // From 45 before the bridge, the second bomb takes the bridge from 2 health to 0.
        Assert.Equal(0, Game.BridgeHealth);
        Assert.True(Game.Score >= 1000 + 150 * near.Length);
        Press(KeyCode.LeftShift);
        Press(KeyCode.RightShift);
        // With one bomb left, both shift keys are pressed, and the count must end at zero.
        Assert.Equal(0, Game.Bombs);
    }

    [Fact]
    public void RefuelOverADepotAndCrashWhenTheTankRunsDry()
    {
        Start();
        Press(KeyCode.Return);
        var snapshot = Game.CaptureFlight();
        var depot = Targets("Fuel supply").Where(t => t.gameObject.activeSelf && t.position.z > Game.Distance + 60).OrderBy(t => t.position.z).First();
        Game.JumpTo(depot.position.z - 30f);
        float fuel = Game.Fuel;
        StandIn.Hold(KeyCode.S);
        Assert.True(Hunt(depot, () => Game.Refueling, false, 200));
        Frames(5);
        Assert.True(Game.Fuel > fuel);
        Assert.Contains("+ YAKIT İKMALİ", Screen);
        StandIn.Release(KeyCode.S);
        snapshot.fuel = .5f;
        // This restores the snapshot taken before refuelling but with 0.5 fuel, so the tank must
        // run dry within 30 frames and leave 2 lives.
        Assert.True(Game.RestoreFlight(snapshot));
        Frames(30);
        Assert.Equal(2, Game.Lives);
        Assert.Equal("Yakıt bitti", Game.Notice);
    }
}
}
