// Stand-in for Unity's audio and particle types: they hold what the game sets, since no sound card
// or renderer runs here. Not Unity's code.
using System;

namespace UnityEngine {

public sealed class AudioClip : Object {
    float[] data = new float[0];
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
    public bool SetData(float[] values, int offset) { Array.Copy(values, 0, data, offset, Math.Min(values.Length, data.Length - offset)); return true; }
}

public sealed class AudioSource : Behaviour {
    public AudioClip clip { get; set; }
    public bool loop { get; set; }
    public bool playOnAwake { get; set; } = true;
    public float spatialBlend { get; set; }
    public float volume { get; set; } = 1f;
    public float pitch { get; set; } = 1f;
    public int timeSamples { get; set; }
    bool isPlaying, isPaused;
    public void Play() { isPlaying = true; isPaused = false; timeSamples = 0; }
    public void Stop() { isPlaying = false; isPaused = false; }
    public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
    public void UnPause() { if (isPaused) { isPlaying = true; isPaused = false; } }
    /// <summary>
    /// Does nothing here; in Unity this plays the clip once, scaled by volumeScale, alongside
    /// whatever the source is already playing.
    /// </summary>
    public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
}

public static class AudioListener { public static float volume = 1f; }

public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
public enum ParticleSystemSimulationSpace { Local, World, Custom }
public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
public enum ParticleSystemShapeType { Sphere, Box = 5 }
public enum ParticleSystemRenderMode { Billboard, Stretch }

public sealed class ParticleSystem : Component {
    public struct Particle { public Vector3 position; }
    public sealed class MainModule {
        public int maxParticles = 1000; public bool playOnAwake = true, loop = true;
        public ParticleSystemSimulationSpace simulationSpace; public ParticleSystemCullingMode cullingMode;
        public float startLifetime = 5f, startSpeed = 5f, startSize = 1f; public Color startColor = Color.white;
    }
    public sealed class ShapeModule { public ParticleSystemShapeType shapeType; public Vector3 scale = Vector3.one; }
    public sealed class CollisionModule { public bool enabled; }
    public sealed class VelocityOverLifetimeModule { public bool enabled; public ParticleSystemSimulationSpace space; public float x, y, z; }
    public sealed class EmissionModule { public float rateOverTime = 10f; }
    /// <summary>Each module is one object per system, so a change writes through, as in Unity.</summary>
    public MainModule main { get; } = new MainModule();
    public ShapeModule shape { get; } = new ShapeModule();
    public CollisionModule collision { get; } = new CollisionModule();
    public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
    public EmissionModule emission { get; } = new EmissionModule();
    public bool useAutoRandomSeed { get; set; } = true;
    public uint randomSeed { get; set; }
    /// <summary>No particles are simulated without a renderer.</summary>
    public int particleCount => 0;
    /// <summary>
    /// Emits nothing here, while Unity's Play starts the system emitting.
    /// </summary>
    public void Play() { }
    public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) { }
    public int GetParticles(Particle[] particles) => 0;
    public void SetParticles(Particle[] particles, int size) { }
    internal override void AfterClone() => throw new NotSupportedException("Particle systems are not cloned here");
}

public sealed class ParticleSystemRenderer : Renderer {
    public ParticleSystemRenderMode renderMode { get; set; }
    public float lengthScale { get; set; } = 2f;
    public float velocityScale { get; set; }
}
}
