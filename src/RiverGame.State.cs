/*
 * Runs the frame-rate side of a river flight game: camera and visual placement, enemy movement,
 * tracer collisions, scoring, lives, bombs, refuelling, hint text and terrain contact probes.
 * Gameplay advances in fixed ticks, and LateUpdate draws the plane slightly ahead of the last tick
 * without changing gameplay state. UpdateTargets records where each enemy stood before moving and
 * sets movedForShots; AdvanceBullets uses that motion to sweep tracers against moving hulls, then
 * clears the flag for every target. Damage, DestroyTarget, HitBridge and AddScore share the score,
 * lives and bridge health, so a single hit can destroy things, award points and grant extra lives.
 */
using UnityEngine;

namespace RiverStrike {
    public partial class RiverGame {
        /// <summary>
        /// Samples the segment every 0.5 units, including both ends; a 1.2-unit move gives steps=3
        /// and four samples. A point at or within 0.1 below island height, at the centre or 1.8 to
        /// either side, returns 2 at once. Otherwise the first sample that fails the 0.4 clearance
        /// check returns 1, and 0 means the whole path was clear.
        /// </summary>
        static int FlightHazard(Vector3 a, Vector3 b) {
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / 0.5f));
            for (int i = 0; i <= steps; i++) {
                Vector3 q = Vector3.Lerp(a, b, i / (float)steps);
                if (RiverRoute.Island(q.x, q.z) >= -0.1f || RiverRoute.Island(q.x - 1.8f, q.z) >= -0.1f || RiverRoute.Island(q.x + 1.8f, q.z) >= -0.1f) return 2;
                if (!RiverRoute.Safe(q.x, q.z, 0.4f)) return 1;
            }
            return 0;
        }

        void LateUpdate() {
            // Region blending advances only while flying, so it holds still when paused or lost.
            // Unscaled time keeps the camera and effects moving when Time.timeScale is changed.
            UpdateRegionBlend(State == FlightState.Flying ? Time.unscaledDeltaTime : 0f);
            UpdateStream();
            PrepareContinuation();
            RenderFlight(Time.unscaledDeltaTime, clock.Remainder, false);
            UpdateAtmosphere();
            RenderFlightWeather();
        }

        void UpdateFlightCamera(bool snap) {
            // A snap draws with no extrapolation and jumps the camera straight to its target
            // instead of easing toward it.
            RenderFlight(Time.unscaledDeltaTime, snap ? 0f : clock.Remainder, snap);
        }

        void RenderFlight(float frameDt, float remainder, bool snap) {
            // Nothing is drawn until both the player and camera exist, which lets the other
            // callers run before setup.
            if (!player || !flightCamera) return;
            // The independent render clock can trail the fixed core by under one
            // tick. Extrapolate that display remainder from a gameplay-only state,
            // leaving the deterministic fixed tick and its resulting distance intact.
            float display = !snap && State == FlightState.Flying && !IsCrashing
                ? Mathf.Clamp(remainder, 0f, 1f / 60f) : 0f;
            // Only the child visual is shifted. At Speed 20 and a 0.01 s remainder it is drawn 0.2
            // units ahead, while player and routeDistance stay on tick values.
            visual.localPosition = new Vector3((lateralSpeed + WindSpeed) * display, 0f, Speed * display);
            float displayDistance = routeDistance + Speed * display;
            bool mobile = RiverMobile.Active;
            flightCamera.rect = new Rect(0f, 0f, 1f, 1f);
            flightCamera.orthographic = mobile;
            if (mobile) flightCamera.orthographicSize = RiverScreenLayout.CameraSize(flightCamera.aspect);
            // The 75-degree terms match the pitch used for the mobile camera below, so the
            // orthographic view is pushed along the river by an amount that grows with its size.
            // The offset is computed on desktop too, but only the mobile target uses it.
            float cameraOffset = (-103f * Mathf.Cos(75f * Mathf.Deg2Rad) +
                flightCamera.orthographicSize * 0.6f) / Mathf.Sin(75f * Mathf.Deg2Rad);
            float cameraDistance = displayDistance + cameraOffset;
            Vector3 target = mobile
                ? new Vector3(RiverRoute.Center(displayDistance + 32f), 110f, cameraDistance)
                : new Vector3(RiverRoute.Center(displayDistance + 35f), 95f, displayDistance - 21f);
            // Exponential smoothing that does not depend on frame rate: at 60 fps each frame
            // covers 1-exp(-8/60), about 12.5 % of the remaining gap. Only x is eased; height and
            // distance are set directly.
            float x = snap ? target.x : Mathf.Lerp(flightCamera.transform.position.x, target.x, 1f - Mathf.Exp(-frameDt * 8f));
            if (mobile) {
                // Keeps the player inside the visible width with a margin of 10 units. For
                // example, size 40 and aspect 0.5 give half = max(8, 20-10) = 10, so the camera
                // may sit at most 10 units to either side of the plane.
                float half = Mathf.Max(8f, flightCamera.orthographicSize * flightCamera.aspect - 10f);
                x = Mathf.Clamp(x, player.position.x - half, player.position.x + half);
            }
            flightCamera.transform.position = new Vector3(x, target.y, target.z);
            // Shake is added after the clamp, so it can briefly move the view past the mobile
            // limit; it applies only while flying.
            if (CameraShake && shake > 0f && State == FlightState.Flying)
                flightCamera.transform.position += Random.insideUnitSphere * shake * 0.3f;
            flightCamera.transform.rotation = Quaternion.Euler(mobile ? 75f : 58f, 0f, 0f);
            if (lowFlightShadow) lowFlightShadow.Render(visual.position,
                !IsCrashing && State != FlightState.Lost, mobile);
            // The speed input is the offset from neutral divided by 6 and limited to -1..1.
            // Neutral+3 gives 0.5. Lateral speed is divided by 20 but not clamped.
            if (flightEffects) flightEffects.Render(State == FlightState.Flying && !IsCrashing,
                State == FlightState.Paused, lateralSpeed / 20f,
                Mathf.Clamp((Speed - NeutralSpeed) / 6f, -1f, 1f),
                Settings.quality, frameDt);
        }

        /// <summary>
        /// Returns the middle of the widest run of points across the river at z that pass the
        /// 4-unit patrol clearance. Width is used as a half-width around Center. If no point
        /// passes, SafePatrolX is the fallback.
        /// </summary>
        static float SafeRespawnX(float z) {
            float center = RiverRoute.Center(z), half = RiverRoute.Width(z);
            float best = SafePatrolX(center, z, 4f), bestLength = -1f, bestDistance = 0f;
            float start = 0f, end = 0f; bool open = false;
            // The loop runs one 0.5 step past the right bank, and that point is forced unsafe so
            // that a run reaching the bank is still closed and scored.
            for (float x = center - half; x <= center + half + 0.5f; x += 0.5f) {
                bool safe = x <= center + half && PatrolSafe(x, z, 4f);
                if (safe) {
                    if (!open) { start = x; open = true; }
                    end = x;
                }
                if (!safe && open) {
                    float length = end - start, mid = (start + end) * 0.5f;
                    // Runs within 0.01 of the same length are a tie, which goes to the midpoint
                    // nearer the centre. With centre 0 and safe runs -3..5 and 7..9, the 8-unit
                    // run wins and x=1 is returned. A bestLength of -1 lets even a single safe
                    // point count.
                    if (length > bestLength + 0.01f || (Mathf.Abs(length - bestLength) < 0.01f && Mathf.Abs(mid - center) < Mathf.Abs(best - center))) {
                        best = mid; bestLength = length;
                    }
                    open = false;
                }
            }
            return best;
        }

        void Respawn() {
            ResetLowFlight();
            WindSpeed = 0f;
            // The player is placed at respawnDistance below, and forwardOffset is kept, so the
            // route distance is set back by that offset.
            routeDistance = respawnDistance - forwardOffset;
            lateralSpeed = 0f;
            pendingBomb = false;
            Speed = NeutralSpeed;
            cruiseSpeed = NeutralSpeed;
            float x = SafeRespawnX(respawnDistance);
            player.position = new Vector3(x, 7f, respawnDistance);
            visual.gameObject.SetActive(true);
            invulnerable = 3f;
            flash = 0f;
            // Fuel is raised to at least 45 but a fuller tank is never lowered.
            Fuel = Mathf.Max(Fuel, 45f);
            // Snaps the camera so the first frame after respawn does not glide in from the crash
            // site.
            UpdateFlightCamera(true);
        }

        void UpdateTargets(float dt) {
            UpdateEnemyFirePacing(dt);
            foreach (Target t in targets) {
                if (!t.tr || t.health <= 0f || t.fuel) continue;
                // Saves the position before this tick's move for the tracer sweep in
                // TargetShotHitTime; AdvanceBullets clears movedForShots afterwards. Fuel depots
                // are skipped and never move here.
                t.shotPrevious = t.tr.position; t.movedForShots = true;
                if (t.bridgeTank) { UpdateBridgeTank(t, dt); continue; }
                if ((t.aerial || t.balloon) && !BeginSideFlight(t)) continue;
                if (t.balloon) {
                    t.x += t.direction * 9f * dt;
                    // Balloons drift across at 9 units/s and bob by up to 0.25 units. The phase
                    // comes from z, so neighbouring balloons do not bob together.
                    t.tr.position = new Vector3(t.x, SideFlightHeight(t, dt) + Mathf.Sin(simulationTime * 2f + t.z) * 0.25f, t.z);
                    if (Mathf.Abs(t.x - RiverRoute.Center(t.z)) < RiverRoute.Width(t.z)) t.engaged = true;
                    if (RetireSideFlight(t, true)) continue;
                } else {
                    if (t.jet) {
                        // Jets cross at 25×Difficulty units/s and close in at 3×Difficulty. After
                        // this block they skip the patrol move but still spin any rotor and fire.
                        t.x += t.direction * 25f * Difficulty * dt; t.z -= 3f * Difficulty * dt;
                        t.tr.position = new Vector3(t.x, SideFlightHeight(t, dt), t.z);
                        t.tr.rotation = Quaternion.Euler(0, t.direction * 90, t.direction * -12);
                        if (Mathf.Abs(t.x - RiverRoute.Center(t.z)) < RiverRoute.Width(t.z)) t.engaged = true;
                        if (RetireSideFlight(t, true)) continue;
                    }
                    if (t.aerial && !t.jet) {
                        // Flying down toward the pilot makes the helicopter visibly
                        // approach even after its side position turns into a lateral
                        // guard over the river’s target cross-section.
                        float previousZ = t.z;
                        t.z -= dt * 2f * Difficulty;
                        // Moves the home point by how much the river centre shifted over the z
                        // step, so the guard position follows bends as the helicopter closes in.
                        t.homeX += RiverRoute.Center(t.z) - RiverRoute.Center(previousZ);
                        if (!t.engaged) {
                            float previous = t.x;
                            t.x = Mathf.MoveTowards(t.x, t.homeX, dt * 20f * Difficulty);
                            t.tr.position = new Vector3(t.x, SideFlightHeight(t, dt), t.z);
                            TurnHelicopter(t, t.x - previous, dt);
                            // Until the helicopter reaches a point with 5-unit clearance it only
                            // approaches and spins its rotor; the continue below means it does not
                            // patrol or fire yet.
                            if (PatrolSafe(t.x, t.z, 5f)) t.engaged = true;
                            if (t.rotor) t.rotor.Rotate(Vector3.up, 1200f * dt, Space.Self);
                            RetireSideFlight(t, false);
                            continue;
                        } else {
                            // Approach owns the side positions, but a guard over the
                            // river must still obey the ordinary hull-clearance rule.
                            if (!PatrolSafe(t.x, t.z, 5f)) t.x = SafePatrolX(t.x, t.z, 5f);
                            if (RetireSideFlight(t, false)) continue;
                        }
                    }
                    // Read as aerial ? 7 : (2 + MissionIndex), so ground units sway wider in later
                    // missions while helicopters always sway 7 units.
                    float patrol = t.aerial ? 7 : 2 + MissionIndex;
                    float targetX = t.homeX + Mathf.Sin(simulationTime * 0.65f + t.z) * patrol;
                    if (!t.jet) {
                        float previous = t.x;
                        float nextX = Mathf.MoveTowards(t.x, targetX, dt * (t.aerial ? 7 : 3));
                        // A crossing aircraft may retain formation through a local
                        // hazard span, but ordinary patrol may not drift into one.
                        if (PatrolSafe(nextX, t.z, t.aerial ? 5 : 4)) t.x = nextX;
                        // Ground units keep their current height; only aerial units take the
                        // side-flight height.
                        t.tr.position = new Vector3(t.x, t.aerial ? SideFlightHeight(t, dt) : t.tr.position.y, t.z);
                        if (t.aerial) TurnHelicopter(t, t.x - previous, dt);
                    }
                    if (t.rotor) t.rotor.Rotate(Vector3.up, 1200f * dt, Space.Self);
                    // Fire uses the target's distance ahead of the player along the route.
                    UpdateEnemyFire(t, t.z - Distance, dt);
                }
            }
        }

        void TurnHelicopter(Target t, float movement, float dt) {
            // Facing changes only on real movement, so a hovering helicopter keeps its last
            // heading.
            if (Mathf.Abs(movement) > 0.001f) t.direction = movement > 0f ? 1 : -1;
            // Banks 2 degrees against each unit/s of sideways speed, limited to 18: moving at 4
            // units/s gives -8 degrees. The dt floor prevents division by zero.
            Quaternion goal = Quaternion.Euler(0, t.direction * 90, Mathf.Clamp(-movement / Mathf.Max(dt, 0.0001f) * 2f, -18f, 18f));
            t.tr.rotation = Quaternion.RotateTowards(t.tr.rotation, goal, dt * 120f);
        }

        void Shoot(Vector3 p, Vector3 velocity, bool enemy) {
            // Tracers come from the pool when one is free; otherwise a new one is created under
            // this transform.
            Transform tr = bulletPool.Count > 0 ? bulletPool.Dequeue() : RiverProjectileVisual.Create(transform, false);
            GameObject o = tr.gameObject; o.SetActive(true);
            o.name = enemy ? "Enemy tracer" : "Falcon tracer";
            tr.position = p;
            tr.localScale = enemy
                ? (RiverMobile.Active ? new Vector3(0.8f, 1.15f, 0.8f) : new Vector3(0.5f, 0.65f, 0.5f))
                : (RiverMobile.Active ? new Vector3(0.32f, 1.8f, 0.32f) : new Vector3(0.18f, 1.25f, 0.18f));
            // Points the tracer's local up axis along its velocity, so its long y scale lies along
            // the flight path.
            tr.rotation = Quaternion.FromToRotation(Vector3.up, velocity.normalized);
            tr.GetComponent<RiverProjectileVisual>().Configure(
                enemy ? amber : marking, enemy ? enemyShotMaterial : shotMaterial,
                enemy ? enemyShotMaterial : shotMaterial);
            // Enemy tracers live 3 s and player tracers 1.1 s.
            bullets.Add(new Bullet {
                tr = o.transform, velocity = velocity, enemy = enemy, life = enemy ? 3f : 1.1f
            });
        }

        public static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b) {
            Vector2 ab = b - a;
            // Projects p onto the segment and clamps to its ends. For p=(1,1), a=(0,0), b=(2,0),
            // t=0.5 and the result is 1. The floor turns a zero-length segment into plain distance
            // to a.
            float t = Vector2.Dot(p - a, ab) / Mathf.Max(0.00001f, ab.sqrMagnitude);
            return Vector2.Distance(p, a + Mathf.Clamp01(t) * ab);
        }

        void UpdateFuel(float dt) {
            foreach (Target t in targets)
                if (t.fuel && t.health > 0f && t.tr && t.tr.gameObject.activeInHierarchy &&
                        Mathf.Abs(t.z - Distance) < 8f && Mathf.Abs(t.x - player.position.x) < 6f) {
                    // Refuels between 100 and 80 units/s as Speed goes from 13 to 36; InverseLerp
                    // clamps, so Speed 24.5 gives 90/s. The tank is capped at 100.
                    Fuel = Mathf.Min(100, Fuel + dt * Mathf.Lerp(100f, 80f, Mathf.InverseLerp(13f, 36f, Speed)));
                    Refueling = true;
                    // Returns after the first depot in reach, so two overlapping depots do not
                    // refuel twice in one tick.
                    return;
                }
        }

        bool FuelApproach(Vector3 position) {
            // Looks for a live depot from 12 units behind to 40 ahead and within 11 units to the
            // side.
            foreach (Target t in targets)
                if (t.fuel && t.health > 0f && t.tr && t.tr.gameObject.activeInHierarchy &&
                        t.z - position.z >= -12f && t.z - position.z <= 40f &&
                        Mathf.Abs(t.x - position.x) < 11f) return true;
            return false;
        }

        /// <summary>
        /// Returns the earliest fraction of the move from 'from' to 'to' at which the point enters
        /// the circle, solving a·t² + 2b·t + c = 0. From (-5,0) to (5,0) with a unit circle at the
        /// origin: a=100, b=-50, c=24, d=100, so t=0.4 at x=-1.
        /// </summary>
        static float ShotHitTime(Vector2 from, Vector2 to, Vector2 center, float radius) {
            Vector2 local = from - center; Vector2 move = to - from;
            float c = local.sqrMagnitude - radius * radius;
            // A start already inside or on the circle counts as a hit at the very start of the
            // step.
            if (c <= 0f) return 0f;
            float a = move.sqrMagnitude;
            if (a < 0.000001f) return Mathf.Infinity;
            float b = Vector2.Dot(local, move), d = b * b - a * c;
            if (d < 0f) return Mathf.Infinity;
            float t = (-b - Mathf.Sqrt(d)) / a;
            // Entries before or after this step are misses.
            return t >= 0f && t <= 1f ? t : Mathf.Infinity;
        }

        static float EnemyShotHitTime(Vector2 from, Vector2 to, Bullet b) {
            float best = Mathf.Infinity;
            // Each muzzle owns a capsule; a single wide core would invent damage
            // by treating the gap between those guns as solid.
            for (int side = -2; side <= 2; side++) {
                Vector2 offset = new Vector2(0f, side * (RiverMobile.Active ? 1.5f : .85f));
                Vector2 a = from - offset, c = to - offset;
                best = Mathf.Min(best, EnemyCoreHitTime(a, c, b));
            }
            return best;
        }

        static float EnemyCoreHitTime(Vector2 from, Vector2 to, Bullet b) {
            // On desktop an enemy tracer is 0.5 wide and 0.65 long, giving radius 0.25, length
            // 1.95 and offset 0.4.
            float radius = b.tr.localScale.x * 0.5f;
            float length = 1.7f + radius;
            float offset = Mathf.Max(0f, b.tr.localScale.y - radius);
            Vector2 forward = new Vector2(b.velocity.x, b.velocity.z).normalized;
            // A tracer with no horizontal velocity falls back to the +z axis so the frame below is
            // still valid.
            if (forward.sqrMagnitude < 0.000001f) forward = Vector2.up;
            // Rotate both the shot path and the Strike-volume test into a frame
            // whose axes match the projectile. The bullet continues to travel on
            // a straight line over this small step, so the function hits the
            // segment drawn by its transform instead of sliding an axis-aligned
            // box through the aircraft and inventing unseen damage.
            Vector2 right = new Vector2(forward.y, -forward.x);
            Vector2 localFrom = new Vector2(Vector2.Dot(from, right), Vector2.Dot(from, forward));
            Vector2 localTo = new Vector2(Vector2.Dot(to, right), Vector2.Dot(to, forward));
            // A box with half sizes (length, offset) joined to two circles of radius length at
            // ±offset forms a rounded capsule along the tracer. Its earliest contact is the
            // minimum of the three tests.
            return Mathf.Min(RiverShotRules.HitTime(localFrom, localTo, new Vector2(length, offset)),
                Mathf.Min(ShotHitTime(localFrom, localTo, new Vector2(0f, offset), length),
                    ShotHitTime(localFrom, localTo, new Vector2(0f, -offset), length)));
        }

        void UpdateBullets(float dt) {
            // Passing the player's current position as the previous one means the tracer is tested
            // against a still player for this tick.
            AdvanceBullets(dt, player.position);
        }

        void AdvanceBullets(float dt, Vector3 previousPlayer) {
            if (State != FlightState.Flying || IsCrashing || dt <= 0f) return;
            foreach (Target target in targets)
                if (target.tr && target.health > 0f && target.shotRenderers != null)
                    for (int r = 0; r < target.shotRenderers.Length; r++)
                        if (target.shotRenderers[r]) target.shotBounds[r] = target.shotRenderers[r].bounds;
            // Walks backwards so RemoveAt does not skip the next tracer.
            for (int i = bullets.Count - 1; i >= 0; i--) {
                Bullet b = bullets[i];
                // Let a refused shot cross a fraction of a second when the
                // simulation ends exactly on the boundary, but never grant a
                // zero-step collision check or keep ticking after its lifetime.
                float duration = Mathf.Min(dt, Mathf.Max(0f, b.life));
                if (duration <= 0f) {
                    ReleaseBullet(b.tr);
                    bullets.RemoveAt(i);
                    continue;
                }
                if (b.steerable) {
                    b.velocity.x = Mathf.MoveTowards(b.velocity.x, steerForShots * 14f, duration * 55f);
                    b.tr.rotation = Quaternion.FromToRotation(Vector3.up, b.velocity.normalized);
                }
                // fraction is the share of the tick the tracer still lives. With dt=1/60 and 0.005
                // s left it is 0.3, and the player and target motion below are cut to that share.
                float fraction = duration / dt;
                // Life drops by the full dt, so a tracer cut short this tick is released at the
                // end of it.
                Vector3 previous = b.tr.position, next = previous + b.velocity * duration; b.life -= dt;
                bool hit = false;
                Vector2 flatPrevious = new Vector2(previous.x, previous.z), flatNext = new Vector2(next.x, next.z);
                if (b.enemy) {
                    Vector3 currentPlayer = Vector3.Lerp(previousPlayer, player.position, fraction);
                    Vector2 playerPrevious = flatPrevious - new Vector2(previousPlayer.x, previousPlayer.z);
                    // Both ends are taken relative to the player at the matching moment, so the
                    // test follows the tracer's motion relative to the moving plane.
                    Vector2 playerNext = flatNext - new Vector2(currentPlayer.x, currentPlayer.z);
                    if (EnemyShotHitTime(playerPrevious, playerNext, b) <= 1f) {
                        Damage(L("Düşman ateşi", "Enemy fire")); hit = true;
                    }
                } else {
                    Target nearest = null; float nearestT = Mathf.Infinity;
                    foreach (Target t in targets) {
                        // Fuel depots block only tracers marked manualFuel, so ordinary fire
                        // passes through them.
                        if (!t.tr || t.health <= 0f || (t.fuel && !b.manualFuel)) continue;
                        float hitTime = TargetShotHitTime(t, flatPrevious, flatNext, fraction, b.tr.localScale);
                        if (hitTime < nearestT) { nearestT = hitTime; nearest = t; }
                    }
                    float bridgeT = Mathf.Infinity;
                    // The bridge is a plane at Bridge-2 crossed only by tracers moving forward;
                    // 'at' is where the move meets it. A hit counts within 5 units beyond the
                    // river edge on either side.
                    if (BridgeHealth > 0 && previous.z < Mission.Bridge + 2f && next.z >= Mission.Bridge - 2f && next.z > previous.z) {
                        float at = Mathf.Clamp01((Mission.Bridge - 2f - previous.z) / (next.z - previous.z));
                        if (Mathf.Abs(Mathf.Lerp(previous.x, next.x, at) - RiverRoute.Center(Mission.Bridge)) < RiverRoute.Width(Mission.Bridge) + 5f) bridgeT = at;
                    }
                    // The bridge takes the hit only if it comes before the nearest target along
                    // the path; otherwise the target takes it.
                    if (bridgeT <= 1f && bridgeT < nearestT) { HitBridge(1); hit = true; }
                    else if (nearest != null) {
                        hit = true;
                        if (!nearest.fuel || b.manualFuel) {
                            nearest.health--; UpdateArmor(nearest);
                            if (nearest.health <= 0) DestroyTarget(nearest, true);
                            else effects.Burst(Vector3.Lerp(previous, next, nearestT), false);
                        }
                    }
                }
                if (hit || b.life <= 0f) {
                    ReleaseBullet(b.tr);
                    bullets.RemoveAt(i);
                } else b.tr.position = next;
                // If a hit ended flight or started a crash, the remaining tracers are neither
                // moved nor tested until a later tick.
                if (State != FlightState.Flying || IsCrashing) break;
            }
            foreach (Target target in targets) target.movedForShots = false;
        }

        // A ground actor may be moving toward or away from the shot fast enough
        // for its endpoints to pass through each other between frames. Test the
        // segment against those endpoint positions and Minkowski-expand by both
        // the shot and its covered displacement; this makes line/box contact
        // complete rather than tunnelling on either a helicopter or a
        // wide, tall Artillery Train.
        static float TargetShotHitTime(Target t, Vector2 from, Vector2 to, float fraction, Vector3 tracerScale) {
            float best = Mathf.Infinity;
            Vector3 motion = t.movedForShots ? t.tr.position - t.shotPrevious : Vector3.zero;
            Vector2 flatMotion = new Vector2(motion.x, motion.z);
            if (t.shotRenderers == null) return best;
            for (int i = 0; i < t.shotRenderers.Length; i++) {
                MeshRenderer r = t.shotRenderers[i];
                if (r && r.enabled && r.gameObject.activeInHierarchy) {
                    Bounds bd = t.shotBounds[i];
                    Vector2 center = new Vector2(bd.center.x, bd.center.z);
                    Vector2 size = new Vector2(bd.extents.x + tracerScale.x * 0.5f,
                        bd.extents.z + tracerScale.y);
                    float hit = RiverShotRules.HitTime(from - center + flatMotion,
                        to - center + flatMotion * (1f - fraction), size);
                    if (hit < best) best = hit;
                }
            }
            return best;
        }

        public void HitBridge(int damage, bool playerCredit = true) {
            // Does nothing once the bridge is down, so its destruction runs only once.
            if (BridgeHealth <= 0 || damage <= 0) return;
            BridgeHealth = Mathf.Max(0, BridgeHealth - damage);
            if (BridgeHealth == 0) {
                // Tanks still on the deck fall with the bridge and score only if the player gets
                // credit for the bridge.
                foreach (Target target in targets)
                    if (target.bridgeTank && target.health > 0f && target.tr && TankOnDeck(target))
                        DestroyTarget(target, playerCredit);
                if (playerCredit) AddScore(1000);
                // Seven bursts 7 units apart cover x offsets from -21 to +21 along the span.
                for (int i = -3; i <= 3; i++) effects.Burst(bridge.position + new Vector3(i * 7f, 4f, 0f), true);
                Destroy(bridge.gameObject); shake = 1f;
            }
        }

        void AddScore(int points) {
            // Negative points are ignored and the total stops at 99999999.
            Score = Mathf.Min(99999999, Score + Mathf.Max(0, points));
            // The loop hands out every 5000-point step crossed at once: from 4900 with the next
            // life at 5000, a rise to 10100 gives two lives and sets the next at 15000. The step
            // still advances at the 5-life cap, so lives past the cap are lost.
            while (Score >= nextExtraLife) {
                nextExtraLife += 5000;
                if (Lives < 5) { Lives++; Tell(L("+1 UÇAK · İKMAL DESTEĞİ", "+1 AIRFRAME · REINFORCEMENT")); }
            }
        }

        void DestroyTarget(Target target, bool awardScore) {
            // Destroy is deferred to the end of the frame, so the activeSelf check, together with
            // SetActive(false) below, stops a second hit in the same frame from scoring again.
            if (!target.tr || !target.tr.gameObject.activeSelf) return;
            target.health = 0f;
            // Fuel depots give 80 points, balloons 60 and any other target 150.
            if (awardScore) AddScore(target.fuel ? 80 : (target.balloon ? 60 : 150));
            effects.Burst(target.tr.position + Vector3.up * 2f, true);
            target.tr.gameObject.SetActive(false); Destroy(target.tr.gameObject);
        }

        public bool Damage(string reason = "Hasar aldın") {
            if (DeveloperInvulnerable) return false;
            // Returns true only when a life is actually lost. Invulnerability, a crash already
            // under way, or any state other than flying refuses the damage.
            if (State != FlightState.Flying || invulnerable > 0f || IsCrashing) return false;
            if (flightEffects) flightEffects.Stop();
            RememberDamage(reason); Tell(reason);
            Lives--; flash = 0.6f; shake = 1f; effects.Burst(player.position, true);
            visual.gameObject.SetActive(false);
            pendingBomb = false;
            // Near a standing bridge, from 90 units before it to 4 past it, the respawn point
            // moves back to 90 units before it. With the bridge at 1000 and Distance 950, the
            // respawn is at 910.
            respawnDistance = BridgeHealth > 0 && Distance > Mission.Bridge - 90f && Distance < Mission.Bridge + 4f ? Mission.Bridge - 90f : Distance;
            // Three seconds of invulnerability stop further hits during the 0.75 s crash.
            invulnerable = 3f; crashTime = 0.75f;
            if (Lives <= 0) {
                // The record flag compares against the best before it is updated on the next line.
                NewRunRecord = Score > Settings.bestRunScore;
                Settings.bestRunScore = Mathf.Max(Settings.bestRunScore, Score);
                SaveProgress();
            }
            SaveFlight();
            return true;
        }

        public void Bomb() {
            if (State != FlightState.Flying || IsCrashing || Bombs <= 0) return;
            Bombs--; shake = 0.8f;
            ClearArtillery();
            // Walks backwards so removing tracers inside the blast does not skip any.
            for (int j = bullets.Count - 1; j >= 0; j--)
                if (bullets[j].enemy && RiverContactRules.InBlast(bullets[j].tr.position, player.position)) {
                    ReleaseBullet(bullets[j].tr);
                    bullets.RemoveAt(j);
                }
            foreach (Target t in targets)
                if (t.tr && t.health > 0 && !t.fuel && RiverContactRules.InBlast(t.tr.position, player.position))
                    DestroyTarget(t, true);
            int damage = RiverMobile.Active ? 3 : 14;
            // Tests the point of the bridge line nearest the player: x is clamped to the span
            // widened by 5 units on each side. Mobile bombs do 3 damage and desktop bombs 14.
            if (RiverContactRules.InBlast(new Vector3(Mathf.Clamp(player.position.x, RiverRoute.Center(Mission.Bridge) - RiverRoute.Width(Mission.Bridge) - 5f, RiverRoute.Center(Mission.Bridge) + RiverRoute.Width(Mission.Bridge) + 5f), 0, Mission.Bridge), player.position)) HitBridge(damage);
            effects.Burst(player.position + Vector3.forward * 25f, true);
            effects.BlastRing(player.position, marking);
        }

        public void JumpTo(float z) {
            ResetLowFlight();
            // Resets position and route bookkeeping and grants 3 s of invulnerability, but keeps
            // speed, fuel and wind.
            routeDistance = z; forwardOffset = 0f; player.position = RiverRoute.Point(z, 0f); invulnerable = 3f;
            UpdateFlightCamera(true);
        }

        void OnDestroy() {
            ClearStream();
            ClearPrepared(); DisposeRegions(); DisposeFishVisual();
            if (fxQuad) Destroy(fxQuad);
            // timeScale and listener volume are global and outlive this object, so they are set
            // back to normal here.
            Time.timeScale = 1f; AudioListener.volume = 1f;
            if (engine && engine.clip) Destroy(engine.clip);
        }

        public string FlightHint {
            get {
                // Hints are checked in priority order and only the first match is shown.
                if (!Settings.tutorialHints || State != FlightState.Flying || IsCrashing) return "";
                // Intro steering, speed and fire hints appear only on the first lap of campaign
                // level 1, in bands below 125, 185 and 225 units.
                if (!Settings.introHintsSeen && Lap == 1 && CampaignLevel == 1) {
                    if (Distance < 125f) return L("SOL KONTROLÜ SAĞA / SOLA SÜRÜKLE", "DRAG THE LEFT CONTROL TO STEER");
                    if (Distance < 185f) return L("YUKARI: HIZLAN / ÖNE · AŞAĞI: YAVAŞLA / GERİ", "UP: FASTER / FORWARD · DOWN: SLOWER / BACK");
                    if (Distance < 225f) return Settings.autoFire
                        ? L("OTOMATİK: YAKITI VURMAK İÇİN ATEŞE BAS", "AUTO: PRESS FIRE TO DESTROY FUEL")
                        : L("ATEŞ İÇİN SAĞ HEDEFE BASILI TUT", "HOLD THE RIGHT TARGET TO FIRE");
                }
                // A supply station 15 to 115 units ahead outranks the bridge hint.
                foreach (float station in Mission.supplies)
                    if (station - Distance > 15f && station - Distance < 115f)
                        return L("YEŞİL PLATFORMDA YAVAŞLA · DAHA ÇOK YAKIT", "SLOW OVER THE GREEN PLATFORM TO REFUEL");
                if (Mission.Bridge - Distance > 15f && Mission.Bridge - Distance < 170f && BridgeHealth > 0)
                    return Bombs > 0
                        ? L("KÖPRÜYE ATEŞ ET · BOMBA DA KULLANABİLİRSİN", "FIRE AT THE BRIDGE · BOMBS HELP TOO")
                        : L("KÖPRÜYE ATEŞ ET", "FIRE AT THE BRIDGE");
                if (Distance < 330f) return L("ALÇAK UÇUŞ · YÜKSEK ENGELLERDEN KAÇIN", "LOW FLIGHT · AVOID HIGH OBSTACLES");
                return "";
            }
        }

        public float ShoreTime { get { return shoreTime; } }
        public bool ReturningToRiver { get { return returningToRiver; } }

        // Rendered world position and its same-altitude river destination.
        public bool TryGetShoreCue(out Vector3 position, out Vector3 destination) {
            // Outputs are zeroed first so the false result still leaves defined values.
            position = destination = Vector3.zero;
            if (State != FlightState.Flying || IsCrashing || ShowSettings || shoreTime <= 0f ||
                    !player || !flightCamera) return false;
            position = visual ? visual.position : player.position;
            // The destination keeps the drawn height and z and moves only x to a point with 4-unit
            // patrol clearance.
            destination = new Vector3(SafePatrolX(player.position.x, player.position.z, 4f), position.y, position.z);
            return true;
        }

        public string ShoreNotice {
            get {
                if (State != FlightState.Flying || IsCrashing || shoreTime <= 0f) return "";
                // The countdown rounds up and never shows below 1: 1.2 s of grace left shows 2.
                if (!returningToRiver) return L("ALÇAK UÇUŞ · NEHRE DÖN ", "LOW FLIGHT · RETURN TO RIVER ") +
                    Mathf.Max(1, Mathf.CeilToInt(ShoreGrace - shoreTime));
                return L("ROTAYA DÖNÜŞ DESTEĞİ", "RETURNING TO RIVER");
            }
        }

        void ResetLowFlight() { shoreTime = 0f; returningToRiver = false; }

        /// <summary>
        /// Probes five points at each 0.5-unit sample: the centre, ±1.4 in x and ±1.7 in z. Ground
        /// within 0.7 units of the sample height is contact. It returns 2 if the island surface
        /// also reaches that height and 1 otherwise, stopping at the first probe that touches.
        /// </summary>
        static int TerrainContact(Vector3 a, Vector3 b) {
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / 0.5f));
            for (int i = 0; i <= steps; i++) {
                Vector3 p = Vector3.Lerp(a, b, i / (float)steps);
                for (int part = 0; part < 5; part++) {
                    float px = p.x + (part == 1 ? -1.4f : (part == 2 ? 1.4f : 0f));
                    float pz = p.z + (part == 3 ? -1.7f : (part == 4 ? 1.7f : 0f));
                    if (RiverRoute.Height(px, pz) >= p.y - 0.7f)
                        return RiverRoute.Island(px, pz) >= p.y - 0.7f ? 2 : 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Terrain comes first, then each stream sector's obstacles, then those on the targets
        /// root; the first non-zero contact code is returned.
        /// </summary>
        int HighObstacleContact(Vector3 a, Vector3 b) {
            int contact = TerrainContact(a, b);
            if (contact != 0) return contact;
            foreach (StreamSector sector in streamSectors)
                if (sector.obstacles && (contact = sector.obstacles.Contact(a, b)) != 0) return contact;
            RiverFlightObstacles obstacles;
            if (targetsRoot && targetsRoot.TryGetComponent(out obstacles)) return obstacles.Contact(a, b);
            return 0;
        }
    }
}
