/*
 * Runs the flight side of the river game. Update reads global keys and either keyboard or mobile
 * input, then passes unscaled elapsed time to clock.Advance with StepSimulation as the callback.
 * Each step moves the aircraft along the route, burns fuel, tests rams against targets, fires,
 * drops a latched bomb, advances projectiles and artillery, and stops the aircraft at the bridge
 * while it stands. Once the bridge has fallen and the aircraft is past the mission end, the
 * mission completes. ResetRun rebuilds the player, the targets and the bridge from the current
 * mission, and Start prepares audio and a bullet pool before calling it. The pause, focus, quit
 * and start paths save flight state, and RenderFlightWeather places mist and fog relative to the
 * player's route distance.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace RiverStrike
{
    /// <summary>
    /// First-person river flight: hazards, patrol targets, refuel stations and a
    /// destructible bridge that must fall before the mission can be completed.
    /// </summary>
    public partial class RiverGame : MonoBehaviour
    {
        /// <summary>
        /// Builds the mist quad lazily, then on each call moves it and sets its shader values and
        /// the scene fog distances. It returns early with no player or camera, or while paused, so
        /// fog keeps its last values during a pause.
        /// </summary>
        private void RenderFlightWeather()
        {
            if (!player || !flightCamera || State == FlightState.Paused)
            {
                return;
            }
            float strength = FogStrength;
            if (!mistSheet)
            {
                // A horizontal mist sheet is created once and kept ahead of the
                // aircraft above the water.
                Shader shader = Resources.Load<Shader>("RivunoxMist");
                // If the shader resource is missing, no sheet is made and the next call tries to
                // load it again. mistMaterial is assigned only here, so the block below can rely
                // on it whenever mistSheet exists.
                if (shader)
                {
                    mistMaterial = new Material(shader)
                    {
                        name = "Rivunox distant mist"
                    };
                    GameObject layer = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    layer.name = "Distant mist / clear near flight";
                    // CreatePrimitive adds a collider, and it is removed so the sheet stays out of
                    // physics.
                    Destroy(layer.GetComponent<Collider>());
                    mistSheet = layer.transform;
                    mistSheet.SetParent(transform);
                    // A 90° turn about x turns the quad's visible face from -z to +y, so it lies
                    // flat and faces the aircraft above it.
                    mistSheet.rotation = Quaternion.Euler(90f, 0f, 0f);
                    // After the rotation the local y axis runs along the river, so the sheet spans
                    // 500 units across and 600 along the route in local scale.
                    mistSheet.localScale = new Vector3(500f, 600f, 1f);
                    Renderer layerRenderer = layer.GetComponent<Renderer>();
                    layerRenderer.sharedMaterial = mistMaterial;
                    layerRenderer.shadowCastingMode = ShadowCastingMode.Off;
                    layerRenderer.receiveShadows = false;
                }
            }
            if (mistSheet)
            {
                // When strength is near zero the sheet is only hidden; it is still moved and its
                // values still set.
                mistSheet.gameObject.SetActive(strength > 0.001f);
                // At 22 m/s the mist begins 66 + 20 = 86 m ahead of the route distance.
                // The sheet centre sits 300 m beyond that.
                float start = Distance + Speed * 3f + 20f;
                // The centre sits 300 ahead of start, which is half the 600 depth, so the near
                // edge lines up with start. At Distance 1000 and Speed 22, start is 1086, the
                // centre is 1386 and the far edge is 1686.
                mistSheet.position = new Vector3(
                    RiverRoute.Center(Distance + 120f), 12f, start + 300f);
                // The shader gets the same start value used to place the sheet.
                mistMaterial.SetFloat("_Start", start);
                mistMaterial.SetFloat("_Strength", strength * 0.7f);
                // Tint is the region sky moved 30% toward white.
                mistMaterial.SetColor("_Color", Color.Lerp(Region.sky, Color.white, 0.3f));
            }
            // Region 5 pulls the fog closer than the other regions.
            float nearBefore = RegionIndex == 5 ? 110f : 150f;
            float after = RegionIndex == 5 ? 340f : 460f;
            // Fog starts at whichever is larger: the camera-forward depth of the point
            // start-distance ahead of the player plus 12, or a floor lerped from nearBefore down
            // to 100 by strength. With strength 0 in an ordinary region the floor is 150. With
            // strength 1 it is 100.
            RenderSettings.fogStartDistance = Mathf.Max(
                Vector3.Dot(player.position + Vector3.forward *
                    (Speed * 3f + 20f) - flightCamera.transform.position,
                    flightCamera.transform.forward) + 12f,
                Mathf.Lerp(nearBefore, 100f, strength));
            // The end stays at least 85 beyond the start. Otherwise it lerps from 460 (340 in
            // region 5) down to 195 as strength rises.
            RenderSettings.fogEndDistance = Mathf.Max(
                RenderSettings.fogStartDistance + 85f, Mathf.Lerp(after, 195f, strength));
            // Drift is set only while the particle object is active. Snow has a slower base
            // sideways speed of 1.1 against 2.5, and wind adds twice its speed.
            if (weatherParticles && weatherParticles.gameObject.activeSelf)
            {
                var drift = weatherParticles.velocityOverLifetime;
                drift.x = (Region.weather == RiverWeather.Snow ? 1.1f : 2.5f) +
                    WindSpeed * 2f;
            }
        }
        public FlightState State { get; private set; }
        public int Score { get; private set; }
        /// <summary>
        /// Route distance is the player's world z. It reads 0 when no player exists.
        /// </summary>
        public float Distance => player ? player.position.z : 0f;
        public float NeutralSpeed
        {
            get
            {
                // Mobile idles at 18 and desktop at 22, and throttle offsets in StepSimulation are
                // measured from these values.
                return RiverMobile.Active ? 18 : 22;
            }
        }
        public int BridgeMaxHealth
        {
            get
            {
                // Desktop takes the hit count from the mission data. Mobile grows it with the
                // campaign level instead.
                if (!RiverMobile.Active)
                {
                    return Mission.bridgeHits;
                }
                // Integer division adds one hit per 20 levels: level 1 gives 5, level 21 gives 6,
                // level 81 gives 9, and Min caps anything higher at 9.
                return Mathf.Min(9, 5 + (CampaignLevel - 1) / 20);
            }
        }
        public bool Refueling { get; private set; }
        public bool Muted { get; private set; }
        public float Fps { get; private set; }
        /// <summary>
        /// The level is zero-padded to three digits, so level 7 shows as "007 / 100".
        /// </summary>
        public string Sector => CampaignLevel.ToString("000") + " / 100 · " + L("TUR ", "LAP ") + Lap + " · " + RegionName;
        public Transform Player => player;
        /// <summary>Black fade shown over the backdrop. It never stops movement,
        /// enemies, shots or bombs.</summary>
        public float TransitionFade { get; private set; }
        public bool NewRunRecord { get; private set; }
        public int BridgesPassed { get; private set; }
        /// <summary>Extra difficulty for every lap after the first: it starts near
        /// 1.0 and approaches 1.5 as more missions are completed beyond lap 1.</summary>
        public float LapDifficulty
        {
            get
            {
                if (Lap > 1)
                {
                    // Counts missions completed beyond lap 1 across laps. At lap 2, level 50 this
                    // gives 50 and 1 + 0.5·(1 − e^(−1/3)) ≈ 1.14. At lap 3, level 50 it gives 150
                    // and about 1.32.
                    float completedInLap = (Lap - 2) * 100f + CampaignLevel;
                    return 1f + 0.5f * (1f - Mathf.Exp(-completedInLap / 150f));
                }
                return 1f;
            }
        }
        /// <summary>
        /// Mathf.Lerp clamps its factor, so lap 1 never exceeds 1.624. Later laps start from 1.624
        /// and multiply by LapDifficulty, which stays at 1 or above while completedInLap is not
        /// negative.
        /// </summary>
        public float Difficulty =>
            Lap <= 1
                ? Mathf.Lerp(0.8f, 1.624f, CampaignBalanceProgress)
                : 1.624f * LapDifficulty;
        public bool IsCrashing => crashTime > 0f;
        /// <summary>
        /// Invulnerability counts only while flying normally; a crash or any other state cancels
        /// it.
        /// </summary>
        public bool Protected => invulnerable > 0f && !IsCrashing && State == FlightState.Flying;
        /// <summary>
        /// Reads 0 at the spawn distance of 40 and 1 at Mission.End, clamped to that range.
        /// </summary>
        public float Progress => Mathf.Clamp01((Distance - 40f) / (Mission.End - 40f));
        public float DamageFlash => flash;
        public bool AutoPilot { get; set; }

        /// <summary>
        /// Hides a projectile and returns it to the pool. A null or destroyed transform is ignored,
        /// so it cannot enter the queue.
        /// </summary>
        void ReleaseBullet(Transform tr)
        {
            if (!tr)
            {
                return;
            }
            tr.gameObject.SetActive(false);
            bulletPool.Enqueue(tr);
        }
        void Start()
        {
            // The preview flag comes from the process command line, and it is set before anything
            // below reads RiverMobile.Active.
            RiverMobile.Preview = Array.IndexOf(Environment.GetCommandLineArgs(), "-river-mobile-preview") >= 0;
            if (RiverMobile.Active)
            {
                mobile = gameObject.AddComponent<RiverMobile>();
                mobile.game = this;
                // On mobile the screen is kept awake during play.
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                if (Application.isMobilePlatform)
                {
                    Screen.fullScreen = true;
                }
            }
            InitializeSession();
            effects = gameObject.AddComponent<RiverEffects>();
            InitializeCampaignMusic();
            engine = gameObject.AddComponent<AudioSource>();
            engine.loop = true;
            engine.volume = 0.06f;
            // One second of mono samples at 22050 Hz. 6.283 stands in for 2π, giving a 110 Hz tone
            // at 0.35 plus its 220 Hz octave at 0.12. Both complete whole cycles in one second, so
            // the looped clip joins without a click.
            float[] data = new float[22050];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Mathf.Sin(i / 22050f * 110f * 6.283f) * 0.35f + Mathf.Sin(i / 22050f * 220f * 6.283f) * 0.12f;
            }
            engine.clip = AudioClip.Create("Turbine", data.Length, 1, 22050, false);
            engine.clip.SetData(data, 0);
            engine.Play();
            // Fills the pool with 32 projectile visuals before the first run draws from it.
            for (int i = 0; i < 32; i++)
            {
                ReleaseBullet(RiverProjectileVisual.Create(transform, false));
            }
            // Builds the world with terrain but leaves the state at Menu, so nothing flies until
            // Begin.
            ResetRun(false, false, true);
            ReleaseTerrainCpuCopies();
            // One-time pipeline/material warm-up.
            effects.Warmup(flightCamera, shotMaterial, enemyShotMaterial);
            RiverBenchmark.Activate();
        }
        /// <summary>Public test entry: resets the run and, unless start is false,
        /// begins flying at once.</summary>
        public void ResetRun(bool start = true, bool keepHeldControls = false,
            bool buildTerrain = true)
        {
            // A run still in progress is saved before its state is wiped.
            if (runActive)
            {
                SaveFlight();
            }
            runActive = start;
            Lap = 1;
            BridgesPassed = 0;
            NewRunRecord = false;
            lastDamageCause = 0;
            // Everything from here to the player rebuild returns shared run state to its starting
            // values. This includes input latches, timers and clock history, so nothing from the
            // old run can carry into the new one.
            ClearPrepared();
            if (mobile && !keepHeldControls)
            {
                mobile.ClearInput();
            }
            ResetLowFlight();
            worldDistanceOffset = 0;
            regionBlendTime = 1f;
            WindSpeed = 0f;
            startingFrame = true;
            ShowSettings = false;
            ApplyMissionEnvironment();
            Time.timeScale = 1f;
            clock.Reset();
            pendingBomb = false;
            inputSteer = 0f;
            inputThrottle = 0f;
            inputFire = false;
            lateralSpeed = 0f;
            steerForShots = 0f;
            simulationTime = 0f;
            // Matches the spawn point RiverRoute.Point(40, 0) below, so routeDistance and player z
            // agree with a zero offset.
            routeDistance = 40f;
            forwardOffset = 0f;
            crashTime = 0f;
            shake = 0f;
            Notice = "";
            noticeTime = 0f;
            if (effects)
            {
                effects.Clear();
            }
            ClearArtillery();
            ResetEnemyFirePacing();
            // Deactivate before destruction so no old aircraft or enemy stays
            // live for the rest of this frame.
            if (player)
            {
                player.gameObject.SetActive(false);
                Destroy(player.gameObject);
            }
            if (targetsRoot)
            {
                targetsRoot.gameObject.SetActive(false);
                Destroy(targetsRoot.gameObject);
            }
            // Live bullets go back to the pool before the list is cleared. Pooled transforms
            // survive resets, while targets died with targetsRoot above.
            foreach (Bullet bullet in bullets)
            {
                ReleaseBullet(bullet.tr);
            }
            bullets.Clear();
            targets.Clear();
            Fuel = 82f;
            Lives = 3;
            Score = 0;
            Bombs = 3;
            // Set only after Lap is reset, since on mobile BridgeMaxHealth depends on the campaign
            // level.
            BridgeHealth = BridgeMaxHealth;
            // Both speeds start at neutral, so no throttle momentum carries over between runs.
            Speed = NeutralSpeed;
            cruiseSpeed = NeutralSpeed;
            missionStartScore = 0;
            nextExtraLife = 5000;
            TransitionFade = 0;
            invulnerable = 0f;
            fireCooldown = 0f;
            Refueling = false;
            flash = 0f;
            AutoPilot = false;
            pilotPlanTime = 0f;
            pilotLane = 0f;
            // A fresh player root is created each reset. The model is a child scaled larger on
            // mobile, and the effect and shadow components are attached to the new objects.
            player = new GameObject("Falcon / player").transform;
            player.position = RiverRoute.Point(40f, 0f);
            player.SetParent(transform);
            visual = Instantiate(aircraftModel, player).transform;
            visual.localPosition = Vector3.zero;
            visual.localRotation = Quaternion.identity;
            visual.localScale = Vector3.one * (RiverMobile.Active ? 2.15f : 1.5f);
            flightEffects = visual.gameObject.AddComponent<RiverAircraftEffects>();
            lowFlightShadow = player.gameObject.AddComponent<RiverLowFlightShadow>();
            // Creates the new targetsRoot and refills the targets list cleared above.
            SpawnMissionTargets();
            // Start always builds terrain here. Callers can skip it and keep the current stream.
            if (buildTerrain)
            {
                StartStream();
            }
            UpdateFlightCamera(true);
            // A reset either begins flying at once or waits in the menu for Begin.
            State = start ? FlightState.Flying : FlightState.Menu;
            UpdateAudio();
            ResetAtmosphere();
            // Only a run that starts flying is saved immediately. A menu reset is saved later by
            // Begin.
            if (start)
            {
                SaveFlight();
            }
        }
        void SpawnMissionTargets()
        {
            targetsRoot = new GameObject("Mission targets").transform;
            targetsRoot.SetParent(transform);
            // Patrol boats
            for (int i = 0; i < Mission.boats.Length; i++)
            {
                float z = Mission.boats[i];
                // Boats placed before a level-dependent early stretch of the route are skipped.
                if (z < RiverRoute.FromLegacyZ(220f, CampaignLevel))
                {
                    continue;
                }
                // (i + level − 1) % 5 − 2 cycles through −2 to 2, giving lanes of −0.48, −0.24, 0,
                // 0.24 and 0.48 of the route width. At level 1, boat 0 takes −0.48 and boat 1
                // takes −0.24. Each later level shifts the pattern by one lane.
                float targetLane = ((i + CampaignLevel - 1) % 5 - 2) * 0.24f;
                float x =
                    RiverRoute.Center(z) + targetLane * RiverRoute.Width(z);
                x = SafePatrolX(x, z, 4f);
                GameObject boat = Instantiate(boatModel,
                    new Vector3(x, 0.20f, z),
                    Quaternion.Euler(0f, 180f, 0f), targetsRoot);
                boat.name = "Patrol boat " + i;
                boat.transform.localScale = Vector3.one * (RiverMobile.Active ? 2.0f : 1.4f);
                // homeX keeps the spawn position. Firing cooldowns cycle through 1.6, 2.3 and 3.0
                // by i % 3, so neighbouring boats do not fire in unison.
                targets.Add(new Target { tr = boat.transform, x = x, homeX = x, z = z, health = 2f,
                    cooldown = 1.6f + (i % 3) * 0.7f,
                    footprint = RiverContactRules.Footprint(boat, 1.1f),
                    warning = MakeWarning(boat.transform) });
                // Armor is applied to the entry just added to the list.
                AddArmor(targets[targets.Count - 1]);
                Wake(boat.transform);
            }
            // Refuel stations
            foreach (float z in Mission.supplies)
            {
                CreateFuelSupply(z);
            }
            SpawnAirPatrols();
            CreateBridge();
            SpawnBridgeTank();
            SpawnLandmarks();
            SpawnHouses();
            RegionLandmarks();
            SpawnWildlife();
            SpawnBalloons();
            SpawnCampaignSupplies();
            // Balance runs last, after every target group above has been spawned.
            ApplyCampaignBalance(false);
        }
        /// <summary>
        /// Adds two V-shaped trails, one per side. In the boat's local space they spread from 0.5
        /// to 2.5 sideways over 8 behind the boat and taper from 0.3 to 0.05 wide, so they follow
        /// the boat's motion.
        /// </summary>
        void Wake(Transform t)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                GameObject w = new GameObject("Wake");
                w.transform.SetParent(t);
                LineRenderer lr = w.AddComponent<LineRenderer>();
                lr.useWorldSpace = false;
                lr.sharedMaterial = marking;
                lr.positionCount = 3;
                lr.startWidth = 0.3f;
                lr.endWidth = 0.05f;
                lr.SetPositions(new[]
                {
                    new Vector3(side * 0.5f, 0.08f, -1),
                    new Vector3(side * 1.5f, 0.08f, -4),
                    new Vector3(side * 2.5f, 0.08f, -8)
                });
            }
        }
        /// <summary>
        /// Makes a collider-free cube placed in root's local space. The shared material lets many
        /// boxes reuse one material instance.
        /// </summary>
        GameObject Box(string n, Vector3 pos, Vector3 scale, Material mat, Transform root)
        {
            GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
            g.name = n;
            g.transform.SetParent(root);
            g.transform.localPosition = pos;
            g.transform.localScale = scale;
            g.GetComponent<Renderer>().sharedMaterial = mat;
            Destroy(g.GetComponent<Collider>());
            return g;
        }
        void CreateBridge()
        {
            bridge = new GameObject("Iron Gate / destructible span").transform;
            bridge.SetParent(targetsRoot);
            bridge.position = new Vector3(RiverRoute.Center(Mission.Bridge), 0f, Mission.Bridge);
            // Route width plus 5, doubled. For example, a width of 20 gives a 50-unit span.
            float w = (RiverRoute.Width(Mission.Bridge) + 5f) * 2f;
            Box("Asphalt deck", new Vector3(0f, 3f, 0f), new Vector3(w, 1f, 6f), road, bridge);
            for (int s = -1; s <= 1; s += 2)
            {
                Box("Top steel chord", new Vector3(0f, 7f, s * 3f), new Vector3(w, 0.35f, 0.3f), metal, bridge);
                Box("Lower steel chord", new Vector3(0f, 3.7f, s * 3f), new Vector3(w, 0.35f, 0.3f), metal, bridge);
                // Truss posts and diagonals repeat every 6 starting from the left end, with each
                // diagonal centred 3 past its post.
                for (float x = -w / 2f; x < w / 2f; x += 6f)
                {
                    Box("Vertical truss", new Vector3(x, 5.3f, s * 3f), new Vector3(0.28f, 3.5f, 0.28f), metal, bridge);
                    GameObject d = Box("Diagonal truss", new Vector3(x + 3f, 5.3f, s * 3f), new Vector3(6.8f, 0.2f, 0.2f), metal, bridge);
                    d.transform.localRotation = Quaternion.Euler(0f, 0f, 29f);
                }
                Box("Concrete footing", new Vector3(s * (w / 2f - 2f), 0.6f, 0f), new Vector3(4f, 5f, 8f), metal, bridge);
                // 40 m of sloped approach road beyond each end of the span, laid
                // out in world space along the terrain.
                for (int step = 0; step < 40; step++)
                {
                    // Each step lays a one-unit segment further out from the span end, with s
                    // choosing the side. Forty steps give the 40 of approach road.
                    float start = bridge.position.x + s * (w / 2f + step);
                    float end = start + s;
                    // The road keeps at least deck-top height (3.35) and otherwise rides 0.25
                    // above the terrain at each end of the segment.
                    float startY = Mathf.Max(3.35f,
                        RiverRoute.Height(start, Mission.Bridge) + 0.25f);
                    float endY = Mathf.Max(3.35f,
                        RiverRoute.Height(end, Mission.Bridge) + 0.25f);
                    // The segment is stretched to the slope's true length plus 0.05 of overlap to
                    // close gaps. For a 0.5 rise the length is √1.25 ≈ 1.12, plus 0.05.
                    GameObject approach = Box("Continuous approach road",
                        new Vector3((start + end) * 0.5f, (startY + endY) * 0.5f, Mission.Bridge),
                        new Vector3(Mathf.Sqrt(1f + (endY - startY) * (endY - startY)) + 0.05f,
                            0.4f, 5.4f), road, targetsRoot);
                    // The roll follows the slope, and s mirrors it on the left side. A 0.5 rise on
                    // the right gives about 26.6°.
                    approach.transform.rotation = Quaternion.Euler(0f, 0f,
                        Mathf.Atan2((endY - startY) * s, 1f) * Mathf.Rad2Deg);
                    // Dashes appear at steps 2, 10, 18, 26 and 34, so each side gets five.
                    if (step % 8 == 2)
                    {
                        Box("Approach road lane dash", new Vector3((start + end) * 0.5f,
                            (startY + endY) * 0.5f + 0.24f, Mission.Bridge),
                            new Vector3(3f, 0.03f, 0.13f), marking, targetsRoot);
                    }
                }
            }
            // Deck paint dashes are 2 long on a 4 spacing across the span.
            for (float x = -w / 2f; x < w / 2f; x += 4f) Box("Lane paint", new Vector3(x, 3.53f, 0f), new Vector3(2f, 0.025f, 0.12f), marking, bridge);
            // One aircraft hangar on each bank before the bridge.
            for (int side = -1; side <= 1; side += 2)
            {
                // Both hangars sit 70 before the bridge and 12 beyond the route width on either
                // side of the centre, resting on the terrain height there.
                float z = Mission.Bridge - 70f;
                float x = RiverRoute.Center(z) + side * (RiverRoute.Width(z) + 12f);
                float y = RiverRoute.Height(x, z);
                CreateShoreHangar(x, y, z);
            }
        }
        void CreateShoreHangar(float x, float y, float z)
        {
            // The hangar is assembled from boxes with its open entrance facing −z, toward the
            // approaching aircraft.
            Transform hangar = new GameObject("Riverside aircraft hangar").transform;
            hangar.SetParent(targetsRoot); hangar.position = new Vector3(x, y, z);
            Box("Hangar foundation", new Vector3(0f, 0.2f, 0f), new Vector3(16f, 0.4f, 16f), road, hangar);
            Box("Hangar apron", new Vector3(0f, 0.18f, -12f), new Vector3(18f, 0.3f, 10f), road, hangar);
            for (int side = -1; side <= 1; side += 2)
            {
                Box("Hangar side wall", new Vector3(side * 6f, 2.8f, 0f), new Vector3(0.5f, 5.2f, 14f), metal, hangar);
                GameObject roof = Box("Sloped hangar roof", new Vector3(side * 3.2f, 5.7f, 0f), new Vector3(7f, 0.45f, 15f), metal, hangar);
                // The two roof halves tilt 21° in opposite directions to form a gable.
                roof.transform.localRotation = Quaternion.Euler(0f, 0f, -side * 21);
                Box("Door frame upright", new Vector3(side * 5.4f, 2.8f, -7.2f), new Vector3(0.55f, 5.3f, 0.5f), marking, hangar);
            }
            Box("Hangar back wall", new Vector3(0f, 2.8f, 7f), new Vector3(12f, 5.2f, 0.5f), metal, hangar);
            // A thin road-material panel fills the doorway and reads as the dark interior.
            Box("Hangar open entrance", new Vector3(0f, 2.7f, -7.05f), new Vector3(10.2f, 4.4f, 0.2f), road, hangar);
            Box("Hangar door lintel", new Vector3(0f, 5.1f, -7.2f), new Vector3(11.2f, 0.55f, 0.5f), marking, hangar);
            Box("Hangar roof ridge", new Vector3(0f, 6.95f, 0f), new Vector3(0.5f, 0.3f, 15.4f), marking, hangar);
            RegisterShoreStructure(hangar);
        }
        /// <summary>
        /// Starts flying only from the menu. It records the resume level, raises the highest level
        /// reached, and saves both progress and flight.
        /// </summary>
        public void Begin()
        {
            if (State == FlightState.Menu)
            {
                State = FlightState.Flying;
                runActive = true;
                clock.Reset();
                // The next Update returns before simulating, so the frame that started flight adds
                // no elapsed time.
                startingFrame = true;
                Settings.resumeLevel = CampaignLevel;
                Settings.highestLevel = Mathf.Max(Settings.highestLevel, CampaignLevel);
                SaveProgress();
                SaveFlight();
            }
        }
        public void TogglePause()
        {
            if (mobile)
            {
                mobile.ClearInput();
            }
            // Only Flying and Paused swap. In any other state the call still clears input, resets
            // the clock, drops a latched bomb and saves.
            if (State == FlightState.Flying)
            {
                State = FlightState.Paused;
                // Pause is timeScale 0. Update feeds the simulation unscaled time, so it also
                // stops through the state check.
                Time.timeScale = 0f;
            }
            else if (State == FlightState.Paused)
            {
                State = FlightState.Flying;
                Time.timeScale = 1f;
                // On resume the first frame is skipped, so time spent paused is not simulated.
                startingFrame = true;
            }
            clock.Reset();
            pendingBomb = false;
            SaveFlight();
            UpdateAudio();
        }
        /// <summary>
        /// Shows a message for 3 seconds of simulation time. StepSimulation counts it down and
        /// clears it.
        /// </summary>
        void Tell(string message)
        {
            Notice = message;
            noticeTime = 3f;
        }
        /// <summary>
        /// Creates a hidden marker sphere 5 above the target. Keeping its world position when
        /// parenting holds it in place regardless of the root's scale.
        /// </summary>
        Transform MakeWarning(Transform root)
        {
            GameObject circle = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            circle.name = "Weapon warning";
            Destroy(circle.GetComponent<Collider>());
            circle.transform.SetParent(root, true);
            circle.transform.position = root.position + Vector3.up * 5f;
            circle.transform.localScale = Vector3.one * 0.7f;
            circle.GetComponent<Renderer>().sharedMaterial = enemyShotMaterial;
            circle.SetActive(false);
            return circle.transform;
        }
        public void ToggleAudio()
        {
            Muted = !Muted;
            // Muting works through the global listener volume, so it covers every audio source.
            AudioListener.volume = Muted ? 0 : 1;
        }
        void OnApplicationFocus(bool focus)
        {
            if (!focus)
            {
                if (mobile)
                {
                    mobile.ClearInput();
                }
                // A flight on autopilot keeps running when focus is lost.
                if (State == FlightState.Flying && !AutoPilot)
                {
                    TogglePause();
                }
            }
        }
        void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                return;
            }
            if (mobile)
            {
                mobile.ClearInput();
            }
            // Unlike a focus loss, a pause by the system stops even autopilot flights.
            if (State == FlightState.Flying)
            {
                TogglePause();
            }
            // Saving is skipped when no settings are loaded.
            if (Settings != null)
            {
                SaveProgress();
                SaveFlight();
            }
        }
        void OnApplicationQuit()
        {
            SaveFlight();
        }
        void Update()
        {
            if (mobile) mobile.Sample();
            frames++; fpsTime += Time.unscaledDeltaTime;
            // Frames are averaged over windows of about 0.7 s of unscaled time.
            if (fpsTime > 0.7f) { Fps = frames / fpsTime; frames = 0; fpsTime = 0; }
            if (Input.GetKeyDown(KeyCode.M))
            {
                ToggleAudio();
            }
            if (Input.GetKeyDown(KeyCode.N))
            {
                ToggleMusic();
            }
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.P))
            {
                // Escape first closes a mobile modal, then closes settings, and only then toggles
                // pause.
                if (mobile && mobile.DismissModal())
                {
                    return;
                }
                if (ShowSettings)
                {
                    ShowSettings = false;
                    SaveProgress();
                    return;
                }
                TogglePause();
            }
            if (Input.GetKeyDown(KeyCode.R) && !ShowSettings)
            {
                // R restarts and begins flying at once, because ResetRun defaults start to true.
                ResetRun();
            }
            if (State == FlightState.Menu)
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    SelectMission(0);
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    SelectMission(1);
                }
                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    SelectMission(2);
                }
            }
            // Opening the settings pauses a running flight instead of letting it
            // play on under the menu.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                if (State == FlightState.Flying)
                {
                    TogglePause();
                }
                ShowSettings = !ShowSettings;
            }
            // Return or Space in the menu is ignored until the frame count passes
            // UiInputBlockedUntil.
            if (State == FlightState.Menu && !ShowSettings && Time.frameCount > UiInputBlockedUntil && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space)))
            {
                Begin();
            }
            if (State == FlightState.Complete && !ShowSettings && Time.frameCount > UiInputBlockedUntil && Input.GetKeyDown(KeyCode.Return))
            {
                NextMission();
            }
            if (State != FlightState.Flying)
            {
                UpdateAudio();
                return;
            }
            // Skips the first flying frame after a start or resume so that its elapsed time is not
            // simulated.
            if (startingFrame)
            {
                startingFrame = false;
                UpdateAudio();
                return;
            }
            // Raw axes give −1, 0 or 1 without smoothing. Mobile values replace them when present.
            inputSteer = Input.GetAxisRaw("Horizontal");
            inputThrottle = Input.GetAxisRaw("Vertical");
            inputFire = Input.GetKey(KeyCode.Space);
            if (mobile)
            {
                inputSteer = mobile.Flight.x; inputThrottle = mobile.Flight.y; inputFire = mobile.Fire;
                // The bomb request is latched with OR until a step consumes it, so a press between
                // steps is not lost.
                pendingBomb |= mobile.Bomb;
            }
            // Presses made while crashing are not latched.
            pendingBomb |= !IsCrashing && (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift));
            // Unscaled time keeps the simulation independent of the timeScale used for pausing.
            AdvanceFrame(Time.unscaledDeltaTime);
            MaybeSaveFlight(Time.unscaledDeltaTime);
            UpdateAudio();
        }
        /// <summary>Advances the simulation by one rendered frame's elapsed time.</summary>
        public void AdvanceFrame(float elapsed)
        {
            if (State != FlightState.Flying)
            {
                return;
            }
            // When the clock reports a recovered frame, any latched bomb is dropped so it does not
            // fire late.
            if (!clock.Advance(elapsed, StepSimulation))
            {
                pendingBomb = false;
                Debug.Log("RIVER_FRAME_RECOVERED elapsed=" + elapsed.ToString("F3"));
            }
        }
        /// <summary>Farthest the aircraft may fall back behind its route position,
        /// bounded by the camera lead and at most 24 m.</summary>
        public float MinimumFlightOffset =>
            -Mathf.Min(24f, 0.16f * RiverScreenLayout.CameraSize(flightCamera.aspect) /
                Mathf.Sin(75f * Mathf.Deg2Rad));
        /// <summary>
        /// One simulation step. While crashing, only the crash timer runs, and at zero the run is
        /// lost if no lives remain or the aircraft respawns. Otherwise the step moves the aircraft,
        /// then handles hazards, targets, weapons and the bridge, and returns as soon as a crash or
        /// state change happens.
        /// </summary>
        public void StepSimulation(float dt)
        {
            if (State != FlightState.Flying)
            {
                return;
            }
            if (crashTime > 0f)
            {
                pendingBomb = false;
                crashTime = Mathf.Max(0f, crashTime - dt);
                if (crashTime <= 0)
                {
                    if (Lives <= 0)
                    {
                        State = FlightState.Lost;
                        SaveFlight();
                    }
                    else
                    {
                        Respawn();
                    }
                }
                return;
            }
            // Do not pause for a message. Simulation time, enemy timers,
            // projectiles and bombs remain continuous under this fade.
            TransitionFade = Mathf.Max(0f, TransitionFade - dt * 1.8f);
            // The intro hints are marked as seen once, at 225 of route distance, and saved.
            if (!Settings.introHintsSeen && Distance >= 225f)
            {
                Settings.introHintsSeen = true;
                SaveProgress();
            }
            simulationTime += dt;
            UpdateLandmarks();
            flash = Mathf.Max(0, flash - dt);
            invulnerable -= dt;
            fireCooldown -= dt;
            shake = Mathf.Max(0f, shake - dt * 3f);
            noticeTime -= dt;
            if (noticeTime <= 0)
            {
                Notice = "";
            }
            float steer = inputSteer;
            float throttle = inputThrottle;
            bool firing = inputFire || Settings.autoFire;
            // Autopilot replaces steering and throttle and always fires.
            if (AutoPilot)
            {
                steer = PilotSteer(dt);
                firing = true;
                throttle = PilotThrottle();
            }
            steerForShots = Mathf.Clamp(steer, -1, 1);
            // Mobile: boost is +6 and brake is -11 (near fuel) relative to its
            // 18 m/s idle. Desktop keeps its own momentum model.
            bool mobileNative = RiverMobile.Active;
            // Target speed is neutral plus throttle times this step. On mobile that gives 24 at
            // full throttle, 13 when braking, and 7 when braking near fuel. On desktop it gives 36
            // and 13.
            float cruiseStep = mobileNative
                ? throttle > 0f ? 6f : throttle < 0f && FuelApproach(player.position) ? 11f : 5f
                : throttle > 0 ? 14f : 9f;
            // Speed changes by at most 15 per second, so desktop goes from 22 to 36 in about 0.93
            // s.
            cruiseSpeed = Mathf.MoveTowards(cruiseSpeed,
                NeutralSpeed + throttle * cruiseStep, dt * 15f);
            routeDistance += cruiseSpeed * dt;
            // The forward offset changes only while throttle is held and otherwise keeps its
            // value.
            if (Mathf.Abs(throttle) > 0.01f)
            {
                // Mobile full braking pulls back at 30 per second and half braking at about 18.5.
                // Desktop always moves the offset at 10.
                float velocity = mobileNative
                    ? throttle < 0f ? 30f * Mathf.Pow(-throttle, 0.7f)
                      : 22f * throttle
                    : 10f;
                forwardOffset = Mathf.MoveTowards(forwardOffset,
                    throttle > 0f ? (mobileNative ? 24f : 38f) :
                    // Braking on mobile stops at the minimum camera lead.
                    (mobileNative ? MinimumFlightOffset : 0f), dt * velocity);
            }
            Vector3 before = player.position;
            Vector3 p = player.position;
            // Lateral top speed is 20 on mobile and 25 on desktop. Mobile recentres faster (140)
            // than it turns in (90), and desktop uses 160 both ways.
            lateralSpeed = Mathf.MoveTowards(lateralSpeed, steer * (mobileNative ? 20 : 25),
                dt * (mobileNative ? Mathf.Abs(steer) < 0.01f ? 140 : 90 : 160));
            p.x += lateralSpeed * dt;
            p.z = routeDistance + forwardOffset;
            Speed = cruiseSpeed;
            // Height starts at 7 each step before the wind and low-flight adjustments below.
            p.y = 7f;
            p = ApplyFlightWind(p, dt);
            // Detects any step that enters the band from 4 before to 4 past an intact bridge. The
            // aircraft is held 4 before it, and routeDistance is pulled back by the same amount so
            // the offset is kept. With the bridge at 2000, a move from 1995 to 2001 ends at 1996.
            bool impactingBridge = BridgeHealth > 0 && before.z < Mission.Bridge + 4f &&
                p.z >= Mission.Bridge - 4f;
            if (impactingBridge)
            {
                p.z = Mission.Bridge - 4f;
                routeDistance = p.z - forwardOffset;
            }
            player.position = p;
            // 1 − e^(−9·dt) gives the same easing speed at any step size. Full steer rolls 32°.
            visual.localRotation = Quaternion.Slerp(visual.localRotation,
                Quaternion.Euler(throttle * -4f, steer * 6f, steer * -32f),
                1f - Mathf.Exp(-dt * 9f));
            if (!visual.gameObject.activeSelf)
            {
                visual.gameObject.SetActive(true);
            }
            // The burn grows with speed. At 22 it is 0.65 + 0.924 ≈ 1.57 per second, so the
            // starting 82 lasts about 52 s without refuelling.
            Fuel = Mathf.Max(0, Fuel - dt * (0.65f + Speed * 0.042f));
            // Cleared every step, so the flag only reports refuelling from the current step.
            Refueling = false;
            if (DeveloperUnlimitedFuel)
            {
                Fuel = 100f;
            }
            // Low flight may change p by reference, so the position is written again afterwards.
            UpdateLowFlight(before, ref p, dt);
            player.position = p;
            if (!IsCrashing)
            {
                UpdateFuel(dt);
                if (Fuel <= 0f)
                {
                    Damage(L("Yakıt bitti", "Out of fuel"));
                }
            }
            if (State != FlightState.Flying || IsCrashing)
            {
                return;
            }
            StepBirdFlights(dt);
            UpdateTargets(dt);
            foreach (Target t in targets)
            {
                // Fuel stations, destroyed or missing targets, and inactive targets cannot be
                // rammed.
                if (t.fuel || t.health <= 0f || !t.tr || !t.tr.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // The sweep start is shifted by the target's own movement this step. This tests
                // motion relative to the target, so a moving boat cannot slip through the path
                // between steps.
                Vector3 start = before +
                    (t.movedForShots ? t.tr.position - t.shotPrevious : Vector3.zero);
                if (RiverContactRules.Swept(start, player.position, t.tr.position, t.footprint))
                {
                    if (Damage(t.balloon ? L("Balona çarptın", "Balloon collision")
                        : t.aerial ? L("Hava devriyesine çarptın", "Air patrol collision")
                        : t.bridgeTank ? L("Tanka çarptın", "Tank collision")
                        : L("Tekneye çarptın", "Boat collision")))
                    {
                        // A ram that counted must not leave the same target live
                        // for player-fire and patrol passes.
                        DestroyTarget(t, false);
                        return;
                    }
                }
            }
            if (State != FlightState.Flying || IsCrashing)
            {
                return;
            }
            if (firing && fireCooldown <= 0f)
            {
                // The second argument marks automatic fire: autopilot, or auto-fire without a
                // manual press.
                FirePlayer(p, AutoPilot || (!inputFire && Settings.autoFire));
            }
            if (pendingBomb)
            {
                pendingBomb = false;
                Bomb();
            }
            // Bullets receive the step's start position, and the state is checked again after them
            // and after artillery because either can end the flight.
            AdvanceBullets(dt, before);
            if (State != FlightState.Flying || IsCrashing)
            {
                return;
            }
            UpdateArtillery(dt, before);
            if (State != FlightState.Flying || IsCrashing)
            {
                return;
            }
            // Covers both a step that was stopped at the bridge and an aircraft already within 4
            // of it.
            if (BridgeHealth > 0)
            {
                // An intact bridge blocks the route; the aircraft cannot pass it.
                if (impactingBridge || Mathf.Abs(Distance - Mission.Bridge) < 4f)
                {
                    Damage(L("Köprü sağlam — yeniden yaklaş", "Bridge intact — make another approach"));
                    if (IsCrashing)
                    {
                        // If that hit crashes the aircraft, it respawns 90 before the bridge for
                        // another approach.
                        respawnDistance = Mission.Bridge - 90f;
                    }
                    return;
                }
            }
            // Passing the end only completes the mission once the bridge has fallen.
            if (Distance > Mission.End && BridgeHealth <= 0)
            {
                CompleteMission();
            }
            if (engine)
            {
                // Pitch rises with speed. At 22 it is 0.7 + 0.55 = 1.25.
                engine.pitch = 0.7f + Speed / 40f;
            }
        }
        /// <summary>
        /// A path counts as safe when FlightHazard reports 0 between the two points.
        /// </summary>
        static bool SafeFlightPath(Vector3 a, Vector3 b) => FlightHazard(a, b) == 0;
    }
}
