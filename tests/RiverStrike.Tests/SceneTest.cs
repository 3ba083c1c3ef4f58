using System;
using System.IO;
using System.Linq;
using RiverStrike.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RiverStrike.Tests {
/// <summary>Each test builds the start's scene in a fresh stand-in engine and a fresh data folder.</summary>
public abstract class SceneTest : IDisposable
{
    protected RiverGame Game;
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "rivunox-tests", Guid.NewGuid().ToString("N"));

    protected SceneTest()
    {
        StandIn.Reset();
        Environment.SetEnvironmentVariable("RIVUNOX_DATA", Data);
    }

    /// <summary>Builds the scene and runs its first frames, as the start does.</summary>
    protected RiverGame Start()
    {
        Game = RiverScene.Build();
        Frames(2);
        return Game;
    }

    /// <summary>Ends this scene and starts a new one on the same data folder, like a restart.</summary>
    protected RiverGame Restart()
    {
        StandIn.Quit();
        StandIn.Reset();
        return Start();
    }

    public void Dispose()
    {
        StandIn.Reset();
        try { Directory.Delete(Data, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    protected static void Frames(int count) { for (int i = 0; i < count; i++) StandIn.Frame(); }
    protected static void Press(KeyCode key) { StandIn.Press(key); Frames(2); }
    protected static string Screen => string.Join("\n", StandIn.Labels.Select(l => l.text));

    /// <summary>Clicks the first label on screen that holds the text, as a player clicks its button.</summary>
    protected static void Click(string text)
    {
        var label = StandIn.Labels.First(l => l.text.Contains(text));
        StandIn.Click(label.rect.x + 4, label.rect.y + 4);
        Frames(2);
    }

    /// <summary>Flies manually with the given keys held for the given frames.</summary>
    protected static void Fly(int frames, params KeyCode[] keys)
    {
        foreach (var key in keys) StandIn.Hold(key);
        Frames(frames);
        foreach (var key in keys) StandIn.Release(key);
        Frames(1);
    }
}
}
