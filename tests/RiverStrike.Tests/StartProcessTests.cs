/*
 * Runs the built game as a separate dotnet process with its own arguments and reads what it
 * prints. Commands go to standard input one per line, and state and screen dumps come back on
 * standard output. One test plays the mobile preview by touch, drag and button. The other runs the
 * benchmark and checks that it leaves the saves as it found them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RiverStrike.Tests {
/// <summary>The jobs that the game's own arguments switch on, run through the start as a user runs it.</summary>
public class StartProcessTests : SceneTest
{
    string Run(string arguments, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "RiverStrike.Example.dll") + "\" " + arguments)
            { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Data, UseShellExecute = false };
        Directory.CreateDirectory(Data);
        start.Environment["RIVUNOX_DATA"] = Data;
        using var process = Process.Start(start);
        // Reading starts before input is written, so a full output pipe cannot stall the child
        // while the test waits.
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        process.StandardInput.Close();
        // Closing input ends the command list; the process then has two minutes to exit with code
        // 0.
        Assert.True(process.WaitForExit(120000));
        Assert.Equal(0, process.ExitCode);
        return output.Result;
    }

    /// <summary>
    /// Parses the number after a field name with the invariant culture, so a decimal point is read
    /// the same everywhere.
    /// </summary>
    static float Field(string state, string name) => float.Parse(Regex.Match(state, name + " (-?[0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void MobilePreviewBeginsByTouchSteersByDragAndBombsByButton()
    {
        string menu = Run("-river-mobile-preview", "frames 30", "screen");
        var begin = Regex.Match(menu, @"\[(\d+) (\d+) \d+ \d+\] UÇUŞA BAŞLA");
        Assert.True(begin.Success, menu);
        // The button's top-left corner comes from the first run's screen dump; clicking 10 inside
        // it begins the flight in the next run.
        string x = (int.Parse(begin.Groups[1].Value) + 10).ToString(), y = (int.Parse(begin.Groups[2].Value) + 10).ToString();
        string run = Run("-river-mobile-preview", "frames 30", "click " + x + " " + y, "frames 30", "state",
            "mouse 192 708 down", "mouse 292 708 move", "frames 60", "state", "screen", "mouse 292 708 up", "click 976 788", "frames 3", "state");
        var states = run.Split('\n').Where(l => l.StartsWith("State ")).ToArray();
        Assert.StartsWith("State Flying", states[0]);
        // Dragging from 192 to 292 at height 708 must move X by more than 5, and the click at 976,
        // 788 uses one of three bombs.
        Assert.True(Field(states[1], "X") > Field(states[0], "X") + 5f, run);
        foreach (var text in new[] { "SOL KONTROLÜ SAĞA / SOLA SÜRÜKLE", "YÖN / HIZ", "ATEŞ", "BOMBA", "SKOR 000000" }) Assert.Contains(text, run);
        Assert.Equal(3, Field(states[1], "Bombs"));
        Assert.Equal(2, Field(states[2], "Bombs"));
        string help = Run("-river-mobile-preview", "frames 30", "click " + x + " 700", "frames 3", "screen", "press Escape", "frames 2", "state", "screen");
        Assert.Contains("BOMBA DÜĞMESİ BİR BOMBA BIRAKIR", help);
        Assert.Contains("State Menu", help);
        Assert.Matches("State Menu[^\\n]*\\n(.*\\n)*.*UÇUŞA BAŞLA", help);
    }

    [Fact]
    public void BenchmarkFillsItsReportAndPutsTheSavesBack()
    {
        Run("", "frames 30", "press N", "frames 2");
        string progress = File.ReadAllText(Path.Combine(Data, "river-progress-v1.json"));
        Run("-river-benchmark bench-out -river-benchmark-seconds 15", "frames 4000");
        string report = File.ReadAllText(Path.Combine(Data, "bench-out", "benchmark.json"));
        Assert.Contains("\"finished\": true", report);
        Assert.Equal(3, Regex.Matches(report, "\"mission\"").Count);
        // The progress written by the first run must come back unchanged, and no flight file may
        // remain.
        Assert.Equal(progress, File.ReadAllText(Path.Combine(Data, "river-progress-v1.json")));
        Assert.False(File.Exists(Path.Combine(Data, "river-flight-v1.json")));
    }
}
}
