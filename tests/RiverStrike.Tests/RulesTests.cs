/*
 * Checks the pure rules without building a scene, so this class does not derive from SceneTest. It
 * covers the fixed-step clock, shot and contact geometry, flight snapshot validation and record
 * normalizing. It also covers weather by level, the river route, cue label placement, screen
 * layout, mesh simplifying and the obstacle map. Each test feeds hand-picked numbers to static
 * methods or small objects and compares exact or rounded results.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class RulesTests
{
    [Fact]
    public void SimulationClockStepsFixedFramesAndDropsStalls()
    {
        var clock = new RiverSimulationClock(); var steps = new List<float>();
        // 1/30 s yields exactly two steps of Step, and Advance reports true.
        Assert.True(clock.Advance(1 / 30d, steps.Add));
        Assert.Equal(2, steps.Count);
        Assert.All(steps, s => Assert.Equal((float)RiverSimulationClock.Step, s));
        // A .26 s gap counts as a stall: Advance returns false, adds no step and leaves no
        // remainder.
        Assert.False(clock.Advance(.26, steps.Add));
        Assert.Equal(2, steps.Count);
        Assert.Equal(0f, clock.Remainder);
    }

    [Fact]
    public void ShotHitTimeEntersTheBoxOrMisses()
    {
        // From (-5,0) to (5,0), against a box of half size 1 at the origin, the shot reaches x =
        // -1 at t = (-1 + 5) / 10 = .4. A start already inside gives 0. A path at y 2 passes above
        // and one ending at x -2 falls short, so both give infinity.
        Assert.Equal(.4f, RiverShotRules.HitTime(new Vector2(-5, 0), new Vector2(5, 0), new Vector2(1, 1)), 4);
        Assert.Equal(0f, RiverShotRules.HitTime(new Vector2(0, .5f), new Vector2(3, .5f), new Vector2(1, 1)));
        Assert.Equal(float.PositiveInfinity, RiverShotRules.HitTime(new Vector2(-5, 2), new Vector2(5, 2), new Vector2(1, 1)));
        Assert.Equal(float.PositiveInfinity, RiverShotRules.HitTime(new Vector2(-5, 0), new Vector2(-2, 0), new Vector2(1, 1)));
    }

    [Fact]
    public void ContactRulesSweepBlastAndFootprint()
    {
        // The segment runs at height 7 and the point lies at 0, yet it hits, so height plays no
        // part here; an offset of 1 on z counts and 3 does not.
        Assert.True(RiverContactRules.Swept(new Vector3(-10, 7, 0), new Vector3(10, 7, 0), new Vector3(0, 0, 1), new Vector2(2, 2)));
        Assert.False(RiverContactRules.Swept(new Vector3(-10, 7, 0), new Vector3(10, 7, 0), new Vector3(0, 0, 3), new Vector2(2, 2)));
        Assert.True(RiverContactRules.InBlast(new Vector3(31, 0, 0), Vector3.zero));
        Assert.False(RiverContactRules.InBlast(new Vector3(0, 0, 56), Vector3.zero));
        Assert.Equal(new Vector2(2, 4), RiverContactRules.Footprint(new GameObject("Empty"), 1.1f));
        var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        box.transform.localScale = new Vector3(4, 1, 10);
        var footprint = RiverContactRules.Footprint(box, 1.1f);
        Assert.Equal(2.5f, footprint.x, 3);
        Assert.Equal(4.6f, footprint.y, 3);
    }

    /// <summary>
    /// A baseline that ValidFlight accepts, with route 100 matching position.z 100.
    /// </summary>
    static RiverGame.FlightSnapshot Snapshot() => new RiverGame.FlightSnapshot {
        layout = 2, level = 1, lap = 1, lives = 3, bombs = 3, reward = 5000, fuel = 50, route = 100,
        position = new Vector3(0, 7, 100), speed = 22, targets = new RiverGame.TargetSnapshot[0],
        shots = new RiverGame.ShotSnapshot[0], shells = new RiverGame.ArtillerySnapshot[0] };

    [Fact]
    public void ValidFlightRefusesBrokenSnapshots()
    {
        Assert.True(RiverGame.ValidFlight(Snapshot()));
        Assert.False(RiverGame.ValidFlight(null));
        var broken = new System.Action<RiverGame.FlightSnapshot>[] {
            s => s.schema = 2, s => s.layout = 1, s => s.lives = 6, s => s.reward = 0, s => s.missionScore = 1,
            s => s.fuel = float.NaN, s => s.route = 900, s => s.position.z = 101, s => s.worldOffset = -1,
            s => s.birds = new RiverGame.BirdFlight[4], s => s.targets = null,
            s => s.shots = new[] { new RiverGame.ShotSnapshot { life = 4 } } };
        // Each change is applied to a fresh snapshot, so every case breaks a single field and must
        // still be refused on its own.
        foreach (var change in broken) { var s = Snapshot(); change(s); Assert.False(RiverGame.ValidFlight(s)); }
    }

    [Fact]
    public void NormalizeRecordsFixesLengthsAndClamps()
    {
        var data = new RiverGame.SavedData { bestRunScore = -5, scores = null, medals = new[] { 5, -1, 2, 9 }, levelScores = new int[120] };
        data.levelScores[0] = 100000000;
        // bestRunScore -5 becomes 0 and null scores become three zeros. Medals {5,-1,2,9} are cut
        // to three and clamped to {3,0,2}. The 120 level scores become 100, with the first capped
        // at 99999999.
        RiverGame.NormalizeRecords(data);
        Assert.Equal(0, data.bestRunScore);
        Assert.Equal(new int[3], data.scores);
        Assert.Equal(new[] { 3, 0, 2 }, data.medals);
        Assert.Equal(100, data.levelScores.Length);
        Assert.Equal(99999999, data.levelScores[0]);
        Assert.Equal(100, data.levelMedals.Length);
    }

    [Fact]
    public void WeatherPatternBringsFogWindAndWarnings()
    {
        // The first argument steps from 30 to 31 and from 60 to 61, where fog and wind begin, as
        // in the level-based weather tests.
        Assert.Equal(0f, RiverWeatherPattern.Fog(30, 250));
        Assert.Equal(.45f, RiverWeatherPattern.Fog(31, 250), 4);
        Assert.Equal(1f, RiverWeatherPattern.Fog(81, 250), 4);
        Assert.Equal(0f, RiverWeatherPattern.Wind(60, 330));
        Assert.Equal(-1.8f, RiverWeatherPattern.Wind(61, 330), 4);
        Assert.Equal(3.2f, RiverWeatherPattern.Wind(82, 330), 4);
        Assert.Equal(1, RiverWeatherPattern.Direction(61, 610));
        // Only the second argument differs: 200 warns and 150 does not.
        Assert.True(RiverWeatherPattern.Warning(61, 200, 22));
        Assert.False(RiverWeatherPattern.Warning(61, 150, 22));
    }

    [Fact]
    public void RouteMapsLegacyZJoinsItsCoursesAndKnowsSafeWater()
    {
        Assert.Equal(40f, RiverRoute.FromLegacyZ(40, 1));
        // Further along, the legacy mapping is a plain shift: 1100 gives 750 and 1150 gives 800,
        // each 350 less.
        Assert.Equal(750f, RiverRoute.FromLegacyZ(1100, 1), 3);
        Assert.Equal(800f, RiverRoute.FromLegacyZ(1150, 1), 3);
        RiverRoute.Configure(1);
        // Each seam between joined courses is probed just either side, and centre and width must
        // match to one decimal so the river has no step.
        foreach (float seam in new[] { 40f, RiverRoute.EndFor(1), RiverRoute.EndFor(1) + RiverRoute.EndFor(2) - 40f })
        {
            Assert.Equal(RiverRoute.Center(seam - .01f), RiverRoute.Center(seam + .01f), 1);
            Assert.Equal(RiverRoute.Width(seam - .01f), RiverRoute.Width(seam + .01f), 1);
        }
        Assert.True(RiverRoute.Safe(RiverRoute.Center(100), 100));
        Assert.False(RiverRoute.Safe(RiverRoute.Center(100) + RiverRoute.Width(100) - 1f, 100));
        float island = 422f; // level 1 has one island, midway between 330 and its end less 300, moved back 13
        Assert.False(RiverRoute.Safe(RiverRoute.Center(island), island));
        RiverRoute.Profile = 1; // the fixed layouts that Generate builds from: islands keep off the bridge
        Assert.True(RiverRoute.Island(RiverRoute.Center(RiverRoute.BridgeZ), RiverRoute.BridgeZ) < -.1f);
        RiverRoute.Profile = 2; // and lie inside the course (legacy z 1100 maps to 605)
        Assert.False(RiverRoute.Safe(RiverRoute.Center(605), 605));
    }

    [Fact]
    public void FlightCueLabelAvoidsTheControls()
    {
        var bounds = new Rect(0, 0, 1000, 800);
        // With no controls the label is 156 wide, centred (500 - 78 = 422), and placed 32 below
        // the point.
        Assert.Equal(new Rect(422, 332, 156, 24), RiverFlightCue.LabelRect(new Vector2(500, 300), bounds, 1, default, default, default));
        var left = new Rect(400, 320, 100, 100);
        // When the left control covers that place, the label moves above the point: 300 - 58 =
        // 242.
        Assert.Equal(242f, RiverFlightCue.LabelRect(new Vector2(500, 300), bounds, 1, left, default, default).y);
        // Near the bottom, 790 + 32 would overflow, so the label goes above at 732; for a point
        // past the edge at 840, the label's bottom lands on 800 (776 + 24).
        Assert.Equal(732f, RiverFlightCue.LabelRect(new Vector2(500, 790), bounds, 1, default, default, default).y, 3);
        Assert.Equal(776f, RiverFlightCue.LabelRect(new Vector2(500, 840), bounds, 1, default, default, default).y, 3);
    }

    [Fact]
    public void ScreenLayoutFitsLandscapeAndPortrait()
    {
        // A 1440×900 screen against 900 gives scale 2 and a 720×450 layout; the portrait case
        // keeps its x and y origin while width and height are halved.
        var wide = RiverScreenLayout.Flight(new Rect(0, 0, 1440, 900), 900, out float scale);
        Assert.Equal(2f, scale);
        Assert.Equal(new Rect(0, 0, 720, 450), wide);
        var tall = RiverScreenLayout.Flight(new Rect(0, 100, 840, 1400), 1600, out scale);
        Assert.Equal(2f, scale);
        Assert.Equal(new Rect(0, 100, 420, 700), tall);
        var menu = RiverScreenLayout.Menu(new Rect(0, 0, 1440, 900), 900, out scale);
        Assert.Equal(270f, menu.x, 3);
        Assert.Equal(420f, menu.width);
        Assert.Equal(52f / .75f, RiverScreenLayout.CameraSize(1.6f), 3);
    }

    [Fact]
    public void MeshLodMergesCellsAndDropsCollapsedTriangles()
    {
        var mesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(.1f, 0, 0), new Vector3(3, 0, 0), new Vector3(0, 0, 3) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        // With a cell of 1, the vertices 0 and .1 apart merge, so the first triangle collapses and
        // is dropped, and the second is re-indexed onto the three vertices left.
        var far = RiverMeshLod.Simplify(mesh, 1f);
        Assert.Equal(3, far.vertices.Length);
        Assert.Equal(new[] { 0, 1, 2 }, far.triangles);
    }

    [Fact]
    public void FlightObstaclesSliceTheAltitudeBandAndSweep()
    {
        var map = new GameObject("Obstacles").AddComponent<RiverFlightObstacles>();
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
        map.AddMesh(cube, Matrix4x4.TRS(new Vector3(10, 7, 50), Quaternion.identity, Vector3.one * 2), 3);
        map.AddMesh(cube, Matrix4x4.TRS(new Vector3(30, 1, 50), Quaternion.identity, Vector3.one * 2), 4);
        // Only the cube at height 7 spans the flight band; the one centred at 1 with size 2
        // reaches only 2 and is left out.
        Assert.Equal(1, map.Count);
        // Contact returns the id given to AddMesh on a hit, 0 for a miss, and 0 once the object is
        // inactive.
        Assert.Equal(3, map.Contact(new Vector3(10, 7, 40), new Vector3(10, 7, 60)));
        Assert.Equal(0, map.Contact(new Vector3(30, 7, 40), new Vector3(30, 7, 60)));
        map.gameObject.SetActive(false);
        Assert.Equal(0, map.Contact(new Vector3(10, 7, 40), new Vector3(10, 7, 60)));
    }
}
}
