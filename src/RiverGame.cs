/*
 * Runs the game's in-flight presentation and helpers. It builds and animates non-colliding
 * atmosphere (engine exhaust and heat ribbons, cloud patches with water shadows, five scripted
 * gull flights) and places riverside cottages. It also runs an autopilot that scores candidate
 * lanes by simulating three seconds ahead, crossfades campaign music with a bridge tension layer,
 * and holds back enemy fire when the player enters a narrow island channel. ResetAtmosphere
 * creates fxProperties, the ribbon and bird lists and the bird flight state that UpdateAtmosphere,
 * BirdPose and StepBirdFlights then read each frame. Music uses three looping sources whose roles
 * swap when a crossfade completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace RiverStrike {

public partial class RiverGame : MonoBehaviour {
    public const string GameTitle = "RIVUNOX";

    public Material metal, road, marking, amber, shotMaterial, enemyShotMaterial, supplyMaterial;
    public Material exhaustMaterial, heatMaterial, cloudMaterial, cloudShadowMaterial;
    public GameObject birdModel, houseModel;
    public Camera flightCamera;
    Transform atmosphereRoot, heatRibbon;
    Mesh fxQuad;
    MaterialPropertyBlock fxProperties;
    float exhaustPower;
    BirdFlight[] birdFlights;
    float pilotPlanTime, pilotLane;
    public AudioClip music;
    public AudioClip[] missionMusic;
    public AudioClip[] campaignMusic;
    public AudioClip bridgeMusic;
    AudioSource musicIncoming;   // Next campaign group, faded in on a group change.
    AudioSource musicTension;    // Bridge theme, faded in near the bridge.
    /// <summary>
    /// Smoothed bridge-theme level from 0 to 1. It moves toward the tension target at .65 per
    /// second, so a full swell takes about 1.5 seconds.
    /// </summary>
    float tensionGain;
    bool musicPaused;
    const float ArtilleryRadius = 4f, ArtilleryBlastTime = .8f;
    /// <summary>
    /// NarrowChannelWidth is the widest open-water run that still counts as a narrow channel.
    /// NarrowWarningTime is the minimum cooldown forced on enemies when such a channel is entered.
    /// </summary>
    const float NarrowChannelWidth = 20f, NarrowShotSpacing = .85f, NarrowWarningTime = .8f;
    bool narrowIslandFire;
    /// <summary>
    /// islandFireScan counts down to the next channel scan. islandFireExit keeps the narrow state
    /// alive for .6 s after the last detection. islandFireDistance is where the last scan ran.
    /// </summary>
    float islandFireScan, islandFireExit, narrowShotDelay, islandFireDistance;
    /// <summary>
    /// Campaign level the pacing state belongs to. Whenever it differs from CampaignLevel,
    /// UpdateEnemyFirePacing resets the pacing and records the new level.
    /// </summary>
    int islandFireLevel = -1;
    Transform preparedRoot, preparedBridge;
    int preparedLevel = -1;
    double worldDistanceOffset;
    int lastDamageCause;
    FlightSnapshot savedFlight;
    bool runActive;
    float saveTimer;
    int savedLives, savedBombs, savedBridge, savedScore;
    float savedFuel;
    Transform mistSheet;
    Material mistMaterial;

    public GameObject aircraftModel, boatModel, fuelModel, hangarModel, tankModel, helicopterModel;

    Transform player, visual, targetsRoot, bridge;
    RiverAircraftEffects flightEffects;
    RiverLowFlightShadow lowFlightShadow;
    AudioSource audioMusic, engine;
    RiverEffects effects;
    RiverMobile mobile;
    float fireCooldown, invulnerable, shake, flash, fpsTime, lateralSpeed;
    float simulationTime, noticeTime, steerForShots;
    int frames, missionStartScore;
    float forwardOffset, crashTime = -1f, respawnDistance;
    float inputSteer, inputThrottle;
    bool inputFire, pendingBomb, startingFrame;
    const float ShoreGrace = 1.5f; // Player may cross land/shoreline this long before a crash begins
    float shoreTime = -1f;
    bool returningToRiver;
    Quaternion oldSunRotation, newSunRotation;
    float oldSunIntensity, newSunIntensity;
    Color oldEquator, newEquator, oldGround, newGround, oldSky, newSky;
    Color oldSun, newSun, oldAmbient, newAmbient;
    ParticleSystem weatherParticles;
    Material weatherMaterial;
    Light regionSun;
    public RiverMissionDefinition[] missions;
    public GameObject[] landscapes;
    bool showSettings;
    RiverEnvironment streamTemplate;
    Material fishSurface;
    Mesh fishShape;

    public float ExhaustPower => exhaustPower;
    public int VisibleBirdCount { get; private set; }
    /// <summary>
    /// Five campaign levels share a music group, capped at group 19. For example, levels 1–5 give
    /// 0, level 12 gives 11/5 = 2, and level 200 gives 39, clamped to 19.
    /// </summary>
    public int MusicGroup => Mathf.Clamp((CampaignLevel - 1) / 5, 0, 19);
    /// <summary>The music track whose volume to read for the HUD/tests — the fade's destination.</summary>
    public int ActiveMusicGroup => incomingMusicIndex >= 0 ? incomingMusicIndex : activeMusicIndex;
    /// <summary>Crossfade progress, 0 = old track only … 1 = new track only.</summary>
    public float MusicCrossfade => musicBlend;
    public float BridgeMusicGain => tensionGain;

    /// <summary>
    /// One flight per gull instance created in ResetAtmosphere. The index picks the route, and a
    /// flight with a negative age has not launched yet.
    /// </summary>
    void ResetBirdFlights() {
        birdFlights = new BirdFlight[5];
        for (int i = 0; i < birdFlights.Length; i++) birdFlights[i] = new BirdFlight();
    }

    void StepBirdFlights(float dt) {
        if (birdFlights == null) ResetBirdFlights();
        for (int i = 0; i < birdFlights.Length; i++) {
            var flight = birdFlights[i];
            if (flight.finished) continue;
            // Launch points are spread evenly from 140 to Mission.Bridge − 150. With a bridge at
            // 690 the step is 100, giving 140, 240, 340, 440 and 540.
            float trigger = 140f + i * (Mission.Bridge - 290f) / 4f;
            // Flights 1 and 3 swing out over a shore and back, while 0, 2 and 4 cross the river.
            // The side is −1 for flights 0, 1 and 4 and +1 for flights 2 and 3.
            bool weaveShore = i == 1 || i == 3;
            int side = weaveShore ? (i == 1 ? -1 : 1) : (i == 2 ? 1 : -1);
            if (flight.age < 0f) {
                if (Distance < trigger - 70f) continue;  // Never arrive immediately.
                // A player who is already past the launch window, for example after respawning
                // further downstream, skips this flight permanently.
                if (Distance > trigger + 15f) { flight.finished = true; continue; }
                flight.age = 0f;
                // The bird appears 22 units beyond the trigger and flies toward the player. startX
                // and endX lie on opposite sides, and shoreX sits 7 units outside the bank on the
                // start side.
                flight.z = trigger + 22f;
                flight.startX = SideFlightEdge(flight.z, 13f, side);
                flight.endX = SideFlightEdge(flight.z, 13f, -side);
                flight.shoreX = RiverRoute.Center(flight.z) + side * (RiverRoute.Width(flight.z) + 7f);
            } else flight.age += dt;

            Vector3 p; Quaternion rot; BirdPose(i, out p, out rot);
            int wingSide = weaveShore ? side : -side;
            // A flight only ends after its 5-second leg, once it has crossed the edge on wingSide
            // or dropped just below the bottom of the camera view.
            if (flight.age >= 5f &&
                (wingSide * (p.x - SideFlightEdge(p.z, p.y, wingSide)) >= 0f ||
                 flightCamera.WorldToViewportPoint(p).y < -.12f)) flight.finished = true;
        }
    }

    /// <summary>
    /// t normalises the leg to 5 seconds, and z closes on the player at 8.8 units per second.
    /// Tangent is dx per second of age, which keeps the look rotation on the flight path.
    /// </summary>
    void BirdPose(int i, out Vector3 position, out Quaternion rotation) {
        var flight = birdFlights[i];
        float t = flight.age / 5f;
        float z = flight.z - flight.age * 8.8f;
        bool weaveShore = i == 1 || i == 3;
        float x, tangent;
        // Weaving x follows sin(πt): at age 2.5 s (t = .5) the bird is exactly at shoreX with zero
        // tangent, and at t = 1 it is back at startX. The cosine term is the matching derivative.
        if (weaveShore && t <= 1f) {
            x = Mathf.LerpUnclamped(flight.startX, flight.shoreX, Mathf.Sin(t * Mathf.PI));
            tangent = (flight.shoreX - flight.startX) * Mathf.PI / 5f *
                      Mathf.Cos(t * Mathf.PI);
        } else {
            // After the weave, x continues in a straight line with the sine's slope at t = 1 (cos
            // π = −1), so the heading has no jump. Straight crossings use LerpUnclamped and keep
            // going past endX.
            tangent = weaveShore ? (flight.startX - flight.shoreX) * Mathf.PI / 5f :
                                  (flight.endX - flight.startX) / 5f;
            x = weaveShore ? flight.startX + tangent * (flight.age - 5f) : Mathf.LerpUnclamped(flight.startX, flight.endX, t);
        }
        // Height is at least 13, or 7 above the terrain under the bird, plus a ±.6 bob phased by
        // index.
        position = new Vector3(x, Mathf.Max(13f, RiverRoute.Height(x, z) + 7f) +
                                  Mathf.Sin(simulationTime * 2f + i) * .6f, z);
        rotation = Quaternion.LookRotation(new Vector3(tangent, 0f, -8.8f));
    }

    /// <summary>
    /// Returns the first transform whose name begins with the prefix, searching inactive children
    /// and the root itself, or null when nothing matches.
    /// </summary>
    Transform FindPart(Transform root, string name) {
        foreach (var t in root.GetComponentsInChildren<Transform>(true)) {
            if (t.name.StartsWith(name)) return t;
        }
        return null;
    }
    Transform Ribbon(string name, Transform parent, Material material) {
        // A single quad mesh is built lazily and shared by every ribbon. It is one unit wide,
        // centred on x, and runs from z 0 to −1, so scaling z stretches it backwards from its
        // anchor.
        if (!fxQuad) {
            fxQuad = new Mesh { name = "Atmosphere shared ribbon" };
            fxQuad.vertices = new Vector3[] {
                new Vector3(-.5f,0,0), new Vector3(.5f,0,0), new Vector3(-.5f,0,-1), new Vector3(.5f,0,-1)
            };
            fxQuad.uv = new Vector2[] { new Vector2(0,0), new Vector2(1,0), new Vector2(0,1), new Vector2(1,1) };
            fxQuad.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
            fxQuad.RecalculateNormals();
        }
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<MeshFilter>().sharedMesh = fxQuad;
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = material;
        r.shadowCastingMode = ShadowCastingMode.Off;
        r.receiveShadows = false;
        return go.transform;
    }

    /// <summary>
    /// Clear drops anything previously stored in the shared block, so the renderer receives only
    /// _Opacity. The object must carry a Renderer.
    /// </summary>
    void Opacity(Transform obj, float opacity) {
        fxProperties.Clear();
        fxProperties.SetFloat("_Opacity", opacity);
        obj.GetComponent<Renderer>().SetPropertyBlock(fxProperties);
    }

    void ResetAtmosphere() {
        if (fxProperties == null) fxProperties = new MaterialPropertyBlock();
        if (atmosphereRoot) {
            // Destroy takes effect at the end of the frame, so deactivating first hides the old
            // atmosphere immediately.
            atmosphereRoot.gameObject.SetActive(false);
            Destroy(atmosphereRoot.gameObject);
        }
        atmosphereRoot = new GameObject("Atmosphere / non-colliding").transform;
        atmosphereRoot.SetParent(transform);
        exhausts.Clear(); cloudPatches.Clear(); cloudShadows.Clear();
        birds.Clear(); birdWings.Clear(); birdWingRest.Clear();
        exhaustPower = 0f;
        ResetBirdFlights();

        if (exhaustMaterial) {
            // One exhaust ribbon is placed at each child whose name starts with "Exhaust", then
            // nudged .025 up and .08 back in the aircraft's local space.
            foreach (var t in visual.GetComponentsInChildren<Transform>()) {
                if (!t.name.StartsWith("Exhaust")) continue;
                var ex = Ribbon("Throttle exhaust", visual, exhaustMaterial);
                ex.position = t.position;
                ex.localPosition += new Vector3(0, .025f, -.08f);
                exhausts.Add(ex);
            }
        }
        if (heatMaterial) {
            heatRibbon = Ribbon("Local engine heat distortion", visual, heatMaterial);
            heatRibbon.localPosition = new Vector3(0, .4f, -1.9f);
            heatRibbon.localScale = new Vector3(1.7f, 1f, 4.5f);
        }
        // Clouds and shadows are only created when both materials are assigned. They are added in
        // pairs so that matching indices stay together in UpdateAtmosphere.
        if (cloudMaterial && cloudShadowMaterial) for (int i = 0; i < 3; i++) {
            var cloud = Ribbon("Thin cloud", atmosphereRoot, cloudMaterial);
            cloud.localScale = new Vector3(36f, 1f, 23f);
            cloudPatches.Add(cloud);
            var shadow = Ribbon("Soft water cloud shadow", atmosphereRoot, cloudShadowMaterial);
            shadow.localScale = new Vector3(38f, 1f, 26f);
            cloudShadows.Add(shadow);
        }
        // Gulls start hidden until their flight launches. Each wing pivot found is stored with its
        // rest rotation, left before right, for the flap animation.
        if (birdModel) for (int i = 0; i < 5; i++) {
            var bird = Instantiate(birdModel, atmosphereRoot).transform;
            bird.name = "Shore gull " + i;
            bird.localScale = Vector3.one * 3.8f;
            bird.gameObject.SetActive(false);
            birds.Add(bird);
            foreach (var name in new[] { "WingLeftPivot", "WingRightPivot" }) {
                Transform wing = FindPart(bird, name);
                if (wing) { birdWings.Add(wing); birdWingRest.Add(wing.localRotation); }
            }
        }
        UpdateAtmosphere();
    }

    void UpdateAtmosphere() {
        if (!player || !visual) return;
        UpdateRegionWeather();

        bool airborne = State == FlightState.Flying && !IsCrashing;
        // Exhaust target rises from .12 at speed 13 to 1 at speed 36; speed 24.5 gives about .56.
        // Power moves toward it at 2.5 per second, freezes while paused and drops to 0 in any
        // other state.
        float target = airborne ? Mathf.Lerp(.12f, 1f, Mathf.InverseLerp(13f, 36f, Speed)) : 0f;
        if (airborne) exhaustPower = Mathf.MoveTowards(exhaustPower, target, Time.deltaTime * 2.5f);
        else if (State != FlightState.Paused) exhaustPower = 0f;

        foreach (var ex in exhausts) {
            ex.gameObject.SetActive(exhaustPower > 0 && !IsCrashing);
            // At full power a plume is .33 wide and 1.1 long with opacity .83. At zero power the
            // plume is hidden.
            ex.localScale = new Vector3(.25f + exhaustPower * .08f, 1f, .15f + exhaustPower * .95f);
            Opacity(ex, .28f + exhaustPower * .55f);
        }
        if (heatRibbon) {
            heatRibbon.gameObject.SetActive(exhaustPower > .05f && !IsCrashing && State != FlightState.Menu);
            fxProperties.Clear();
            // Distortion strength grows with power and is cut to 55% at quality setting 0.
            fxProperties.SetFloat("_Strength",
                (.00025f + exhaustPower * .0009f) * (Settings.quality == 0 ? .55f : 1f));
            heatRibbon.GetComponent<Renderer>().SetPropertyBlock(fxProperties);
        }

        float weatherFactor = Region.weather == RiverWeather.Rain ? 1.3f :
                              RegionIndex == 5 ? 1.45f : 1f;
        for (int i = 0; i < cloudPatches.Count; i++) {
            // Each cloud repeats every 420 world units, offset 135 per index, and sits 210 − 110·i
            // into its cell. Example: cloud 0, no offset, Distance 500 gives floor(500/420)·420 +
            // 210 = 630. The arithmetic uses double so large world offsets keep precision.
            float cycle = (float)(Math.Floor((Distance + worldDistanceOffset + i * 135f) / 420f) * 420f + 210f - i * 110f - worldDistanceOffset);
            // Lateral position is the river centre plus a world-anchored ±45 swing and a slow ±8
            // drift. The shadow sits 6 units aside and 3 back on the water.
            float x = RiverRoute.Center(cycle) + (float)Math.Sin((cycle + worldDistanceOffset) * .017 + i) * 45f +
                      Mathf.Sin(simulationTime * .035f + i) * 8f;
            cloudPatches[i].position = new Vector3(x, 18f, cycle);
            cloudShadows[i].position = new Vector3(x + 6f, .17f, cycle - 3f);
            bool visible = cycle - Distance > -60f && cycle - Distance < 170f;
            // Clouds fade out as they near the player's position. A point 11 units behind the
            // cloud centre is used; at 22 or less the cloud is invisible, at 42 or more fully
            // drawn, and at 32 half.
            float dx = Vector2.Distance(new Vector2(x, cycle - 11f), new Vector2(player.position.x, Distance));
            float clearance = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(22f, 42f, dx));
            // No cloud may cover the wider crossing zone while the player approaches.
            if (Mathf.Abs(Distance - Mission.Bridge) < 170f) clearance = 0f;
            cloudPatches[i].gameObject.SetActive(visible);
            cloudShadows[i].gameObject.SetActive(visible);
            Opacity(cloudPatches[i], .11f * clearance * weatherFactor);
            Opacity(cloudShadows[i], .055f * clearance);
        }

        VisibleBirdCount = 0;
        for (int i = 0; i < birds.Count; i++) {
            BirdFlight flight = birdFlights[i];
            // Birds show only while flying or paused, launched and unfinished. Launched birds keep
            // being posed even when hidden.
            bool wanted = (State == FlightState.Flying || State == FlightState.Paused) &&
                          flight.age >= 0f && !flight.finished;
            // SetActive is only called on a change.
            if (birds[i].gameObject.activeSelf != wanted) birds[i].gameObject.SetActive(wanted);
            if (flight.age >= 0f) {
                BirdPose(i, out Vector3 birdPosition, out Quaternion birdRotation);
                birds[i].SetPositionAndRotation(birdPosition, birdRotation);
            }
            if (wanted) VisibleBirdCount++;
        }
        for (int i = 0; i < birdWings.Count; i++) {
            // Flap continuously around whichever flight phase the pair is in,
            // with a little stroke asymmetry — the far wing differs from the
            // near one, as on any banked bird.
            float side = i % 2 == 0 ? 1f : -1f;
            // Wing index i/2 as a float shifts each wing's phase by .45 radians from the previous
            // one. The flap amplitude is ±42 degrees at 10 radians per second.
            float flap = Mathf.Sin(simulationTime * 10f + i / 2f * .9f) *
                         42f;
            birdWings[i].localRotation = birdWingRest[i] *
                Quaternion.Euler(0f, side * flap, side * (25f + flap * .15f));
        }

        foreach (var tank in targets) {
            if (!tank.fuel || !tank.tr) continue;
            // Fuel tanks bob ±.035 around a height of .15, with each tank's phase taken from its
            // z.
            tank.tr.position = new Vector3(tank.x, .15f + Mathf.Sin(simulationTime * 1.6f + tank.z) * .035f, tank.z);
            if (tank.beacons != null) {
                for (int i = 0; i < tank.beacons.Length; i++) {
                    // Beacons pulse between .4 and 2.0 while refueling within 8 units of the tank,
                    // and otherwise glow steadily at .3.
                    float amount = Refueling && Mathf.Abs(tank.z - Distance) < 8f
                        ? 1.2f + Mathf.Sin(simulationTime * 9f - i) * .8f
                        : .3f;
                    fxProperties.Clear();
                    fxProperties.SetColor("_EmissionColor", new Color(.1f, 1f, .35f) * amount);
                    tank.beacons[i].SetPropertyBlock(fxProperties);
                }
            }
        }
    }

    void SetupFuelLights(Target t) {
        var renderers = new List<Renderer>();
        // Only renderers whose names start with "SupplyBeacon" get the supply material and are
        // kept for the pulsing glow.
        foreach (var r in t.tr.GetComponentsInChildren<Renderer>()) if (r.name.StartsWith("SupplyBeacon")) { r.sharedMaterial = supplyMaterial; renderers.Add(r); }
        t.beacons = renderers.ToArray();
    }
    void SpawnHouses() {
        if (!houseModel) return;
        // The three cottages start at a legacy position that moves 110 further per mission index
        // and is converted for the current campaign level.
        float start = RiverRoute.FromLegacyZ(620 + MissionIndex * 110, CampaignLevel);
        RiverEnvironment sceneEnvironment = landscapes != null && landscapes.Length > MissionIndex && landscapes[MissionIndex] ? landscapes[MissionIndex].GetComponent<RiverEnvironment>() : null;
        for (int i = 0; i < 3; i++) {
            // Cottages are spaced 23 apart on the low-x bank, 18 outside the river edge, with
            // every odd one 9 further out; for example, cottage 1 sits 27 beyond the edge.
            float z = start + i * 23, sx = RiverRoute.Center(z) - RiverRoute.Width(z) - 18 - i % 2 * 9, y = RiverRoute.Height(sx, z);
            var root = new GameObject("Riverside cottage and garden").transform;
            root.SetParent(targetsRoot); root.position = new Vector3(sx, y, z);
            var house = Instantiate(houseModel, root);
            house.name = "Riverside cottage";
            house.transform.localPosition = Vector3.zero; house.transform.localRotation = Quaternion.Euler(0, 15 + i * 12, 0);
            house.transform.localScale = Vector3.one * 1.9f;
            RegisterShoreStructure(house.transform);
            // The garden is only added when this mission's landscape carries a RiverEnvironment,
            // whose bark and leaf materials it uses.
            if (sceneEnvironment) {
                Box("Garden soil", new Vector3(-8, .16f, 2), new Vector3(4f, .24f, 10), sceneEnvironment.barkMaterial, root);
                for (int p = 0; p < 4; p++) {
                    var plant = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    plant.name = "Garden crop";
                    plant.transform.SetParent(root, false);
                    plant.transform.localPosition = new Vector3(-8f, .48f, -2 + p * 2.5f);
                    plant.transform.localScale = new Vector3(1.5f, .55f, 1.2f);
                    plant.GetComponent<Renderer>().sharedMaterial = sceneEnvironment.leafMaterial;
                    // Crops are decorative, so their primitive colliders are removed.
                    Destroy(plant.GetComponent<Collider>());
                }
                for (int r = 0; r < 3; r++) Box("Yard fence post", new Vector3(7f, .8f, -5 + r * 5), new Vector3(.22f, 1.6f, .22f), sceneEnvironment.barkMaterial, root);
            }
        }
    }

    float PilotThrottle() {
        // Returns −1 to slow down when fuel is below 90 and a fuel tank lies between 7 behind and
        // 30 ahead; otherwise returns 0.
        if (Fuel < 90f) foreach (var t in targets) if (t.fuel && t.tr && t.z - Distance > -7 && t.z - Distance < 30) return -1f;
        return 0f;
    }

    float PilotSteer(float dt) {
        // Autopilot: choose a safe lateral lane from the nearest targets,
        // islands and fuel tank.
        pilotPlanTime -= dt;
        // Replanning happens every .12 s; between plans the previous pilotLane is kept.
        if (pilotPlanTime <= 0f) {
            pilotPlanTime = .12f;
            float preferred = RiverRoute.Center(Distance + 25f), best = 95f;
            foreach (var t in targets) {
                // The default aim is the nearest live hostile more than 15 and less than 95 ahead,
                // or else the river centre 25 ahead.
                if (t.fuel || t.bridgeTank || !t.tr || t.health <= 0) continue;
                float dz = t.z - Distance;
                if (dz > 15 && dz < best) { best = dz; preferred = t.tr.position.x; }
            }
            bool tankOpposite = false;
            if (Fuel < 90f) {
                // When fuel is low, any tank from 7 behind to 75 ahead overrides the aim (the last
                // one in the list wins) and raises the weight of staying on that line.
                foreach (var t in targets) if (t.fuel && t.tr && t.z - Distance > -7 && t.z - Distance < 75) {
                    preferred = t.tr.position.x;
                    tankOpposite = true;
                }
            }
            // Autopilot: for the next three seconds, rank candidate lanes by land,
            // islands, live targets and enemy shots, and by the preferred lane.
            float bestScore = float.PositiveInfinity;
            float chosenLane = pilotLane;
            // Thirty-five lanes from −.85 to +.85 of the half-width are each simulated over thirty
            // 0.1 s steps. The score starts with a small penalty for moving away from the current
            // lane, to discourage dithering.
            for (int c = -17; c <= 17; c++) {
                float lane = c * .05f, px = player.position.x, pz = Distance,
                      laneSpeed = lateralSpeed, rawScore = Mathf.Abs(lane - chosenLane) * .3f;
                for (int s = 1; s <= 30; s++) {
                    float laneX = RiverRoute.Center(pz + 10) + RiverRoute.Width(pz + 10) * lane;
                    // Simulated drift heads toward the lane at up to 25 units per second, changing
                    // by at most 16 per step.
                    laneSpeed = Mathf.MoveTowards(laneSpeed, Mathf.Clamp((laneX - px) * .45f, -1f, 1f) * 25f,
                        16f);
                    px += laneSpeed * .1f; pz += Speed * .1f;
                    float clearance = RiverRoute.Width(pz) - Mathf.Abs(px - RiverRoute.Center(pz));
                    if (clearance <= 3.5f || RiverRoute.Island(px, pz) >= -.7f ||
                        RiverRoute.Island(px - 2.5f, pz) >= -.7f || RiverRoute.Island(px + 2.5f, pz) >= -.7f)
                        rawScore += 10000 + (31 - s) * 1000;
                    rawScore += Mathf.Max(0f, 7f - clearance) * 2f;
                    // At one second ahead, distance from the preferred x costs 8 per unit while
                    // heading for a tank and .8 otherwise.
                    if (s == 10) rawScore += Mathf.Abs(px - preferred) * (tankOpposite ? 8f : .8f);
                    // Obey the exact live mines/tanks, not just the stream centre.
                    foreach (var o in targets) if (o.tr && !o.fuel && !o.bridgeTank && o.health > 0 &&
                        Mathf.Abs(o.z - ((o.aerial ? (o.jet ? 18 : 2) * Difficulty : 0f) * s * .1f) - pz) < o.footprint.y + 3f &&
                        Mathf.Abs(o.tr.position.x - px) < o.footprint.x + 3f) rawScore += 150f;
                    // Also dodge the straight-line paths of enemy shots.
                    if (s <= 12) {
                        float t = s * .1f;
                        foreach (var b in bullets) if (b.enemy && b.tr) {
                            Vector3 sp = b.tr.position + b.velocity * t;
                            // Enemy shots are extrapolated in straight lines for the first 1.2 s,
                            // and each step that brings one within 4 units adds 60.
                            if (Mathf.Abs(sp.z - pz) < 4f &&
                                Mathf.Abs(sp.x - px) < 4f) rawScore += 60f;
                        }
                    }
                }
                // Strict comparison lets the first-scored candidate win a tie, so ties favour the
                // lower lane index.
                if (rawScore < bestScore) { bestScore = rawScore; pilotLane = lane; }
            }
        }
        // Final target bearing belongs to the chosen channel lane; otherwise a far
        // lane can be selected, only to be yanked back by this recommendation.
        float laneTarget = RiverRoute.Center(Distance + 10) + RiverRoute.Width(Distance + 10) * pilotLane;
        // Steering is the lateral error times .45, clamped to ±1; being 2 units left of the lane
        // target gives .9.
        return Mathf.Clamp((laneTarget - player.position.x) * .45f, -1f, 1f);
    }

    public void ToggleMusic() {
        Settings.musicEnabled = !Settings.musicEnabled;
        // Saving first means the toggle persists before the sources are updated.
        SaveProgress();
        UpdateAudio();
    }

    AudioSource MusicSource() {
        // Each source is 2D, looping and starts silent; UpdateCampaignMusic sets every volume.
        var source = gameObject.AddComponent<AudioSource>();
        source.loop = true;
        source.playOnAwake = false;
        source.spatialBlend = 0f;
        source.volume = 0f;
        return source;
    }

    void InitializeCampaignMusic() {
        audioMusic = MusicSource();
        musicIncoming = MusicSource();
        musicTension = MusicSource();
        musicTension.clip = bridgeMusic;
    }

    /// <summary>
    /// Falls back to the general music clip when the group has no dedicated track.
    /// </summary>
    AudioClip CampaignClip(int index) {
        if (campaignMusic == null || index >= campaignMusic.Length || !campaignMusic[index]) return music;
        return campaignMusic[index];
    }

    void UpdateCampaignMusic(float dt) {
        if (!audioMusic || !musicIncoming) return;
        bool paused = State == FlightState.Paused;
        // Pause and resume are applied only on a state change. Returning early while paused
        // freezes both the crossfade and the tension gain.
        if (paused != musicPaused) {
            foreach (var source in new[] { audioMusic, musicIncoming, musicTension }) {
                if (paused) source.Pause(); else source.UnPause();
            }
            musicPaused = paused;
        }
        if (paused) return;

        int group = MusicGroup;
        AudioClip clip = CampaignClip(group);
        // On the first play the tension layer starts too, aligned by sample position with the main
        // track so their loops stay in time.
        if (activeMusicIndex < 0 && clip) {
            audioMusic.clip = clip;
            audioMusic.Play();
            activeMusicIndex = group;
            if (musicTension.clip) {
                musicTension.Play();
                musicTension.timeSamples = audioMusic.timeSamples % musicTension.clip.samples;
            }
        }
        // A group change starts the new clip at the current track's position, modulo the new
        // clip's length. While a fade is running, further changes wait until it finishes.
        if (incomingMusicIndex < 0 && group != activeMusicIndex && clip) {
            musicIncoming.clip = clip;
            musicIncoming.Play();
            musicIncoming.timeSamples = audioMusic.timeSamples % clip.samples;
            incomingMusicIndex = group;
            musicBlend = 0f;
        }
        if (incomingMusicIndex >= 0) {
            // A crossfade takes 4 seconds; a negative dt cannot reverse it.
            musicBlend = Mathf.MoveTowards(musicBlend, 1f, Mathf.Max(0f, dt) / 4f);
            // On completion the old source stops and the roles swap, so audioMusic always holds
            // the playing track and musicIncoming the spare.
            if (musicBlend >= 1f) {
                audioMusic.Stop();
                var previous = audioMusic;
                audioMusic = musicIncoming;
                musicIncoming = previous;
                activeMusicIndex = incomingMusicIndex;
                incomingMusicIndex = -1;
            }
        }

        // Tension rises from 0 at 180 units before the bridge to 1 at 35; at 107.5 units it is .5.
        // It applies only while flying, not crashing, with the bridge still standing.
        float tension = State == FlightState.Flying && !IsCrashing && BridgeHealth > 0
            ? Mathf.InverseLerp(180f, 35f, Mission.Bridge - Distance) : 0f;
        tensionGain = Mathf.MoveTowards(tensionGain, tension, Mathf.Max(0f, dt) * .65f);
        float volume = Settings.musicEnabled ? Settings.music * .32f : 0f;
        // An equal-power cos/sin crossfade puts both tracks at about 71% of the base volume
        // halfway through. The base is 32% of the music setting, and the tension layer plays at
        // half that.
        audioMusic.volume = volume * (incomingMusicIndex < 0 ? 1f : Mathf.Cos(musicBlend * Mathf.PI * .5f));
        musicIncoming.volume = incomingMusicIndex < 0 ? 0f : volume * Mathf.Sin(musicBlend * Mathf.PI * .5f);
        musicTension.volume = volume * tensionGain * .5f;
    }

    void ResetEnemyFirePacing() {
        narrowIslandFire = false;
        islandFireScan = islandFireExit = narrowShotDelay = 0f;
        // The caller overwrites this level with CampaignLevel straight after the reset.
        islandFireLevel = 0;
    }
    /// <summary>
    /// Samples the river row at z every .5 units, starting 2 inside the bank. Runs of open water
    /// are tracked, and the one nearest the player is kept. For example, a run from 10 to 25 with
    /// the player at 12 has zero cover and a width of 15.5, which counts as narrow if any island
    /// sample was found.
    /// </summary>
    static bool NarrowIslandChannel(float playerX, float z) {
        float c = RiverRoute.Center(z), hw = RiverRoute.Width(z);
        bool island = false, openWater = false;
        float openStart = 0f, fieldOfFire = float.MaxValue, fireWidth = 0f;
        for (float x = c - hw + 2; x <= c + hw; x += .5f) {
            island |= RiverRoute.Island(x, z) >= -.1f;
            // The water test stops 2 units before the far bank, so a run that is still open there
            // gets closed and measured.
            bool water = x < c + hw - 2 && RiverRoute.Safe(x, z, 2f) &&
                         RiverRoute.Island(x - 1.8f, z) < -.1f &&
                         RiverRoute.Island(x + 1.8f, z) < -.1f;
            if (water && !openWater) { openStart = x; openWater = true; }
            else if (!water && openWater) {
                // Cover is the player's distance outside the run, or zero when the player is
                // inside it.
                float end = x - .5f, cover = Mathf.Max(openStart - playerX, playerX - end, 0f);
                if (cover < fieldOfFire) { fieldOfFire = cover; fireWidth = end - openStart + .5f; }
                openWater = false;
            }
        }
        return island && fieldOfFire < float.MaxValue && fireWidth <= NarrowChannelWidth;
    }
    void UpdateEnemyFirePacing(float dt) {
        narrowShotDelay = Mathf.Max(0f, narrowShotDelay - dt);
        islandFireScan -= dt;
        if (islandFireLevel != CampaignLevel) {
            ResetEnemyFirePacing();
            islandFireLevel = CampaignLevel;
        }
        // The channel is rescanned every .2 s, or sooner if the player moved more than 12 units
        // since the last scan. Rows at 0, 12 and 24 ahead are checked, stopping at the first
        // narrow one.
        if (islandFireScan <= 0f || Mathf.Abs(Distance - islandFireDistance) > 12f) {
            bool channel = false;
            for (int ahead = 0; ahead <= 24 && !channel; ahead += 12)
                channel |= NarrowIslandChannel(player.position.x, Distance + ahead);
            islandFireScan = .2f; islandFireDistance = Distance;
            if (channel) islandFireExit = .6f;
        }
        bool was = narrowIslandFire;
        // narrowIslandFire stays true until .6 s after the last narrow detection, which bridges
        // short gaps between scans.
        narrowIslandFire = islandFireExit > 0f; islandFireExit = Mathf.Max(0f, islandFireExit - dt);
        // On entering a narrow channel, every hostile target other than balloons and bridge tanks
        // gets a cooldown of at least .8 s before it can shoot.
        if (narrowIslandFire && !was) foreach (var t in targets) if (!t.fuel && !t.balloon && !t.bridgeTank) t.cooldown = Mathf.Max(t.cooldown, NarrowWarningTime);
    }
}

} // namespace
