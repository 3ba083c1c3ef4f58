/*
 * Starts campaign levels through the developer entry and follows the weather each region brings.
 * It covers fog from level 31 and wind from 61 that warns before it pushes. It also covers rain
 * and snow particles whose size and limit follow region and quality, the sky colour when a
 * landscape entry is null, and the blend of sky colours across a region change. Invulnerability
 * keeps hazards from ending the runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class WeatherTests : SceneTest
{
    [Fact]
    public void FogFromLevelThirtyOneShowsItsNoticeAndMist()
    {
        Start();
        Assert.True(Game.StartDeveloperLevel(31, true));
        Game.DeveloperInvulnerable = true;
        Frames(200, () => Game.WeatherNotice != "");
        Assert.True(Game.FogStrength > .25f);
        Assert.Equal("SİS KUŞAĞI · HIZINI AZALT", Game.WeatherNotice);
        Assert.Contains("SİS KUŞAĞI", Screen);
        Assert.True(Targets("Distant mist")[0].gameObject.activeSelf);
    }

    [Fact]
    public void WindFromLevelSixtyOneWarnsThenPushes()
    {
        Start();
        Assert.True(Game.StartDeveloperLevel(61));
        Game.DeveloperInvulnerable = true;
        // Autopilot flies the run on to the wind while the test only watches.
        Game.AutoPilot = true;
        Frames(600, () => Game.WeatherNotice.StartsWith("RÜZGÂR YAKLAŞIYOR"));
        Assert.StartsWith("RÜZGÂR YAKLAŞIYOR", Game.WeatherNotice);
        Frames(900, () => Mathf.Abs(Game.WindSpeed) > .5f);
        Assert.True(Mathf.Abs(Game.WindSpeed) > .5f);
        // The arrow in the notice must match the sign of the wind speed.
        Assert.StartsWith("RÜZGÂR " + (Game.WindSpeed > 0 ? "→" : "←"), Game.WeatherNotice);
    }

    [Fact]
    public void RainAndSnowFollowTheRegion()
    {
        Start();
        Assert.False(Game.WeatherVisible);
        Assert.True(Game.StartDeveloperLevel(21));
        Assert.True(Game.WeatherVisible);
        var weather = Object.FindFirstObjectByType<ParticleSystem>();
        // The same particle system serves both regions; only its start size changes, .24 at level
        // 21 and .55 at 61.
        Assert.Equal(.24f, weather.main.startSize);
        Assert.Equal(180, Game.WeatherParticleLimit);
        Assert.True(Game.StartDeveloperLevel(61));
        Assert.Equal(.55f, weather.main.startSize);
        Game.Settings.quality = 1; Game.ApplyQuality();
        Assert.Equal(320, Game.WeatherParticleLimit);
        Game.Settings.weatherEnabled = false; Game.ApplyQuality();
        Assert.False(Game.WeatherVisible);
    }

    [Fact]
    public void ARegionAppliesWhenALandscapeIsMissing()
    {
        Start();
        Game.landscapes[2] = null;
        Assert.True(Game.StartDeveloperLevel(33));
        // Level 33 takes region index 3's sky even with landscapes[2] emptied, and flight goes on
        // for 30 frames.
        Assert.Equal(RiverRegion.All[3].sky, Game.flightCamera.backgroundColor);
        Frames(30);
        Assert.Equal(FlightState.Flying, Game.State);
    }

    [Fact]
    public void TheNextRegionsColoursBlendInOnARegionChange()
    {
        Start();
        Assert.True(Game.StartDeveloperLevel(10));
        Game.DeveloperInvulnerable = true;
        var snapshot = Game.CaptureFlight();
        snapshot.bridge = 0;
        snapshot.position = RiverRoute.Point(Game.Mission.End - 10f);
        snapshot.route = snapshot.position.z - snapshot.offset;
        Assert.True(Game.RestoreFlight(snapshot));
        Color oldSky = RiverRegion.All[0].sky, newSky = RiverRegion.All[1].sky;
        Assert.Equal(oldSky, Game.flightCamera.backgroundColor);
        // Restored 10 before the mission end, the flight crosses into level 11.
        Frames(60, () => Game.CampaignLevel == 11);
        Frames(1);
        Assert.Equal(1, Game.RegionIndex);
        Color early = Game.flightCamera.backgroundColor;
        // One frame after the change, the red channel has moved less than a tenth of the gap; 250
        // frames later it equals the new sky.
        Assert.True(Mathf.Abs(early.r - oldSky.r) < Mathf.Abs(newSky.r - oldSky.r) * .1f);
        Frames(250);
        Assert.Equal(newSky, Game.flightCamera.backgroundColor);
    }
}
}
