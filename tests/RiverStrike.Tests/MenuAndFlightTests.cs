/*
 * Plays the menu and early flight through frames, clicks and keys, checking the game state and the
 * labels on screen. The tests cover the main menu on a fresh data folder, steering and throttle
 * burning fuel, and pause by Escape, P and focus loss. They also cover the settings panel by mouse
 * and keyboard with its saved JSON, music toggles and crossfades, and the mission keys, region
 * grid and paged records. Each test starts its own scene, and one sets Game.Settings directly to
 * reach locked choices.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class MenuAndFlightTests : SceneTest
{
    [Fact]
    public void StartShowsTheMainMenu()
    {
        Start();
        Assert.Equal(FlightState.Menu, Game.State);
        foreach (var text in new[] { "RIVUNOX", "Zümrüt Geçidi", "Nehri takip et", "UÇUŞA BAŞLA", "BÖLÜM 1 · KİŞİSEL REKOR 0 · 0/3",
                     "AYARLAR / F1", "REKORLAR", "01 · Zümrüt Orman", "10 · Şafak Adaları", "SEÇİLİ", "KİLİTLİ", "SPACE  ATEŞ", "v1.0", "N · MÜZİK: AÇIK" })
            Assert.Contains(text, Screen);
        // A fresh data folder holds no saved flight, so the continue button must be absent.
        Assert.DoesNotContain("KALDIĞIN BÖLÜME DÖN", Screen);
    }

    [Fact]
    public void BeginThenSteerThrottleAndBurnFuel()
    {
        Start();
        Click("UÇUŞA BAŞLA");
        Assert.Equal(FlightState.Flying, Game.State);
        float x = Game.Player.position.x, distance = Game.Distance;
        Fly(40, KeyCode.D, KeyCode.W);
        Assert.Equal(3, Game.Lives);
        Assert.True(Game.Player.position.x > x + 5f);
        Assert.True(Game.Speed > 30f);
        Assert.True(Game.Distance > distance + 25f);
        Assert.True(Game.Fuel < 82f);
        StandIn.Hold(KeyCode.S);
        Frames(120);
        // Holding S for 120 frames lets the speed settle at 13, compared to one decimal.
        Assert.Equal(13f, Game.Speed, 1);
        foreach (var text in new[] { "SKOR", "CAN", "YAKIT " + Mathf.CeilToInt(Game.Fuel) + "%", "BOMBA", "HIZ", "001 / 100 · TUR 1 · Zümrüt Orman", "KÖPRÜYÜ YOK ET" })
            Assert.Contains(text, Screen);
    }

    [Fact]
    public void EscapePAndFocusLossPauseAndResume()
    {
        Start();
        Press(KeyCode.Space);
        Assert.Equal(FlightState.Flying, Game.State);
        Press(KeyCode.Escape);
        Assert.Equal(FlightState.Paused, Game.State);
        Assert.Contains("UÇUŞ DURAKLATILDI", Screen);
        float distance = Game.Distance;
        Frames(30);
        // While paused, 30 frames must not advance the distance.
        Assert.Equal(distance, Game.Distance);
        Click("DEVAM ET");
        Assert.Equal(FlightState.Flying, Game.State);
        Press(KeyCode.P);
        Assert.Equal(FlightState.Paused, Game.State);
        Press(KeyCode.P);
        Assert.Equal(FlightState.Flying, Game.State);
        StandIn.Focus(false);
        Assert.Equal(FlightState.Paused, Game.State);
        StandIn.Focus(true);
        Press(KeyCode.Escape);
        // With autopilot on and running in the background allowed, a focus loss no longer pauses
        // the flight.
        Game.AutoPilot = true;
        Application.runInBackground = true;
        StandIn.Focus(false);
        Assert.Equal(FlightState.Flying, Game.State);
    }

    [Fact]
    public void SettingsPanelByMouseAndByKeys()
    {
        Start();
        Press(KeyCode.F1);
        Assert.True(Game.ShowSettings);
        Assert.Contains("KAYDET VE DÖN", Screen);
        Click("MÜZİK: AÇIK");
        Assert.False(Game.Settings.musicEnabled);
        // Clicks 20 percent along a slider that starts at x 660 and spans 325, so x = 725 must set
        // music to .2.
        StandIn.Click(660 + 325 * .2f, 292);
        Frames(2);
        Assert.Equal(.2f, Game.Settings.music, 2);
        // After Tab, RightArrow must leave the effects level at .75.
        Press(KeyCode.Tab);
        Press(KeyCode.RightArrow);
        Assert.Equal(.75f, Game.Settings.sfx, 2);
        Click("GÖRÜNTÜ: DENGELİ");
        Assert.Equal(1, Game.Settings.quality);
        Click("SARSINTI / FLAŞ: AÇIK");
        Assert.False(Game.CameraShake);
        Click("DİL: TÜRKÇE");
        Assert.True(Game.Settings.english);
        // The language is English now, so the button is found by its English text.
        Click("SAVE AND RETURN");
        Assert.False(Game.ShowSettings);
        Assert.Contains("BEGIN SORTIE", Screen);
        string saved = File.ReadAllText(Path.Combine(Data, "river-progress-v1.json"));
        Assert.Contains("\"english\": true", saved);
        Assert.Contains("\"shake\": false", saved);
    }

    [Fact]
    public void MusicToggleMuteCrossfadeAndBridgeTheme()
    {
        Start();
        Press(KeyCode.N);
        Assert.False(Game.Settings.musicEnabled);
        Assert.Contains("N · MÜZİK: KAPALI", Screen);
        Assert.Contains("\"musicEnabled\": false", File.ReadAllText(Path.Combine(Data, "river-progress-v1.json")));
        Press(KeyCode.N);
        Assert.True(Game.Settings.musicEnabled);
        Press(KeyCode.M);
        Assert.True(Game.Muted);
        Assert.Equal(0f, AudioListener.volume);
        Assert.True(Game.StartDeveloperLevel(6));
        Frames(2);
        Assert.Equal(1, Game.ActiveMusicGroup);
        // Right after the level starts the crossfade has barely begun; 250 frames later it must
        // have reached 1.
        Assert.True(Game.MusicCrossfade < .1f);
        Frames(250);
        Assert.Equal(1f, Game.MusicCrossfade);
        Game.DeveloperInvulnerable = true;
        Game.JumpTo(Game.Mission.Bridge - 60f);
        Frames(60);
        Assert.True(Game.BridgeMusicGain > .2f);
    }

    [Fact]
    public void MissionKeysRegionGridAndRecordPages()
    {
        Start();
        Press(KeyCode.Alpha2);
        Assert.Equal(1, Game.CampaignLevel);
        // Before this, Alpha2 leaves level 1 selected; unlocking is set directly so the keys and
        // region buttons have levels to reach.
        Game.Settings.unlocked = 2; Game.Settings.highestLevel = 15;
        Press(KeyCode.Alpha3);
        Assert.Equal(3, Game.CampaignLevel);
        Assert.Equal(FlightState.Menu, Game.State);
        Click("02 · Kehribar Vadisi");
        Assert.Equal(11, Game.CampaignLevel);
        // With unlocked at 2, the third region's button does not change the selection.
        Click("03 · Yağmur Deltası");
        Assert.Equal(11, Game.CampaignLevel);
        Click("REKORLAR");
        Assert.Contains("Kehribar Vadisi", Screen);
        // The records open on the page holding level 11; level 16 lies beyond highestLevel 15 and
        // shows as locked.
        Assert.Contains("011     000000     0/3", Screen);
        Assert.Contains("016     000000     0/3 · KİLİTLİ", Screen);
        // From that page, two steps back pass page 1 and wrap to the last page, and one step
        // forward wraps to the first.
        Click("‹");
        Click("‹");
        Assert.Contains("10 / 10", Screen);
        Assert.Contains("100     000000", Screen);
        Click("›");
        Assert.Contains("1 / 10", Screen);
        Click("GERİ");
        Assert.Contains("UÇUŞA BAŞLA", Screen);
    }
}
}
