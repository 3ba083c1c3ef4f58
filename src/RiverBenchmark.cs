/*
 * Runs an opt-in performance pass driven by command-line flags. Activate adds a host object when
 * "-river-benchmark" is followed by an output directory. Its Start coroutine snapshots the
 * progress save, that save's .bak, the settings and both flight files. It then flies each chosen
 * mission on autopilot, timing frames, and rewrites benchmark.json after every run. Restore puts
 * the snapshots back; both the end of Start and OnDestroy call it, and the restored flag lets only
 * the first call act.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

namespace RiverStrike
{
    public class RiverBenchmark : MonoBehaviour
    {
        /// <summary>
        /// Snapshots taken in Start. A null entry means that file did not exist, so Restore deletes
        /// or moves any copy the run created.
        /// </summary>
        string output, savePath, backup, backupGeneration, settings;
        byte[] flightSave, flightBackup;
        RiverGame game;
        bool restored;
        [Serializable] public class Sample { public int mission, lives, score, frames, backgroundFrames; public string state; public float seconds, p95ms, p99ms, fuel; public long allocatedBytes; }
        /// <summary>
        /// Rewritten after each run, so a run cut short still leaves the earlier samples; finished
        /// becomes true only after every level and the restore.
        /// </summary>
        [Serializable] public class Report { public string platform; public int width, height; public bool finished; public List<Sample> runs = new List<Sample>(); }
        public static void Activate()
        {
            if (FindFirstObjectByType<RiverBenchmark>()) return;
            var args = Environment.GetCommandLineArgs();
            int index = Array.IndexOf(args, "-river-benchmark");
            Debug.Log("RIVER_BENCH_OPT_IN " + (index >= 0));
            // The flag must be followed by a directory argument. When it is the last argument, the
            // opt-in is logged as True but no session starts.
            if (index >= 0 && index + 1 < args.Length)
            {
                var host = new GameObject("Verification session");
                var benchmark = host.AddComponent<RiverBenchmark>();
                benchmark.output = args[index + 1];
            }
        }
        System.Collections.IEnumerator Start()
        {
            yield return null;
            game = FindFirstObjectByType<RiverGame>();
            // Returning here destroys the object before any snapshot, so OnDestroy's Restore sees
            // a null settings and does nothing.
            if (!game || string.IsNullOrEmpty(output)) { Destroy(gameObject); yield break; }
            Application.runInBackground = true;
            Directory.CreateDirectory(output);
            savePath = Path.Combine(Application.persistentDataPath, "river-progress-v1.json");
            backup = File.Exists(savePath) ? File.ReadAllText(savePath) : null;
            backupGeneration = File.Exists(savePath + ".bak") ? File.ReadAllText(savePath + ".bak") : null;
            settings = JsonUtility.ToJson(game.Settings);
            string flightPath = Path.Combine(Application.persistentDataPath, "river-flight-v1.json");
            flightSave = File.Exists(flightPath) ? File.ReadAllBytes(flightPath) : null;
            flightBackup = File.Exists(flightPath + ".bak") ? File.ReadAllBytes(flightPath + ".bak") : null;
            var report = new Report { platform = SystemInfo.deviceModel + " / " + SystemInfo.graphicsDeviceName, width = Screen.width, height = Screen.height };
            var args = Environment.GetCommandLineArgs();
            int secondsIndex = Array.IndexOf(args, "-river-benchmark-seconds");
            int duration = 140;
            // Example: "-river-benchmark-seconds 300" gives 140, "5" gives 15, and a non-numeric
            // value keeps the default 140.
            if (secondsIndex >= 0 && secondsIndex + 1 < args.Length && int.TryParse(args[secondsIndex + 1], out int requested))
                duration = Mathf.Clamp(requested, 15, 140);
            while (!Application.isFocused) yield return null;
            yield return new WaitForSecondsRealtime(2);
            int[] levels = Array.IndexOf(args, "-river-benchmark-regions") >= 0 ? new[] { 1, 21, 61, 71, 91 } : new[] { 1, 2, 3 };
            foreach (int level in levels)
            {
                game.Settings.unlocked = 2;
                game.Settings.highestLevel = 100;
                game.SelectLevel(level);
                yield return null;
                game.Begin();
                game.AutoPilot = true;
                var times = new List<float>();
                int background = 0;
                float elapsed = 0;
                bool captured = false;
                while (game.State == FlightState.Flying && elapsed < duration)
                {
                    yield return null;
                    elapsed += Time.unscaledDeltaTime;
                    if (!Application.isFocused) background++;
                    // Frame times are kept in milliseconds, so a 60 fps frame gives about 16.7.
                    // The first 2 seconds of each run are left out, and unfocused frames are
                    // counted in background instead.
                    if (elapsed > 2 && Application.isFocused) times.Add(Time.unscaledDeltaTime * 1000);
                    // One screenshot per run, taken on the first frame whose distance passes
                    // Bridge minus 75.
                    if (!captured && game.Distance > game.Mission.Bridge - 75f)
                    {
                        captured = true;
                        ScreenCapture.CaptureScreenshot(Path.Combine(output, "mission-" + level + "-bridge.png"));
                    }
                }
                times.Sort();
                report.runs.Add(new Sample
                {
                    mission = level, state = game.State.ToString(), seconds = elapsed, lives = game.Lives, score = game.Score, fuel = game.Fuel,
                    frames = times.Count, backgroundFrames = background, p95ms = Percentile(times, .95f), p99ms = Percentile(times, .99f),
                    allocatedBytes = Profiler.GetTotalAllocatedMemoryLong()
                });
                File.WriteAllText(Path.Combine(output, "benchmark.json"), JsonUtility.ToJson(report, true));
                yield return new WaitForSecondsRealtime(1);
            }
            // Restore runs before the final write. The Destroy below then triggers OnDestroy,
            // whose second Restore is skipped by the restored flag.
            Restore();
            report.finished = true;
            File.WriteAllText(Path.Combine(output, "benchmark.json"), JsonUtility.ToJson(report, true));
            game.SelectMission(0);
            Application.runInBackground = false;
            Destroy(gameObject);
        }
        /// <summary>
        /// Nearest-rank percentile over a sorted list: with 200 times and p 0.95, ceil(190) - 1
        /// picks index 189. An empty list yields 0.
        /// </summary>
        static float Percentile(List<float> times, float p)
        {
            return times.Count == 0 ? 0 : times[Mathf.Clamp(Mathf.CeilToInt(times.Count * p) - 1, 0, times.Count - 1)];
        }
        void Restore()
        {
            if (restored || game == null || settings == null) return;
            restored = true;
            JsonUtility.FromJsonOverwrite(settings, game.Settings);
            // When there was no original progress file, a file written during the run is moved
            // into the output directory under a unique name.
            if (backup != null) File.WriteAllText(savePath, backup);
            else if (File.Exists(savePath)) File.Move(savePath, Path.Combine(output, "test-progress-" + Guid.NewGuid().ToString("N") + ".json"));
            string flightPath = Path.Combine(Application.persistentDataPath, "river-flight-v1.json");
            RestoreFile(flightPath, flightSave);
            RestoreFile(flightPath + ".bak", flightBackup);
            // The flight files are already back in place before LoadFlight is called.
            game.SuspendFlightSaving();
            game.LoadFlight();
            if (backupGeneration != null) File.WriteAllText(savePath + ".bak", backupGeneration);
            else if (File.Exists(savePath + ".bak")) File.Delete(savePath + ".bak");
        }
        static void RestoreFile(string path, byte[] data)
        {
            if (data != null) File.WriteAllBytes(path, data);
            else if (File.Exists(path)) File.Delete(path);
        }
        void OnDestroy() { Restore(); }
    }
}
