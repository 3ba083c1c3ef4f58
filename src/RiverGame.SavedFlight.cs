/*
 * Part of the river flight game that moves play between levels, saves and restores a flight in
 * progress, and applies wind and fog. AdvanceContinuation swaps in the prepared next section and
 * shifts every live object back by one offset, so world coordinates stay small. CaptureFlight
 * builds a FlightSnapshot, ValidFlight checks it, and SaveFlight writes it. RestoreFlight rebuilds
 * the level with ResetRun and then overlays the snapshot. It upgrades layout-0 snapshots through
 * MigrateLegacyFlight first. The runActive flag gates every save path, so saving stays off while a
 * restore is in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RiverStrike {

public partial class RiverGame : MonoBehaviour {
    /// <summary>
    /// Swaps in the next level's prepared objects, then shifts everything still alive back along z
    /// by the same offset. This keeps the flight continuous while coordinates stay near zero.
    /// </summary>
    void AdvanceContinuation() {
        if (!preparedRoot) {
            // The player is placed at Mission.End only for the PrepareContinuation call and is
            // then returned to its old z.
            float oldPlayerZ = player.position.z;
            player.position = new Vector3(player.position.x, 7f, Mission.End);
            PrepareContinuation();
            player.position = new Vector3(player.position.x, 7f, oldPlayerZ);
        }
        int oldRegion = RegionIndex;
        // The old end lands at z = 40 after the shift. For example, with End = 1240 the offset is
        // 1200, so an object at z = 1240 moves to 40.
        float oldEnd = Mission.End, offset = oldEnd - 40f;
        Settings.introHintsSeen = true;
        // Accumulates the total distance removed by every rebase, so the absolute distance flown
        // can still be recovered.
        worldDistanceOffset += offset;
        if (effects) effects.Rebase(offset);
        if (weatherParticles) {
            int count = weatherParticles.GetParticles(shiftedWeather);
            for (int i = 0; i < count; i++) shiftedWeather[i].position -= Vector3.forward * offset;
            weatherParticles.SetParticles(shiftedWeather, count);
        }
        // Roots retired by the previous continuation are destroyed now. The current root is only
        // shifted and retired, so it lives for one more section.
        foreach (Transform old in retiredRoots) if (old) Destroy(old.gameObject);
        retiredRoots.Clear();
        targetsRoot.position -= Vector3.forward * offset;
        retiredRoots.Add(targetsRoot);
        targets.Clear();
        targets.AddRange(preparedTargets);
        preparedTargets.Clear();
        targetsRoot = preparedRoot;
        bridge = preparedBridge;
        // The prepared root is built in pre-shift coordinates, so it is moved by the same offset
        // as everything else.
        targetsRoot.position -= Vector3.forward * offset;
        foreach (Target target in targets) {
            target.z -= offset;
            // Resetting shotPrevious to the shifted position stops the rebase from reading as one
            // long movement.
            target.shotPrevious = target.tr.position;
            target.movedForShots = false;
        }
        preparedRoot = null;
        preparedBridge = null;
        // A lap is counted only when leaving level 100. The cap of 100000 matches the lap bound
        // that ValidFlight accepts.
        if (CampaignLevel == 100) Lap = Mathf.Min(100000, Lap + 1);
        CampaignLevel = preparedLevel;
        // Mission variants cycle through three: levels 1, 4 and 7 map to 0, and levels 2, 5 and 8
        // map to 1.
        MissionIndex = (CampaignLevel - 1) % 3;
        BridgesPassed = Mathf.Min(99999999, BridgesPassed + 1);
        RiverRoute.Configure(CampaignLevel);
        routeDistance -= offset;
        player.position -= Vector3.forward * offset;
        flightCamera.transform.position -= Vector3.forward * offset;
        ResetBirdFlights();
        foreach (Bullet bullet in bullets) bullet.tr.position -= Vector3.forward * offset;
        foreach (Artillery item in artillery) {
            item.from -= Vector3.forward * offset;
            item.target -= Vector3.forward * offset;
            item.shell.position -= Vector3.forward * offset;
        }
        ShiftStream(offset);
        reeds.Clear();
        BridgeHealth = BridgeMaxHealth;
        missionStartScore = Score;
        // Levels 1, 11, 21 and so on raise fuel, bombs and lives to minimums. Max means higher
        // values are never lowered.
        if ((CampaignLevel - 1) % 10 == 0) {
            Fuel = Mathf.Max(Fuel, 82f);
            Bombs = Mathf.Max(Bombs, 3);
            Lives = Mathf.Max(Lives, 3);
        }
        TransitionFade = 0f;
        Notice = ""; noticeTime = 0f;
        Settings.resumeLevel = CampaignLevel;
        if (RegionIndex != oldRegion) BeginRegionBlend();
        // Progress and the flight are saved right after the switch, so a reload resumes in the new
        // level.
        SaveProgress();
        SaveFlight();
        UpdateAudio();
        Debug.Log("RIVER_CONTINUATION level=" + CampaignLevel + " lap=" + Lap + " state=" + State + " fade=" + TransitionFade);
    }

    /// <summary>Stores the index of the matching damage reason; 0 when none matches.</summary>
    void RememberDamage(string reason) {
        // Index 0 means no match, so the search starts at row 1 and checks both columns of each
        // row.
        lastDamageCause = 0;
        for (int i = 1; i < DamageReasons.GetLength(0); i++)
            if (reason == DamageReasons[i, 0] || reason == DamageReasons[i, 1]) {
                lastDamageCause = i; break;
            }
    }

    public bool ArtilleryActive { get { return artillery.Count > 0; } }
    /// <summary>
    /// Only the oldest queued shell is checked for impact.
    /// </summary>
    public bool ArtilleryImpact  { get { return artillery.Count > 0 && artillery[0].impacted; } }

    /// <summary>
    /// Adds one indicator per point of health, rounded up, spaced 0.5 apart around x = 0. For
    /// example, health 2.5 gives 3 boxes at x = -0.5, 0 and 0.5.
    /// </summary>
    void AddArmor(Target t) {
        t.shotRenderers = t.tr.GetComponentsInChildren<MeshRenderer>();
        t.shotBounds = new Bounds[t.shotRenderers.Length];
        // Renderers and bounds arrays are set here so later shot handling has per-renderer
        // storage.
        int count = Mathf.CeilToInt(t.health);
        t.armor = new Transform[count];
        for (int i = 0; i < count; i++) {
            t.armor[i] = Box("Armour indicator", new Vector3((i - (count - 1) * 0.5f) * 0.5f, 2.7f, 0f),
                new Vector3(0.34f, 0.12f, 0.45f), shotMaterial, t.tr).transform;
        }
    }
    /// <summary>
    /// Indicator i stays in shotMaterial while i &lt; health. With health 2, indices 0 and 1 stay
    /// lit and the rest switch to metal.
    /// </summary>
    void UpdateArmor(Target t) {
        if (t.armor == null) return;
        for (int i = 0; i < t.armor.Length; i++)
            if (t.armor[i]) t.armor[i].GetComponent<Renderer>().sharedMaterial = i < t.health ? shotMaterial : metal;
    }
    /// <summary>
    /// Places reed clusters along alternating banks and one timber landing near the first supply
    /// point. Nothing is placed when no RiverEnvironment exists for the current mission index.
    /// </summary>
    void SpawnLandmarks() {
        reeds.Clear();
        RiverEnvironment env = landscapes != null && landscapes.Length > MissionIndex && landscapes[MissionIndex]
            ? landscapes[MissionIndex].GetComponent<RiverEnvironment>() : null;
        if (!env) return;
        for (int step = 0; step < 8; step++) {
            // Cluster spacing is given in legacy units, 250 + 135·step, and converted to the
            // current route layout for this level.
            float r = RiverRoute.FromLegacyZ(250 + step * 135, CampaignLevel);
            float side = step % 2 == 0 ? -1f : 1f;
            // Clusters stop once they come within 100 units of the bridge.
            if (r > Mission.Bridge - 100f) break;
            for (int k = 0; k < 7; k++) {
                // Seven reeds 0.9 apart sit just beyond the bank edge. They are pushed out a
                // further 0, 0.55 or 1.1 in turn, so the row is not a straight line.
                float z = r + k * 0.9f, x = RiverRoute.Center(z) + side * (RiverRoute.Width(z) + 1.8f + (k % 3) * 0.55f);
                float floor = RiverRoute.Height(x, z);
                Transform t = new GameObject("Bank reed").transform; t.SetParent(targetsRoot);
                t.position = new Vector3(x, floor, z);
                Box("Reed blade", new Vector3(0f, 0.9f, 0f), new Vector3(0.12f, 1.8f, 0.18f), env.leafMaterial, t);
                Box("Seed head", new Vector3(0f, 1.8f, 0f), new Vector3(0.24f, 0.5f, 0.24f), env.barkMaterial, t);
                reeds.Add(t);
            }
        }
        // The landing sits 25 units before the first supply point and 6 units beyond the right
        // bank edge. Its floor is at least 1.
        float sz = Mission.supplies[0] - 25f, sx = RiverRoute.Center(sz) + RiverRoute.Width(sz) + 6f;
        float floorY = Mathf.Max(1f, RiverRoute.Height(sx, sz) + 0.3f);
        Transform s = new GameObject("Riverside timber landing").transform; s.SetParent(targetsRoot);
        s.position = new Vector3(sx, floorY, sz);
        for (int i = 0; i < 12; i++) Box("Timber plank", new Vector3(0f, 0f, i * 0.7f), new Vector3(7f, 0.3f, 0.6f), env.barkMaterial, s);
        for (int side = 0; side <= 1; side++)
            for (int i = -1; i <= 1; i += 2) Box("Landing post", new Vector3(i * 3f, -1f, side * 8f), new Vector3(0.4f, 4f, 0.4f), env.barkMaterial, s);
        for (int i = 0; i < 3; i++) Box("Supply crate", new Vector3(1.5f, 0.9f, 2f + i * 1.9f), new Vector3(1.4f, 1.6f, 1.4f), metal, s);
    }
    /// <summary>
    /// Sways each reed up to ±7 degrees. The per-index phase of 0.6 keeps neighbouring reeds out of
    /// step.
    /// </summary>
    void UpdateLandmarks() {
        for (int i = 0; i < reeds.Count; i++)
            if (reeds[i]) reeds[i].localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(simulationTime * 1.7f + i * 0.6f) * 7f);
    }
    public bool DeveloperInvulnerable { get; set; }
    public bool DeveloperUnlimitedFuel { get; set; }

    /// <summary>
    /// Unlocks all levels and enables weather before selecting a level. Returns true only if flight
    /// actually began at the requested level.
    /// </summary>
    public bool StartDeveloperLevel(int level, bool previewWeather = false) {
        if (level < 1 || level > 100) return false;
        Settings.highestLevel = 100;
        Settings.weatherEnabled = true;
        if (!SelectLevel(level)) return false;
        Begin();
        // Skips ahead, optionally, to a distance where weather can be previewed.
        if (previewWeather) JumpTo(270f);
        return State == FlightState.Flying && CampaignLevel == level;
    }

    string FlightPath { get { return Path.Combine(Application.persistentDataPath, "river-flight-v1.json"); } }
    /// <summary>
    /// Clearing runActive stops both SaveFlight and MaybeSaveFlight until a restore or run sets it
    /// again.
    /// </summary>
    public void SuspendFlightSaving() { runActive = false; }
    /// <summary>
    /// Ended or lifeless snapshots count as no saved flight.
    /// </summary>
    public bool HasSavedFlight { get { return savedFlight != null && !savedFlight.ended && savedFlight.lives > 0; } }
    public int SavedFlightLevel { get { return HasSavedFlight ? savedFlight.level : Settings.resumeLevel; } }
    /// <summary>
    /// Falls back to "editor" when the build text asset is not present.
    /// </summary>
    public string VersionLabel { get { return "v" + Application.version + " (" + (Resources.Load<TextAsset>("CydetoBuild")?.text.Trim() ?? "editor") + ")"; } }

    static bool Finite(float v) { return !float.IsNaN(v) && !float.IsInfinity(v); }
    /// <summary>
    /// Besides rejecting NaN and infinity, this limits the vector's length to under 10000, since
    /// the squared length must stay below 1e8.
    /// </summary>
    static bool Finite(Vector3 v) { return Finite(v.x) && Finite(v.y) && Finite(v.z) && v.sqrMagnitude < 100000000f; }
    /// <summary>
    /// Accepts only schema 1 with layout 0 (legacy) or 2, with every count, score and timer inside
    /// fixed bounds. Route limits depend on the level's end for the snapshot's layout.
    /// </summary>
    public static bool ValidFlight(FlightSnapshot s) {
        if (s == null || s.schema != 1 || (s.layout != 0 && s.layout != 2) ||
            s.level < 1 || s.level > 100 || s.lap < 1 || s.lap > 100000 ||
            s.lives < 0 || s.lives > 5 || s.bombs < 0 || s.bombs > 3 ||
            s.score < 0 || s.score > 99999999 || s.missionScore < 0 || s.missionScore > s.score ||
            s.reward <= s.score || s.reward > s.score + 5000 || s.bridges < 0 || s.bridge < 0 || s.bridge > 9) return false;
        float levelEnd = s.layout == 0 ? RiverRoute.LegacyEndFor(s.level) : RiverRoute.EndFor(s.level);
        if (!Finite(s.position) || !Finite(s.fuel) || s.fuel < 0f || s.fuel > 100f ||
            !Finite(s.route) || s.route < 0f || s.route > levelEnd + 50f ||
            !Finite(s.offset) || s.offset < -24f || s.offset > 38f) return false;
        float[] values = { s.speed, s.lateral, s.simulation, s.protection, s.crash, s.respawn, s.fire };
        foreach (float v in values) if (!Finite(v)) return false;
        // Position z must equal route plus forward offset to within 0.1. For example, route 300
        // and offset 12 require z between 299.9 and 300.1.
        if (s.speed < 0f || s.speed > 50f || Mathf.Abs(s.lateral) > 30f || s.simulation < 0f ||
            s.protection > 3.1f || s.crash < 0f || s.crash > 2f ||
            Mathf.Abs(s.position.z - s.route - s.offset) > 0.1f) return false;
        if (double.IsNaN(s.worldOffset) || double.IsInfinity(s.worldOffset) || s.worldOffset < 0d || s.worldOffset > 1000000000000d) return false;
        if (s.targets == null || s.targets.Length > 150 || s.shots == null || s.shots.Length > 512 || s.shells == null || s.shells.Length > 8) return false;
        // Bird data is optional, but when present it must hold exactly five flights.
        if (s.birds != null) {
            if (s.birds.Length != 5) return false;
            foreach (BirdFlight b in s.birds)
                if (b == null || !Finite(b.age) || b.age < -1f || b.age > 1000f || !Finite(b.startX) || !Finite(b.endX) || !Finite(b.shoreX) || !Finite(b.z) ||
                    Mathf.Abs(b.startX) > 500f || Mathf.Abs(b.endX) > 500f || Mathf.Abs(b.shoreX) > 500f || b.z < 0f || b.z > levelEnd + 100f) return false;
        }
        foreach (TargetSnapshot t in s.targets)
            if (t == null || !Finite(t.position) || !Finite(t.health) || t.health < 0f || t.health > 8f || !Finite(t.cooldown) ||
                !Finite(t.x) || !Finite(t.z) || !Finite(t.home) || Mathf.Abs(t.x) > 250f || t.z < -300f || t.z > levelEnd + 500f ||
                Mathf.Abs(t.home) > 250f || !Finite(t.rotation.x) || !Finite(t.rotation.y) || !Finite(t.rotation.z) || !Finite(t.rotation.w)) return false;
        foreach (ShotSnapshot b in s.shots)
            if (b == null || !Finite(b.position) || !Finite(b.velocity) || !Finite(b.life) || b.life < 0f || b.life > 3.1f || b.velocity.magnitude > 300f) return false;
        foreach (ArtillerySnapshot a in s.shells)
            if (a == null || !Finite(a.from) || !Finite(a.target) || !Finite(a.age) || !Finite(a.duration) || a.age < 0f || a.duration < .1f || a.duration > 5f || a.age > a.duration + 1f) return false;
        return true;
    }
    static FlightSnapshot ReadFlight(string path) {
        // A missing, unparsable or invalid file and any read error all yield null.
        try { return File.Exists(path) ? JsonUtility.FromJson<FlightSnapshot>(File.ReadAllText(path)) is FlightSnapshot s && ValidFlight(s) ? s : null : null; } catch (Exception) { return null; }
    }
    /// <summary>
    /// Falls back to the backup written during the previous replace.
    /// </summary>
    public void LoadFlight() { savedFlight = ReadFlight(FlightPath) ?? ReadFlight(FlightPath + ".bak"); }
    public FlightSnapshot CaptureFlight() {
        // Always written as layout 2 with sideEntries set, so a restore uses the stored side-entry
        // flags directly.
        var s = new FlightSnapshot { layout = 2, sideEntries = true, deathCause = lastDamageCause, level = CampaignLevel, lap = Lap, lives = Lives, bombs = Bombs, score = Score, bridge = BridgeHealth,
            missionScore = missionStartScore, reward = nextExtraLife, bridges = BridgesPassed, worldOffset = worldDistanceOffset,
            fuel = Fuel, route = routeDistance, offset = forwardOffset, speed = cruiseSpeed, lateral = lateralSpeed,
            simulation = simulationTime, protection = invulnerable, crash = crashTime, respawn = respawnDistance, fire = fireCooldown, position = player.position,
            ended = Lives <= 0 || State == FlightState.Lost };
        if (birdFlights != null) { s.birds = new BirdFlight[birdFlights.Length]; for (int i = 0; i < birdFlights.Length; i++) s.birds[i] = birdFlights[i].Copy(); }
        var ts = new List<TargetSnapshot>();
        foreach (Target t in targets) ts.Add(new TargetSnapshot { health = t.health, cooldown = t.cooldown, x = t.x, z = t.z, home = t.homeX,
            position = t.tr ? t.tr.position : new Vector3(t.x, 7f, t.z), rotation = t.tr ? t.tr.rotation : Quaternion.identity, engaged = t.engaged, sideStarted = t.sideStarted, direction = t.direction });
        s.targets = ts.ToArray();
        var bs = new List<ShotSnapshot>();
        foreach (Bullet b in bullets) bs.Add(new ShotSnapshot { position = b.tr.position, velocity = b.velocity, life = b.life,
            enemy = b.enemy, manualFuel = b.manualFuel, steerable = b.steerable });
        s.shots = bs.ToArray();
        var artilleryShots = new List<ArtillerySnapshot>();
        foreach (Artillery a in artillery) artilleryShots.Add(new ArtillerySnapshot { from = a.from, target = a.target, age = a.age, duration = a.duration, impacted = a.impacted });
        s.shells = artilleryShots.ToArray();
        return s;
    }
    /// <summary>
    /// Writes to a temporary file and then swaps it in. The old file becomes the .bak only if it
    /// still reads as valid, so a corrupt main file never overwrites a good backup.
    /// </summary>
    public void SaveFlight() {
        if (!runActive || !player) return;
        FlightSnapshot s = CaptureFlight();
        if (!ValidFlight(s)) return;
        try {
            Directory.CreateDirectory(Application.persistentDataPath);
            string temp = FlightPath + ".tmp";
            File.WriteAllText(temp, JsonUtility.ToJson(s));
            if (File.Exists(FlightPath)) File.Replace(temp, FlightPath, ReadFlight(FlightPath) != null ? FlightPath + ".bak" : null);
            else File.Move(temp, FlightPath);
            savedFlight = s; saveTimer = 0f;
            // These copies are the baseline MaybeSaveFlight compares against to detect changes.
            savedLives = Lives; savedBombs = Bombs; savedBridge = BridgeHealth; savedScore = Score; savedFuel = Fuel;
        } catch (Exception e) { Debug.LogWarning("Flight save failed: " + e.GetType().Name); }
    }
    /// <summary>
    /// Each call adds at most 0.25 s, so one long frame cannot force an early save. A save happens
    /// every 5 s of counted time, on any change in lives, bombs, bridge health or score, or when
    /// fuel has risen more than 5 and at least 0.5 s has passed. Falling fuel alone waits for the
    /// timer.
    /// </summary>
    void MaybeSaveFlight(float elapsed) {
        if (!runActive) return;
        saveTimer += Mathf.Min(elapsed, .25f);
        if (saveTimer >= 5f || Lives != savedLives || Bombs != savedBombs || BridgeHealth != savedBridge || Score != savedScore || (Fuel > savedFuel + 5f && saveTimer >= .5f)) SaveFlight();
    }
    /// <summary>
    /// Rebuilds the level fresh, then overlays snapshot values. Targets are matched by index, or by
    /// nearest z for legacy snapshots. Current targets with no snapshot counterpart are removed.
    /// </summary>
    public bool RestoreFlight(FlightSnapshot s) {
        if (!ValidFlight(s) || s.ended || s.lives <= 0) return false;
        bool legacy = s.layout == 0;
        if (legacy) { MigrateLegacyFlight(s); if (!ValidFlight(s)) return false; }
        CampaignLevel = s.level;
        MissionIndex = (CampaignLevel - 1) % 3;
        runActive = false; // restoring state must not immediately overwrite a live, losable run
        ResetRun(false, false, false);
        // A shorter target list is accepted only when every extra current target is a balloon or
        // fuel. Any other mismatch leaves the game Ready and returns false.
        bool labelOnly = s.targets.Length < targets.Count;
        if (!legacy && (s.targets.Length > targets.Count || (labelOnly && Array.Exists(targets.GetRange(s.targets.Length, targets.Count - s.targets.Length).ToArray(), t => !t.balloon && !t.fuel)))) {
            runActive = false; State = FlightState.Ready; return false;
        }
        lastDamageCause = s.deathCause >= 0 && s.deathCause < DamageReasons.GetLength(0) ? s.deathCause : 0;
        worldDistanceOffset = s.worldOffset; Lap = s.lap; Lives = s.lives; Bombs = s.bombs; Score = s.score; Fuel = s.fuel; BridgeHealth = s.bridge;
        missionStartScore = s.missionScore; nextExtraLife = s.reward; BridgesPassed = s.bridges;
        routeDistance = s.route; forwardOffset = s.offset; cruiseSpeed = Speed = s.speed; lateralSpeed = s.lateral;
        simulationTime = s.simulation; invulnerable = s.protection; crashTime = s.crash; respawnDistance = s.respawn; fireCooldown = s.fire;
        player.position = s.position;
        if (s.birds != null) for (int i = 0; i < birdFlights.Length; i++) birdFlights[i] = s.birds[i].Copy();
        else for (int i = 0; i < birdFlights.Length; i++) if (Distance >= 70f + i * (Mission.Bridge - 290f) / 4f) birdFlights[i].finished = true;
        int liveGroundTargets = 0, liveFuelTargets = 0;
        foreach (Target t in targets) if (t.fuel) liveFuelTargets++; else if (!t.aerial && !t.bridgeTank && !t.balloon) liveGroundTargets++;
        // Legacy lists are assumed to be ordered as ground targets, then one entry per supply
        // point, then aerial targets, with the bridge tank last.
        if (legacy) liveFuelTargets = Mission.supplies.Length;
        bool[] used = legacy ? new bool[targets.Count] : null;
        for (int i = 0; i < s.targets.Length; i++) {
            TargetSnapshot snap = s.targets[i]; int index = i;
            if (legacy) {
                // Rebind each older target to the nearest unused current target of the same family.
                float best = 45f; index = -1;
                for (int t = 0; t < targets.Count; t++) {
                    Target c = targets[t];
                    if (used[t] || c.balloon) continue;
                    bool family = i < liveGroundTargets ? !c.fuel && !c.aerial && !c.bridgeTank
                        : i < liveGroundTargets + liveFuelTargets ? c.fuel : i == s.targets.Length - 1 ? c.bridgeTank : c.aerial;
                    if (!family) continue;
                    float d = Mathf.Abs(c.z - snap.z); if (d < best) { best = d; index = t; }
                }
                if (index < 0) continue;
                used[index] = true;
            }
            Target target = targets[index];
            // A live fuel target is always restored at full health 1, whatever health was stored.
            target.health = target.fuel && snap.health > 0f ? 1f : snap.health; target.cooldown = snap.cooldown; target.x = snap.x; target.z = snap.z;
            target.homeX = snap.home; target.engaged = snap.engaged; target.direction = snap.direction;
            // Older snapshots without side-entry flags treat a target as started if it was engaged
            // or was already within its side-approach distance of the player.
            target.sideStarted = snap.sideStarted || (!s.sideEntries && (snap.engaged || snap.z - s.position.z <= SideApproach(target)));
            if (target.aerial && !target.jet && target.sideStarted && PatrolSafe(target.x, target.z, 5f)) target.engaged = true;
            if (target.health <= 0f) { target.tr.gameObject.SetActive(false); Destroy(target.tr.gameObject); continue; }
            target.tr.position = snap.position; target.tr.rotation = snap.rotation; target.tr.gameObject.SetActive(!target.aerial && !target.balloon || target.sideStarted); UpdateArmor(target);
        }
        for (int i = 0; i < targets.Count; i++)
            if (legacy ? !used[i] && targets[i].z < player.position.z - 60f
                       : i >= s.targets.Length && (!targets[i].fuel || targets[i].z < player.position.z - 8f)) {
                targets[i].health = 0f; targets[i].tr.gameObject.SetActive(false); Destroy(targets[i].tr.gameObject); }
        ApplyCampaignBalance(true);
        if (BridgeHealth == 0 && bridge) { bridge.gameObject.SetActive(false); Destroy(bridge.gameObject); }
        // Shoot appends the new bullet, so the last list entry receives the saved life and flags.
        // Enemy shots are never steerable.
        foreach (ShotSnapshot snap in s.shots) { Shoot(snap.position, snap.velocity, snap.enemy); bullets[bullets.Count - 1].life = snap.life; bullets[bullets.Count - 1].manualFuel = snap.manualFuel; bullets[bullets.Count - 1].steerable = snap.steerable && !snap.enemy; }
        foreach (ArtillerySnapshot snap in s.shells) RestoreArtillery(snap);
        ResetLowFlight();
        // If the restored spot is not a safe path and no crash is playing, the player moves to a
        // safe x at the current distance with at least 1 s of protection.
        if (crashTime <= 0f && !SafeFlightPath(player.position, player.position)) {
            player.position = new Vector3(SafeRespawnX(Distance), 7f, Distance);
            invulnerable = Mathf.Max(invulnerable, 1f);
        }
        if (mobile) mobile.ClearInput();
        // runActive is set last, so nothing saves while the state is only partly restored.
        pendingBomb = false; startingFrame = true; State = FlightState.Flying; Time.timeScale = 1f; clock.Reset(); StartStream(); UpdateFlightCamera(true); PrepareContinuation(); runActive = true;
        // Settings and the flight are saved after runActive is set, which rewrites the file with
        // the restored state.
        Settings.resumeLevel = CampaignLevel; Settings.highestLevel = Mathf.Max(Settings.highestLevel, CampaignLevel); SaveProgress(); SaveFlight();
        return true;
    }
    /// <summary>
    /// Converts every legacy z to the current route layout for the snapshot's level. The offset is
    /// recomputed from the mapped position, so the route consistency check still holds. Bird data
    /// is left unchanged.
    /// </summary>
    static void MigrateLegacyFlight(FlightSnapshot s) {
        Func<float, float> Map = z => RiverRoute.FromLegacyZ(z, s.level);
        float lz = Map(s.position.z); s.route = Map(s.route); s.offset = lz - s.route; s.position.z = lz;
        // A respawn distance of zero or less is kept as it is.
        if (s.respawn > 0f) s.respawn = Map(s.respawn);
        foreach (TargetSnapshot t in s.targets) { t.z = Map(t.z); t.position.z = Map(t.position.z); }
        foreach (ShotSnapshot b in s.shots) b.position.z = Map(b.position.z);
        foreach (ArtillerySnapshot a in s.shells) { a.from.z = Map(a.from.z); a.target.z = Map(a.target.z); }
        // Marking the snapshot as layout 2 makes the recheck in RestoreFlight use the current
        // level end.
        s.layout = 2;
    }
    /// <summary>
    /// Recreates a shell visual at its saved point in flight and hides it if it had already
    /// impacted. Also adds a world-space line marker with 49 points.
    /// </summary>
    void RestoreArtillery(ArtillerySnapshot snap) {
        Transform shell = RiverProjectileVisual.Create(transform, true);
        shell.localScale = new Vector3(1.15f, 1.55f, 1.15f);
        RiverProjectileVisual visual = shell.GetComponent<RiverProjectileVisual>();
        visual.Configure(metal, amber, amber);
        var circle = new GameObject("Restored artillery danger circle"); circle.transform.SetParent(transform);
        var marker = circle.AddComponent<LineRenderer>(); marker.sharedMaterial = shotMaterial; marker.useWorldSpace = true; marker.positionCount = 49;
        visual.PlaceShell(snap.from, snap.target, snap.age, snap.duration); shell.gameObject.SetActive(!snap.impacted);
        artillery.Add(new Artillery { from = snap.from, target = snap.target, age = snap.age, duration = snap.duration, impacted = snap.impacted, shell = shell, visual = visual, marker = marker });
    }
    /// <summary>Wind pushes only the player sideways, and only where the path stays safe;
    /// fog and warnings follow the level's weather pattern.</summary>
    public float WindSpeed { get; private set; }
    /// <summary>
    /// Fog is zero unless the game is flying or paused.
    /// </summary>
    public float FogStrength {
        get { return State != FlightState.Flying && State != FlightState.Paused ? 0f : RiverWeatherPattern.Fog(CampaignLevel, Distance); }
    }
    /// <summary>
    /// Priority order is active wind, then an upcoming wind warning, then fog, then an empty
    /// string. Nothing shows while crashing or protected.
    /// </summary>
    public string WeatherNotice {
        get {
            if (State != FlightState.Flying || IsCrashing || Protected) return "";
            if (Mathf.Abs(WindSpeed) > .1f)
                return WindSpeed > 0f ? L("RÜZGÂR → · SOLA DENGE VER", "WIND → · STEER LEFT") : L("RÜZGÂR ← · SAĞA DENGE VER", "WIND ← · STEER RIGHT");
            if (RiverWeatherPattern.Warning(CampaignLevel, Distance, Speed))
                return RiverWeatherPattern.Direction(CampaignLevel, Distance + Speed * 2.5f) <= 0
                    ? L("RÜZGÂR YAKLAŞIYOR ←", "WIND APPROACHING ←") : L("RÜZGÂR YAKLAŞIYOR →", "WIND APPROACHING →");
            return FogStrength > .25f ? L("SİS KUŞAĞI · HIZINI AZALT", "FOG BANK · SLOW DOWN") : "";
        }
    }

    /// <summary>
    /// Wind is zero while protected, crashing, not flying, or within 150 units of the bridge. In
    /// those cases the candidate passes through unchanged.
    /// </summary>
    Vector3 ApplyFlightWind(Vector3 candidate, float dt) {
        WindSpeed = 0f;
        if (Protected || IsCrashing || State != FlightState.Flying || Mission.Bridge - candidate.z < 150f)
            return candidate;
        float gust = RiverWeatherPattern.Wind(CampaignLevel, candidate.z);
        // Both the current spot and a point Speed·ShoreGrace ahead must be safe by a margin of 8,
        // or no wind applies.
        if (Mathf.Abs(gust) < .001f ||
            !PatrolSafe(candidate.x, candidate.z, 8f) || !PatrolSafe(candidate.x, candidate.z + Speed * ShoreGrace, 8f))
            return candidate;
        // The sideways push is gust times dt. For example, gust 3 and dt 0.02 move the player 0.06
        // to the right.
        Vector3 pushed = candidate + Vector3.right * (gust * dt);
        // A push that would leave a safe path is discarded whole, and WindSpeed stays 0.
        if (!SafeFlightPath(candidate, pushed) || !PatrolSafe(pushed.x, pushed.z, 8f)) return candidate;
        WindSpeed = gust;
        return pushed;
    }
    void DisposeFlightWeather() { if (mistMaterial) Destroy(mistMaterial); }
}
}
