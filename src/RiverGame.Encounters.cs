using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
namespace RiverStrike {
public partial class RiverGame : MonoBehaviour {
/// <summary>
/// Counts live enemy bullets on course to pass within 14 units of the player (196 is 14 squared)
/// before they expire. Each bullet is tested in a frame moving with the player, so velocities
/// subtract the player's lateral, wind and forward speeds.
/// </summary>
int IncomingEnemyShots() {
int n = 0; foreach (Bullet b in bullets) if (b.enemy && b.tr && b.life > 0) {
Vector2 relative = new Vector2(b.tr.position.x - player.position.x, b.tr.position.z - Distance),
incoming = new Vector2(b.velocity.x - lateralSpeed - WindSpeed, b.velocity.z - Speed); float dot = Vector2.Dot(relative, incoming);
// A non-negative dot means the bullet is already receding, and near-zero relative speed has no
// meaningful approach. Otherwise time is the moment of closest approach: relative (0,30) with
// incoming (0,-20) gives dot -600, time 600/400 = 1.5 s and a miss distance of 0.
if (dot >= 0 || incoming.sqrMagnitude < .001f) continue; float time = -dot / incoming.sqrMagnitude;
if (time <= b.life && (relative + incoming * time).sqrMagnitude <= 196f) n++; } return n; }
/// <summary>
/// Runs one target's firing cycle: a warning shows in the final `spacing` seconds of cooldown, and
/// a shot needs the shared shot delay, a minimum range and the incoming-shot cap to allow it.
/// </summary>
void UpdateEnemyFire(Target t, float dz, float dt) {
bool live = dz > 12 && dz < 100; float spacing = Mathf.Lerp(.9f, .55f, CampaignBalanceProgress);
if (narrowIslandFire) spacing = Mathf.Max(spacing, NarrowWarningTime);
// Cooldown is floored at -.01 so a target that is ready but held back stays just below zero and
// fires as soon as the gates open.
if (t.warning) t.warning.gameObject.SetActive(live && t.cooldown < spacing); if (!live) return; t.cooldown = Mathf.Max(-.01f, t.cooldown - dt); if (t.cooldown >= 0) return;
// Close targets hold fire. With Difficulty 1 and Speed 20 the limit is (27+20)*.65 = 30.55 units.
// No shot is added once 2 bullets are already inbound (3 after level 20 outside narrow-island
// fire).
if (narrowShotDelay > 0 || dz < (27 * Difficulty + Mathf.Max(0, Speed)) * .65f || IncomingEnemyShots() >= ((narrowIslandFire || CampaignLevel <= 20) ? 2 : 3)) return;
// narrowShotDelay is shared by all targets, so setting it here spaces shots across the whole
// encounter, not per shooter.
narrowShotDelay = narrowIslandFire ? NarrowShotSpacing : Mathf.Lerp(1.1f, .6f, CampaignBalanceProgress);
// Surface shooters fire from height 7 at their stored x and z, not from their transform.
Vector3 origin = t.aerial ? t.tr.position : new Vector3(t.x, 7, t.z);
// The bullet is aimed at the player's position at the moment of firing, with no lead.
Shoot(origin, ((player.position - origin).normalized) * (27 * Difficulty), true);
t.cooldown = (t.aerial ? 3.5f : 4.2f) / Difficulty; }
/// <summary>
/// Maps level 1 to 0 and level 100 to 1; level 50 gives 49/99, about .49.
/// </summary>
float CampaignBalanceProgress => Mathf.Clamp01((CampaignLevel - 1) / 99f);
/// <summary>
/// With Bridge 1000: 960/160 = 6, so ceil 6 minus 1 gives 5 at level 1. At level 100, 960/245
/// rounds up to 4, minus 1 gives 3. The result is always kept within 3 to 5.
/// </summary>
int CampaignFuelCount => Mathf.Clamp(Mathf.CeilToInt((Mission.Bridge - 40f) / Mathf.Lerp(160f, 245f, CampaignBalanceProgress)) - 1, 3, 5);
/// <summary>
/// Places two supplies near the bridge, at Bridge-40 and Bridge-60.
/// </summary>
void SpawnCampaignSupplies() { for (int i = 0; i < 2; i++) CreateFuelSupply(Mission.Bridge - 40 - i * 20); }
void CreateFuelSupply(float z) {
// Prefers a spot left of centre by 36% of the route width, then moves it to the nearest position
// that passes SafeSupplyX.
float x = SafeSupplyX(RiverRoute.Center(z) - RiverRoute.Width(z) * .36f, z);
GameObject go = Instantiate(fuelModel, new Vector3(x, .15f, z), Quaternion.identity, targetsRoot);
go.name = "Fuel supply"; go.transform.localScale = Vector3.one * 2.5f;
// shotBounds is sized to match shotRenderers, one entry per mesh renderer. The fuel lights are set
// up on the target just appended.
targets.Add(new Target { tr = go.transform, x = x, z = z, health = 1, fuel = true, shotRenderers = go.GetComponentsInChildren<MeshRenderer>(), shotBounds = new Bounds[go.GetComponentsInChildren<MeshRenderer>().Length] }); SetupFuelLights(targets[targets.Count - 1]);
RiverFuelLabel.Attach(go.transform, this); RiverFuelFeedback.Attach(go.transform, this);
GameObject beacon = new GameObject("Supply beacon"); beacon.transform.SetParent(go.transform); beacon.transform.localPosition = new Vector3(0, .1f, 0);
LineRenderer line = beacon.AddComponent<LineRenderer>(); line.sharedMaterial = supplyMaterial ? supplyMaterial : marking; line.startWidth = line.endWidth = .1f; line.useWorldSpace = false; line.positionCount = 65;
// Draws a closed ring of radius 2.2 in local space. Point 64 repeats point 0, so 65 positions
// close the loop, and the ring scales with the 2.5x supply model.
for (int i = 0; i <= 64; i++) { float a = i * Mathf.PI * 2 / 64; line.SetPosition(i, new Vector3(Mathf.Cos(a) * 2.2f, .1f, Mathf.Sin(a) * 2.2f)); }
}
int EncounterBoatCount {
// Counts surface boats still in play, excluding supplies, aircraft, balloons, the bridge tank and
// anything retired by balancing.
get { int n = 0; foreach (Target t in targets) if (!t.fuel && !t.aerial && !t.bridgeTank && !t.balloon && !t.balanceRetired) n++; return n; } }
bool NearCampaignSupply(float z, float margin) { foreach (Target t in targets) if (t.fuel && !t.balanceRetired && Mathf.Abs(t.z - z) < margin) return true; return false; }
/// <summary>
/// Thins and respaces spawned targets to match the campaign level. With restoring set, it only
/// re-hides targets already marked retired and chooses nothing anew.
/// </summary>
void ApplyCampaignBalance(bool restoring = false) {
if (restoring) { foreach (var t in targets) if (t.balanceRetired) { t.health = 0; if (t.tr) t.tr.gameObject.SetActive(false); } return; }
List<Target> fuel = new List<Target>(), boats = new List<Target>(), air = new List<Target>();
// Targets fall into three groups: supplies, non-jet aircraft and surface boats. Jets, balloons and
// the bridge tank are left untouched.
foreach (var t in targets) { if (t.fuel) fuel.Add(t); else if (t.aerial && !t.jet) air.Add(t); else if (!t.aerial && !t.balloon && !t.bridgeTank) boats.Add(t); }
int fuelCount = Mathf.Min(CampaignFuelCount, fuel.Count);
// The first fuelCount supplies are kept and spread evenly from z 40 to the bridge. With Bridge
// 1000 and 3 kept they land at 280, 520 and 760. Later supplies are retired.
for (int i = 0; i < fuel.Count; i++) { Target t = fuel[i]; t.balanceRetired = i >= fuelCount; if (t.balanceRetired) { t.health = 0; if (t.tr) t.tr.gameObject.SetActive(false); } else if (!restoring) { t.z = 40f + (Mission.Bridge - 40) * (i + 1f) / (fuelCount + 1); t.x = SafeSupplyX(RiverRoute.Center(t.z) - RiverRoute.Width(t.z) * .36f, t.z); t.tr.position = new Vector3(t.x, .15f, t.z); } }
float routeLength = Mission.Bridge - 40f;
// At level 1 a 960-unit route yields floor(960/160) = 6 boats, rising toward floor(960/85) = 11,
// then clamped by the number available.
int boatCount = Mathf.Clamp(Mathf.FloorToInt(routeLength / Mathf.Lerp(160f, 85f, CampaignBalanceProgress)), 3, boats.Count);
// Helicopters scale from floor(960/650) = 1 to floor(960/240) = 4 on a 960-unit route.
int airCount = Mathf.Clamp(Mathf.FloorToInt(routeLength / Mathf.Lerp(650f, 240f, CampaignBalanceProgress)), 1, air.Count);
BalancePatrols(boats, boatCount, Mathf.Lerp(45f, 25f, CampaignBalanceProgress), 35f);
BalancePatrols(air, airCount, Mathf.Lerp(55f, 35f, CampaignBalanceProgress), 100f);
}
/// <summary>
/// Keeps `count` evenly chosen members of the pool and retires the rest. Survivors go to evenly
/// spaced integer z values between 180 and Bridge-110, skipping any z within fuelMargin of a kept
/// supply.
/// </summary>
void BalancePatrols(List<Target> pool, int count, float fuelMargin, float minimumGap) {
List<float> safe = new List<float>(); for (float z = 180f; z <= Mission.Bridge - 110f; z++) if (!NearCampaignSupply(z, fuelMargin)) safe.Add(z);
// The count is capped so kept patrols average at least minimumGap safe rows apart, with at least 1
// allowed even if the safe list is short.
count = Mathf.Min(count, Mathf.Max(1, Mathf.FloorToInt(safe.Count / minimumGap))); int placed = 0;
// Picks pool indices spread over the whole pool. With 10 members and count 4 it keeps indices 0,
// 2, 5 and 7. An empty safe list retires every member.
for (int i = 0; i < pool.Count; i++) { Target t = pool[i]; bool keep = safe.Count > 0 && placed < count && i == Mathf.FloorToInt(placed * pool.Count / (float)count); t.balanceRetired = !keep;
 // Each survivor takes the middle of one of `count` equal slices of the safe list. With 400 safe
 // rows and count 4 that is indices 50, 150, 250 and 350.
 if (!keep) { t.health = 0; if (t.tr) t.tr.gameObject.SetActive(false); continue; } t.z = safe[Mathf.Min(safe.Count - 1, Mathf.FloorToInt((placed + .5f) * safe.Count / count))]; placed++;
 // Aircraft sit at ±.48 width by direction. Boats cycle through five lanes from -.48 to +.48,
 // shifted by index and level, so neighbouring boats differ.
 float lane = t.aerial ? t.direction * .48f : (((i + CampaignLevel - 1) % 5) - 2) * .24f; t.x = t.homeX = SafePatrolX(RiverRoute.Center(t.z) + lane * RiverRoute.Width(t.z), t.z, t.aerial ? 5 : 4); t.tr.position = new Vector3(t.x, t.aerial ? 7 : .2f, t.z); } }
static bool PatrolSafe(float x, float z, float clearance) {
// A position passes only if the point, both sides at `clearance` distance, and the rows 6 units
// ahead and behind are all clear of banks.
return RiverRoute.Safe(x, z, clearance) && RiverRoute.Safe(x - clearance, z, 1f) && RiverRoute.Safe(x + clearance, z, 1f)
&& RiverRoute.Safe(x, z - 6f, clearance) && RiverRoute.Safe(x, z + 6f, clearance); }
// Living traffic keeps its authored lane only when its moving body would stay in water. The
// final fallback is the river centre.
static float SafePatrolX(float desired, float z, float clearance = 4) {
// Scans half-unit steps across the channel, inset by clearance, and keeps the passing x nearest to
// desired. On a tie the leftmost wins, because the comparison is strict.
float c = RiverRoute.Center(z), width = RiverRoute.Width(z), best = c, bestOffset = float.MaxValue;
for (float x = c - width + clearance; x <= c + width - clearance; x += .5f)
 if (PatrolSafe(x, z, clearance) && Mathf.Abs(x - desired) < bestOffset) { best = x; bestOffset = Mathf.Abs(x - desired); }
return best; }
// A supply lane must also keep a clear flight path 12 units before and after the depot.
static float SafeSupplyX(float desired, float z) {
// Uses a six-unit inset and clearance. When no spot passes, the result falls back to SafeRespawnX
// rather than the centre.
float c = RiverRoute.Center(z), width = RiverRoute.Width(z), best = SafeRespawnX(z), bestOffset = float.MaxValue;
for (float x = c - width + 6; x <= c + width - 6; x += .5f)
 if (PatrolSafe(x, z, 6) && SafeFlightPath(new Vector3(x, 7, z - 12), new Vector3(x, 7, z + 12)) && Mathf.Abs(x - desired) < bestOffset) { best = x; bestOffset = Mathf.Abs(x - desired); }
return best; }
/// <summary>
/// Returns the world x just outside the camera's view on `side` at the given row and height. For
/// perspective, depth 50, 60° FOV and aspect 1.5 give a half-width of about 43.3, so the edge is
/// 63.3 units off the camera x.
/// </summary>
float SideFlightEdge(float z, float height, int side, float padding = 20) {
float depth = flightCamera.transform.InverseTransformPoint(new Vector3(flightCamera.transform.position.x, height, z)).z;
float halfWidth = flightCamera.orthographic ? flightCamera.orthographicSize * flightCamera.aspect : Mathf.Max(1, depth) * Mathf.Tan(flightCamera.fieldOfView * .5f * Mathf.Deg2Rad) * flightCamera.aspect;
return flightCamera.transform.position.x + side * (halfWidth + padding); }
static float SideApproach(Target t) => t.jet ? 130 : t.balloon ? 155 : 145;
/// <summary>
/// Returns true once the side flight has begun. Until then it waits for the target to come within
/// its approach distance and for its row to drop in view.
/// </summary>
bool BeginSideFlight(Target t) {
if (t.sideStarted) return true; if (t.z - Distance > SideApproach(t)) return false;
// Wait until the track's row has reached the lower part of the view.
if (flightCamera.WorldToViewportPoint(new Vector3(flightCamera.transform.position.x, 7, t.z)).y > .75f) return false;
// Traffic already left far behind is retired instead of being placed beside the player.
if (t.z - Distance < -60) { t.health = 0; t.tr.gameObject.SetActive(false); return false; }
// Starts at the screen edge opposite its direction of travel, so the aircraft crosses the view
// toward `direction`.
t.x = SideFlightEdge(t.z, 7, -t.direction);
// shotPrevious is reset to the spawn point so the previous-position record does not span the jump
// onto the screen edge.
float flightHeight = Mathf.Max(7, RiverRoute.Height(t.x, t.z) + 8); t.tr.position = new Vector3(t.x, flightHeight, t.z); t.shotPrevious = t.tr.position; t.sideStarted = true; t.tr.gameObject.SetActive(true); return true; }
/// <summary>
/// Keeps at least 7 units and 8 above the terrain. Higher aircraft sink toward that floor at 12
/// units per second, for example from 20 to 18.8 in a 0.1 s step.
/// </summary>
static float SideFlightHeight(Target t, float dt) { float floor = Mathf.Max(7, RiverRoute.Height(t.x, t.z) + 8); return Mathf.Max(floor, Mathf.MoveTowards(t.tr.position.y, floor, dt * 12)); }
bool RetireSideFlight(Target t, bool crossing) {
Vector3 viewport = flightCamera.WorldToViewportPoint(t.tr.position);
// An engaged crossing aircraft is done once it passes the far screen edge it was flying toward.
bool leftChannel = crossing && t.engaged && t.direction * (t.x - SideFlightEdge(t.z, t.tr.position.y, t.direction)) > 0;
// Otherwise it is retired only when it is behind the player and more than 12% below the bottom of
// the view. The return value tells the caller whether it was retired.
if (!leftChannel && !(t.z < Distance && viewport.y < -.12f)) return false;
t.health = 0; t.tr.gameObject.SetActive(false); return true; }
void SpawnAirPatrols() {
int index = 0;
// Helicopters start at legacy 480 on level 1 and 230 afterwards, spaced 220, 195 or 170 apart by
// MissionIndex, and stop 115 before `end`.
float end = RiverRoute.LegacyEndFor(CampaignLevel) - 90f, firstHelicopter = CampaignLevel == 1 ? 480 : 230;
// Slots are laid out in legacy coordinates and converted once into route positions.
for (float z = firstHelicopter; z < end - 115; z += 220 - MissionIndex * 25) SpawnAir(RiverRoute.FromLegacyZ(z, CampaignLevel), index++, false);
// Level 1 has no jets.
if (CampaignLevel == 1) return;
float firstJet = CampaignLevel <= 2 ? 620 : 420, secondJet = end - 210;
// Two jet waves: 2 jets at firstJet with indices 0 and 1, and 3 jets near the route end with
// indices 3 to 5, each jet 12 legacy units behind the previous.
for (int rung = 0; rung < 2; rung++) { float z = rung == 0 ? firstJet : secondJet; for (int i = 0; i < 2 + rung; i++) SpawnAir(RiverRoute.FromLegacyZ(z + i * 12, CampaignLevel), rung * 3 + i, true); }
}
void SpawnAir(float z, int index, bool jet) {
GameObject model = jet ? aircraftModel : helicopterModel; if (!model) return;
// Jets take their side from the wave, index/3, so a whole wave shares a side. Helicopters
// alternate sides by index.
int side = (jet ? index / 3 : index) % 2 == 0 ? 1 : -1;
// Jets start outside the channel at 1.22 width on the opposite bank, fanned 5 units further out
// per wave member. Helicopters start inside at .48 width, moved to a safe lane.
float bank = RiverRoute.Center(z) + RiverRoute.Width(z) * (jet ? -side * 1.22f : side * .48f); float startX = jet ? bank - side * (index % 3) * 5 : SafePatrolX(bank, z, 5);
GameObject go = Instantiate(model, new Vector3(startX, 7, z), Quaternion.Euler(0, side * 90, 0), targetsRoot);
go.name = jet ? "Enemy interceptor" : "Helicopter patrol"; go.transform.localScale = Vector3.one * (RiverMobile.Active ? jet ? 1.9f : 2.5f : jet ? 1.25f : 1.8f);
if (!jet) foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
 for (int m = 0; m < renderer.sharedMaterials.Length; m++) if (renderer.sharedMaterials[m].name.Contains("Armour")) { MaterialPropertyBlock block = new MaterialPropertyBlock(); block.SetColor("_Color", new Color(.48f, .48f, .25f)); renderer.SetPropertyBlock(block, m); }
// The starting cooldown grows by .17 per index, so aircraft that spawn together do not fire in the
// same frame.
Target target = new Target { tr = go.transform, x = startX, homeX = startX, z = z, health = 2, cooldown = 1.4f + index * .17f, aerial = true, jet = jet, direction = side, footprint = RiverContactRules.Footprint(go, 1.1f), warning = MakeWarning(go.transform) };
if (jet) { for (int s = -1; s <= 1; s += 2) Box("Enemy wing band", new Vector3(s * 1.25f, .7f, 0), new Vector3(.5f, .09f, 1.1f), enemyShotMaterial, go.transform); }
else target.rotor = FindPart(go.transform, "RotorPivot");
// Aircraft are spawned inactive.
targets.Add(target); AddArmor(target); go.SetActive(false); }
void SpawnBalloons() {
if (CampaignLevel <= 1) return;
// There are no balloons on level 1, one from level 2 and two from level 8, at legacy 520 and 920.
// Each must sit more than 240 before the legacy end.
int count = CampaignLevel >= 8 ? 2 : 1;
for (int i = 0; i < count; i++) { float legacyZ = 520 + i * 400; if (legacyZ >= RiverRoute.LegacyEndFor(CampaignLevel) - 240) break;
float z = RiverRoute.FromLegacyZ(legacyZ, CampaignLevel);
int side = (CampaignLevel + i) % 2 == 0 ? -1 : 1;
// The balloon starts 5 units beyond the bank on its side, and its direction points back across the
// river.
float x = RiverRoute.Center(z) + side * (RiverRoute.Width(z) + 5);
GameObject go = RiverBalloonVisual.Create(targetsRoot, new Vector3(x, 7, z), amber, marking, metal);
MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>();
targets.Add(new Target { tr = go.transform, x = x, homeX = x, z = z, health = 1, balloon = true, direction = -side,
footprint = new Vector2(4.7f, 7.4f), shotRenderers = renderers, shotBounds = new Bounds[renderers.Length] }); go.SetActive(false); } }
void SpawnBridgeTank() {
// The tank starts on the ground 26 units beyond the left bank at the bridge row.
if (!tankModel) return; float tankZ = Mission.Bridge; float x = RiverRoute.Center(tankZ) - RiverRoute.Width(tankZ) - 26;
GameObject go = Instantiate(tankModel, new Vector3(x, RiverRoute.Height(x, tankZ) + .5f, tankZ), Quaternion.Euler(0, 90, 0), targetsRoot);
go.name = "Bridge road tank"; go.transform.localScale = Vector3.one * (RiverMobile.Active ? 2.4f : 1.8f);
targets.Add(new Target { tr = go.transform, x = x, homeX = x, z = tankZ, health = 3, cooldown = .65f, bridgeTank = true, direction = 1, footprint = RiverContactRules.Footprint(go, 1.1f), warning = MakeWarning(go.transform) });
Target t = targets[targets.Count - 1]; t.turret = FindPart(go.transform, "TurretPivot"); t.muzzle = FindPart(go.transform, "Gun muzzle"); AddArmor(t); }
/// <summary>
/// Counts the tank as on the deck within 6 units beyond the river's half-width.
/// </summary>
bool TankOnDeck(Target t) => Mathf.Abs(t.x - RiverRoute.Center(t.z)) < RiverRoute.Width(t.z) + 6;
/// <summary>
/// The tank patrols the bridge road until the player is within 150 units while it is off the deck;
/// it then stays engaged and shells the bridge row.
/// </summary>
void UpdateBridgeTank(Target t, float dt) {
float relZ = t.z - Distance; float baseCenter = RiverRoute.Center(t.z), baseW = RiverRoute.Width(t.z);
if (relZ > 240 || relZ < -35) return;
// crossing means more than 9 units past the bank, off the bridge. With width 20 at centre 0 that
// is |x| > 29, and patrol turns at |x| = 60.
bool crossing = Mathf.Abs(t.x - baseCenter) > baseW + 9;
if (relZ < 150 && relZ > -20 && crossing) t.engaged = true;
if (!t.engaged && BridgeHealth > 0) {
 // Once the player is near and the tank is still on the deck, it heads for the nearer bank so it
 // ends up off the bridge.
 if (relZ < 150 && !crossing) t.direction = t.x < baseCenter ? -1 : 1;
 t.x += t.direction * 9 * dt; if (t.x > baseCenter + baseW + 40) t.direction = -1; else if (t.x < baseCenter - baseW - 40) t.direction = 1;
 // On the bridge deck the hull rests at deck height; elsewhere it follows the ground.
 float deckY = TankOnDeck(t) ? 3.55f : Mathf.Max(3.55f, RiverRoute.Height(t.x, t.z) + .5f);
 t.tr.position = new Vector3(t.x, deckY, t.z); t.tr.rotation = Quaternion.Euler(0, t.direction > 0 ? 90 : -90, 0);
}
if (t.warning) t.warning.gameObject.SetActive(t.engaged && relZ > -20 && t.cooldown < .55f);
// Only one shell may be in flight at a time, so a pending artillery entry holds further fire.
if (!t.engaged || relZ <= -20) return; t.cooldown -= dt; if (t.cooldown > 0 || artillery.Count > 0) return;
float firingSide = player.position.x < baseCenter ? -1 : 1;
// The shell aims at the bridge row, 42% of the width toward the player's side of the river.
Vector3 target = new Vector3(baseCenter + firingSide * baseW * .42f, .4f, t.z);
if (t.turret && t.muzzle) { Vector3 start = t.muzzle.position - t.turret.position, next = target - t.turret.position;
 // The turret turns about the vertical by the horizontal angle between its current muzzle
 // direction and the aim point.
 float angle = Vector3.SignedAngle(Vector3.ProjectOnPlane(start, Vector3.up), Vector3.ProjectOnPlane(next, Vector3.up), Vector3.up); t.turret.RotateAround(t.turret.position, Vector3.up, angle); }
Transform shell = RiverProjectileVisual.Create(transform, true); shell.localScale = new Vector3(1.15f, 1.55f, 1.15f); RiverProjectileVisual visual = shell.GetComponent<RiverProjectileVisual>(); visual.Configure(metal, amber, amber);
GameObject markerObject = new GameObject("Artillery danger circle"); markerObject.transform.SetParent(transform); LineRenderer marker = markerObject.AddComponent<LineRenderer>(); marker.sharedMaterial = shotMaterial; marker.useWorldSpace = true; marker.positionCount = 49; marker.startWidth = marker.endWidth = .4f;
// Flight time is relZ divided by speed, less 0.4 s. With relZ 100 and Speed 40 it is 2.1 s,
// clamped between .65 and 2.6, or 4.5 on mobile.
artillery.Add(new Artillery { from = t.muzzle ? t.muzzle.position : t.tr.position + Vector3.up * 3, target = target, duration = Mathf.Clamp(relZ / Mathf.Max(Speed, 10) - .4f, .65f, RiverMobile.Active ? 4.5f : 2.6f), shell = shell, visual = visual, marker = marker });
visual.PlaceShell(artillery[artillery.Count - 1].from, target, 0, artillery[artillery.Count - 1].duration);
if (!t.turret) t.tr.rotation = Quaternion.Euler(0, t.x < baseCenter ? 90 : -90, 0);
effects.Muzzle(t.muzzle ? t.muzzle.position : t.tr.position + Vector3.up * 3); t.cooldown = Mathf.Lerp(3.2f, 2.5f, CampaignBalanceProgress); }
/// <summary>
/// Iterates backwards so that finished entries can be removed during the loop.
/// </summary>
void UpdateArtillery(float dt, Vector3 previous) {
for (int i = artillery.Count - 1; i >= 0; i--) { Artillery a = artillery[i]; a.age += dt;
 // Impact within 6 units of the bridge row costs 2 bridge health on mobile; otherwise it removes
 // all remaining bridge health.
 if (a.age >= a.duration && !a.impacted) { a.impacted = true; a.shell.gameObject.SetActive(false); if (Mathf.Abs(a.target.z - Mission.Bridge) < 6) HitBridge(RiverMobile.Active ? 2 : BridgeHealth, false); effects.Burst(a.target, true); }
 if (!a.impacted) a.visual.PlaceShell(a.from, a.target, a.age, a.duration);
 a.marker.sharedMaterial = a.impacted ? enemyShotMaterial : shotMaterial;
 a.marker.startWidth = a.marker.endWidth = a.impacted ? .7f : .25f + .15f * Mathf.Sin(a.age * 12);
 // While the bridge stands, the danger ring is drawn at deck height.
 float markY = BridgeHealth > 0 ? 4.15f : .4f, radius = 5.7f;
 for (int s = 0; s <= 48; s++) { float ang = s * Mathf.PI * 2 / 48; a.marker.SetPosition(s, new Vector3(a.target.x + Mathf.Cos(ang) * radius, markY, a.target.z + Mathf.Sin(ang) * radius)); }
 // Damage applies while the blast lasts if the player's path this frame, from `previous` to now,
 // passes within the 5.7-unit radius.
 if (a.impacted && a.age < a.duration + ArtilleryBlastTime && SegmentDistance(new Vector2(a.target.x, a.target.z), new Vector2(previous.x, previous.z), new Vector2(player.position.x, Distance)) < radius) Damage(L("Tank topu patlaması", "Tank shell blast"));
 if (a.age >= a.duration + ArtilleryBlastTime) { Destroy(a.shell.gameObject); Destroy(a.marker.gameObject); artillery.RemoveAt(i); } } }
void ClearArtillery() { foreach (var a in artillery) { if (a.shell) Destroy(a.shell.gameObject); if (a.marker) Destroy(a.marker.gameObject); } artillery.Clear(); }
public bool ContinuationReady => preparedRoot;
/// <summary>
/// Also destroys any roots retired earlier that still exist.
/// </summary>
void ClearPrepared() { if (preparedRoot) { preparedRoot.gameObject.SetActive(false); Destroy(preparedRoot.gameObject); } preparedRoot = null; preparedBridge = null; preparedTargets.Clear(); foreach (Transform transitional in retiredRoots) if (transitional) Destroy(transitional.gameObject); retiredRoots.Clear(); }
void PrepareContinuation() {
// Builds the next level ahead of time, at most once, when flying within 350 units of the end. The
// current level's state is captured first so it can be restored afterwards.
if (State != FlightState.Flying || preparedRoot || Distance < Mission.End - 350f) return; int currentLevel = CampaignLevel, currentMission = MissionIndex; Transform currentRoot = targetsRoot, currentBridge = bridge; Target[] currentTargets = targets.ToArray(); Transform[] currentReeds = reeds.ToArray();
float offset = Mission.End - 40;
// Level 100 wraps to 1, and MissionIndex cycles 0, 1, 2. Spawning runs under the next level's
// route, then targetsRoot and bridge are read back as the prepared set.
CampaignLevel = CampaignLevel == 100 ? 1 : CampaignLevel + 1; MissionIndex = (CampaignLevel - 1) % 3; RiverRoute.Configure(CampaignLevel); targets.Clear(); SpawnMissionTargets();
preparedRoot = targetsRoot; preparedBridge = bridge; preparedLevel = CampaignLevel; preparedRoot.position += Vector3.forward * offset;
// Prepared targets are shifted by End-40 so the next route begins where this one ends.
foreach (Target t in targets) { t.z += offset; t.shotPrevious = t.tr.position; preparedTargets.Add(t); }
targets.Clear(); targets.AddRange(currentTargets); targetsRoot = currentRoot; bridge = currentBridge; reeds.Clear(); reeds.AddRange(currentReeds);
// The current level and route are restored last, so the live mission keeps its own route data.
CampaignLevel = currentLevel; MissionIndex = currentMission; RiverRoute.Configure(CampaignLevel); }
}
}
