/*
 * Restarts the scene on the same data folder to check what the two save files carry. The tests
 * cover progress settings written on N presses, a flight resumed from the menu's continue button,
 * a flight file refused by ValidFlight, and a layout-0 flight moved onto the current route. Files
 * are changed between Quit and the new Start through Restart's callback.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class SaveTests : SceneTest
{
    string ProgressFile => Path.Combine(Data, "river-progress-v1.json");
    string FlightFile => Path.Combine(Data, "river-flight-v1.json");

    [Fact]
    public void ProgressSurvivesARestartAndACorruptFileFallsBackToTheBackup()
    {
        Start();
        Press(KeyCode.N);
        // Three N presses leave music off; English is set before the last one, so the progress
        // that press saves carries both.
        Press(KeyCode.N);
        Game.Settings.english = true;
        Press(KeyCode.N);
        Assert.True(File.Exists(ProgressFile));
        Restart();
        Assert.False(Game.Settings.musicEnabled);
        Assert.True(Game.Settings.english);
        Assert.Contains("BEGIN SORTIE", Screen);
        // The truncated file cannot be read, and music on with Turkish text is expected after it.
        Restart(() => File.WriteAllText(ProgressFile, "{ \"version\": 1, \"unlocked\": "));
        Assert.True(Game.Settings.musicEnabled);
        Assert.False(Game.Settings.english);
    }

    [Fact]
    public void AFlightContinuesAfterARestart()
    {
        Start();
        Press(KeyCode.Return);
        Fly(120, KeyCode.W);
        float distance = Game.Distance, fuel = Game.Fuel;
        Restart();
        Assert.Equal(FlightState.Menu, Game.State);
        Click("KALDIĞIN BÖLÜME DÖN  1");
        Assert.Equal(FlightState.Flying, Game.State);
        Assert.InRange(Game.Distance, distance - .5f, distance + 1f);
        Assert.Equal(fuel, Game.Fuel, 1);
    }

    [Fact]
    public void AFlightFileThatFailsValidationIsRefused()
    {
        Start();
        Press(KeyCode.Return);
        var snapshot = Game.CaptureFlight();
        Assert.True(RiverGame.ValidFlight(snapshot));
        snapshot.lives = 9;
        // The backup is deleted so that refusing the file leaves no flight to continue.
        Restart(() => { File.WriteAllText(FlightFile, JsonUtility.ToJson(snapshot)); File.Delete(FlightFile + ".bak"); });
        Assert.False(Game.HasSavedFlight);
        Assert.DoesNotContain("KALDIĞIN BÖLÜME DÖN", Screen);
    }

    [Fact]
    public void AnOldLayoutFlightIsMigratedOnContinue()
    {
        Start();
        Press(KeyCode.Return);
        var snapshot = Game.CaptureFlight();
        snapshot.layout = 0;
        snapshot.position.z = 400f; snapshot.route = 400f - snapshot.offset;
        Restart(() => File.WriteAllText(FlightFile, JsonUtility.ToJson(snapshot)));
        Click("KALDIĞIN BÖLÜME DÖN  1");
        Assert.Equal(FlightState.Flying, Game.State);
        // The distance is the legacy z 400 mapped for level 1, and continuing rewrites the file
        // with layout 2.
        Assert.Equal(RiverRoute.FromLegacyZ(400f, 1), Game.Distance, 0);
        Assert.Contains("\"layout\":2", File.ReadAllText(FlightFile));
    }
}
}
