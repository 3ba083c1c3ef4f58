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
    protected RiverGame Restart(Action whileStopped = null)
    {
        StandIn.Quit();
        StandIn.Reset();
        whileStopped?.Invoke();
        return Start();
    }

    public void Dispose()
    {
        StandIn.Reset();
        try { Directory.Delete(Data, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    protected static void Frames(int count) { for (int i = 0; i < count; i++) StandIn.Frame(); }
    protected static void Frames(int most, Func<bool> until) { for (int i = 0; i < most && !until(); i++) StandIn.Frame(); }
    protected static void Press(KeyCode key) { StandIn.Press(key); Frames(2); }
    protected static string Screen => string.Join("\n", StandIn.Labels.Select(l => l.text));

    /// <summary>Clicks the first label on screen that holds the text, as a player clicks its button.</summary>
    protected static void Click(string text)
    {
        var label = StandIn.Labels.First(l => l.text.Contains(text));
        StandIn.Click(label.rect.x + 4, label.rect.y + 4);
        Frames(2);
    }

    /// <summary>The game's targets (and their parts) whose names start with the text, active or not.</summary>
    protected Transform[] Targets(string name) =>
        Game.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith(name)).ToArray();

    /// <summary>Steers under the target each frame, firing while told to, until done says so; a target
    /// that falls behind is met again with the developer's JumpTo.</summary>
    protected bool Hunt(Transform target, Func<bool> done, bool fire = true, int frames = 1500)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            if (fire && target && target.position.z - Game.Distance < 25f) Game.JumpTo(target.position.z - 100f);
            float dx = target.position.x - Game.Player.position.x;
            StandIn.Release(KeyCode.A); StandIn.Release(KeyCode.D);
            if (dx > .4f) StandIn.Hold(KeyCode.D); else if (dx < -.4f) StandIn.Hold(KeyCode.A);
            if (fire) StandIn.Hold(KeyCode.Space);
            StandIn.Frame();
        }
        foreach (var key in new[] { KeyCode.A, KeyCode.D, KeyCode.Space }) StandIn.Release(key);
        Frames(1);
        return done();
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
