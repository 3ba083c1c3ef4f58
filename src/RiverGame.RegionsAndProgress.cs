/*
 * Re-tints the landscapes and lighting for each ten-level region, runs regional weather particles
 * and landmark pillars, and handles saving, loading and clamping of campaign progress and mission
 * or level choice. A region change starts with BeginRegionBlend: it records the current look, lets
 * ApplyRegion write the new one, records that too, then puts the old values back.
 * UpdateRegionBlend then moves from the old look to the new one over four seconds. All region
 * materials are runtime copies kept in biomeMaterials, so the shared assets are not changed.
 * Progress is read from a JSON file, falls back to its .bak copy, and is written through a temp
 * file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiverStrike {
public partial class RiverGame:MonoBehaviour{
void UpdateLowFlight(Vector3 previous,ref Vector3 next,float dt){
// The corridor counts as open only when there is no hazard at the next position and, while
// returning to the river, that point is also a safe patrol spot with a margin of 4.
bool corridorOpen=FlightHazard(next,next)==0&&(!returningToRiver||PatrolSafe(next.x,next.z,4));
if(corridorOpen)ResetLowFlight();else{
// The |= means this line can only switch the return on, never off. After shoreTime passes
// ShoreGrace, x moves toward the safe lane by at most 24 units per second, for example 12 units
// when dt is 0.5.
shoreTime+=dt;returningToRiver|=shoreTime>=ShoreGrace;
if(returningToRiver){float safeX=SafePatrolX(next.x,next.z,4);next.x=Mathf.MoveTowards(previous.x,safeX,24*dt);lateralSpeed=0;}}
int high=HighObstacleContact(previous,next);
if(high!=0){
// The player is placed at the contact point before Damage runs, so the collision happens where the
// obstacle was hit.
player.position=next;
string reason=high==4?L("Yüksek engele çarptın","High obstacle collision"):
high==3?L("Yüksek ağaca çarptın","Tall tree collision"):
high==2?L("Ada kayalığına çarptın","Island peak collision"):
L("Yüksek araziye çarptın","High terrain collision");
// When Damage returns false, the plane is put back on a safe patrol x with no sideways speed, and
// the low-flight state is reset so the shore timer does not carry over.
if(!Damage(reason)){
next.x=SafePatrolX(next.x,next.z,4);lateralSpeed=0;
ResetLowFlight();
}}}
/// <summary>
/// Adds the RiverFlightObstacles map to targetsRoot the first time it is needed, then registers the
/// structure with it as a region structure.
/// </summary>
void RegisterShoreStructure(Transform root){
var map=targetsRoot.GetComponent<RiverFlightObstacles>();
if(!map)map=targetsRoot.gameObject.AddComponent<RiverFlightObstacles>();
map.AddModel(root,RiverTileModel.RegionStructure);
}
/// <summary>
/// Blocks UI input until the next frame, so the tap that closed help is not read again as a game
/// input.
/// </summary>
public void UiAfterHelp()=>UiInputBlockedUntil=Time.frameCount+1;
void BeginRegionBlend() {
colorBlends.Clear();floatBlends.Clear();
foreach(var m in biomeMaterials.Values){
foreach(var p in new[]{"_GrassTint","_SandTint","_RockTint","_Deep","_Shallow","_Color"})
if(m.HasProperty(p))colorBlends.Add(new ColorBlend{material=m,property=p,from=m.GetColor(p)});
foreach(var p in new[]{"_Snow","_Dry","_Wet","_Ice","_Gloss"})
if(m.HasProperty(p))floatBlends.Add(new FloatBlend{material=m,property=p,from=m.GetFloat(p)});
}
// A missing sun falls back to identity rotation, intensity 1 and white, so the blend still has
// values to work with.
oldSunRotation=regionSun?regionSun.transform.rotation:Quaternion.identity;
oldSunIntensity=regionSun?regionSun.intensity:1;
oldEquator=RenderSettings.ambientEquatorColor;oldGround=RenderSettings.ambientGroundColor;
oldSky=flightCamera.backgroundColor;oldSun=regionSun?regionSun.color:Color.white;oldAmbient=RenderSettings.ambientSkyColor;
// ApplyRegion writes the new region straight away. The values read after it become the blend
// targets.
ApplyRegion();
newSky=flightCamera.backgroundColor;newSun=regionSun?regionSun.color:Color.white;newAmbient=RenderSettings.ambientSkyColor;
newSunRotation=regionSun?regionSun.transform.rotation:Quaternion.identity;
newSunIntensity=regionSun?regionSun.intensity:1;
newEquator=RenderSettings.ambientEquatorColor;newGround=RenderSettings.ambientGroundColor;
// Each target is read from the material, then the material is set back to its starting value, so
// the visible change comes only from UpdateRegionBlend.
foreach(var c in colorBlends){c.to=c.material.GetColor(c.property);c.material.SetColor(c.property,c.from);}
foreach(var f in floatBlends){f.to=f.material.GetFloat(f.property);f.material.SetFloat(f.property,f.from);}
// Calling with a dt of zero puts back the old sky, ambient and sun values at t=0, which
// ApplyRegion had just overwritten.
regionBlendTime=0;UpdateRegionBlend(0);}
void UpdateRegionBlend(float dt) {
if(regionBlendTime>=1)return;
// Dividing dt by 4 makes the blend take four seconds. For example, after 0.5 s the progress is
// 0.125, and SmoothStep turns that into about 0.043.
regionBlendTime=Mathf.Min(1,regionBlendTime+dt/4);
float t=Mathf.SmoothStep(0,1,regionBlendTime);
foreach(var c in colorBlends)if(c.material)c.material.SetColor(c.property,Color.Lerp(c.from,c.to,t));
foreach(var f in floatBlends)if(f.material)f.material.SetFloat(f.property,Mathf.Lerp(f.from,f.to,t));
// Fog uses the same colour as the sky background, so far terrain fades into the sky.
flightCamera.backgroundColor=RenderSettings.fogColor=Color.Lerp(oldSky,newSky,t);
RenderSettings.ambientSkyColor=Color.Lerp(oldAmbient,newAmbient,t);
RenderSettings.ambientEquatorColor=Color.Lerp(oldEquator,newEquator,t);
RenderSettings.ambientGroundColor=Color.Lerp(oldGround,newGround,t);
if(regionSun){regionSun.color=Color.Lerp(oldSun,newSun,t);
regionSun.intensity=Mathf.Lerp(oldSunIntensity,newSunIntensity,t);
regionSun.transform.rotation=Quaternion.Slerp(oldSunRotation,newSunRotation,t);}}
/// <summary>
/// Each ten levels share one region. Level 37 gives 36/10 = 3, and levels 91–100 give 9. The clamp
/// keeps the index within the ten entries of RiverRegion.All.
/// </summary>
public int RegionIndex=>Mathf.Clamp((CampaignLevel-1)/10,0,9);
public RiverRegion Region=>RiverRegion.All[RegionIndex];
public string RegionName=>L(Region.tr,Region.en);
public int WeatherParticleLimit=>weatherParticles?weatherParticles.main.maxParticles:0;
public int WeatherParticleCount=>weatherParticles?weatherParticles.particleCount:0;
public bool WeatherVisible=>weatherParticles&&weatherParticles.gameObject.activeSelf;
/// <summary>
/// Returns a null original as null. Otherwise it makes one copy per original and caches it, and
/// records the original's _Color, or white when there is none, for later tint mixing.
/// </summary>
Material BiomeCopy(Material original) {
if(!original)return null;
if(biomeMaterials.TryGetValue(original,out var copy))return copy;
copy=new Material(original){name=original.name+" / region runtime"};
biomeMaterials.Add(original,copy);biomeBaseColors.Add(original,original.HasProperty("_Color")?original.color:Color.white);
return copy;}
void InitializeRegions() {
// A non-empty material cache means the regions are already set up, so this work runs once per
// session until DisposeRegions clears the cache.
if(biomeMaterials.Count>0)return;
if(landscapes==null)return;
foreach(var landscape in landscapes){
if(!landscape)continue;
var environment=landscape.GetComponent<RiverEnvironment>();
if(!environment)continue;
foreach(var m in new[]{environment.ground,environment.water,environment.rockMaterial,
environment.cedarMaterial,environment.leafMaterial,environment.barkMaterial})BiomeCopy(m);
// Swap every renderer's shared biome materials for their runtime copies.
foreach(var renderer in landscape.GetComponentsInChildren<Renderer>(true)){
var sharedMaterials=renderer.sharedMaterials;bool changed=false;
// Only materials found as keys in biomeMaterials are swapped. The array is assigned back only when
// something changed.
for(int m=0;m<sharedMaterials.Length;m++)if(sharedMaterials[m]&&biomeMaterials.TryGetValue(sharedMaterials[m],out var runtimeMaterial)){sharedMaterials[m]=runtimeMaterial;changed=true;}
if(changed)renderer.sharedMaterials=sharedMaterials;
}}
// Uses the sun from RenderSettings if set. Otherwise it takes the first directional light found.
regionSun=RenderSettings.sun;
if(!regionSun)foreach(var light in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
if(light.type==LightType.Directional){regionSun=light;break;}
}
void ApplyRegion() {
InitializeRegions();
RiverRegion r=Region;
foreach(var landscape in landscapes){
if(!landscape)continue;
var environment=landscape.GetComponent<RiverEnvironment>();
if(!environment)continue;
var ground=BiomeCopy(environment.ground);
ground.SetColor("_GrassTint",r.grass);ground.SetColor("_SandTint",r.sand);ground.SetColor("_RockTint",r.rock);
ground.SetFloat("_Snow",r.snow);ground.SetFloat("_Dry",r.dry);ground.SetFloat("_Wet",r.wet);
var water=BiomeCopy(environment.water);
water.SetColor("_Deep",r.water);water.SetColor("_Shallow",r.shallows);
// Gloss is 0.42 in snowy regions (snow above 0.5), otherwise 0.5 in wet ones, otherwise 0.6. Ice
// is half the snow amount.
water.SetFloat("_Ice",r.snow*.5f);water.SetFloat("_Gloss",r.snow>.5f?.42f:r.wet>.5f?.5f:.6f);
foreach(var m in new[]{environment.rockMaterial,environment.cedarMaterial,environment.leafMaterial,environment.barkMaterial}){
var copy=BiomeCopy(m);if(!copy)continue;
// Cedar and leaf copies move toward a pale frost colour by up to 80% of the snow amount. Rock
// takes the region rock colour. Bark stays 70% of its original base colour mixed with the rock
// colour.
Color tint=m==environment.cedarMaterial||m==environment.leafMaterial
? Color.Lerp(r.leaves,new Color(.86f,.92f,.96f),r.snow*.8f)
: m==environment.rockMaterial
? r.rock
: Color.Lerp(biomeBaseColors[m],r.rock,.3f);
if(copy.HasProperty("_Color"))copy.SetColor("_Color",tint);
if(copy.HasProperty("_Snow"))copy.SetFloat("_Snow",r.snow);
}
}
// This second pass shows or hides tree LOD groups whose first renderer uses one of the leaf, cedar
// or bark copies.
foreach(var landscape in landscapes){
if(!landscape)continue;
var environment=landscape.GetComponent<RiverEnvironment>();
if(!environment)continue;
foreach(var group in landscape.GetComponentsInChildren<LODGroup>(true)){
var lods=group.GetLODs();if(lods.Length==0||lods[0].renderers.Length==0)continue;
var renderer=lods[0].renderers[0];var mat=renderer.sharedMaterial;
if(mat!=BiomeCopy(environment.leafMaterial)&&mat!=BiomeCopy(environment.cedarMaterial)&&
mat!=BiomeCopy(environment.barkMaterial))continue;
// The station is the tree's z divided into 140-unit bands. In region 3, a tree at z=420 is station
// 3, and 3%2 is not zero, so it is hidden.
int station=Mathf.RoundToInt(renderer.bounds.center.z/140f);
bool broadleaf=(RegionIndex==4?station%4==0:RegionIndex==3?station%2==0:RegionIndex==8?station%5==0:true);
group.gameObject.SetActive(broadleaf);
}}
RenderSettings.ambientMode=AmbientMode.Trilight;
RenderSettings.ambientSkyColor=Color.Lerp(r.sky,Color.white,.25f);
RenderSettings.ambientEquatorColor=Color.Lerp(r.sky,Color.white,.12f)*.72f;
RenderSettings.ambientGroundColor=r.rock*.4f;
RenderSettings.fog=true;RenderSettings.fogMode=FogMode.Linear;RenderSettings.fogColor=r.sky;
// Region 5 pulls the fog in to 110–340 instead of 150–460.
RenderSettings.fogStartDistance=RegionIndex==5?110:150;RenderSettings.fogEndDistance=RegionIndex==5?340:460;
if(regionSun){regionSun.color=r.sun;regionSun.intensity=r.weather==RiverWeather.Rain?.85f:1.05f;
// The sun's yaw turns 21 degrees per region, starting at 25. Region 2 gives 67 degrees. Region 9
// uses a lower 28-degree elevation.
regionSun.transform.rotation=Quaternion.Euler(RegionIndex==9?28:48,RegionIndex*21+25,0);}
flightCamera.backgroundColor=r.sky;
ConfigureWeather();
}
void ConfigureWeather() {
// The particle system, material and root object are built only once. If the shader can't be
// loaded, weather is skipped entirely.
if(!weatherParticles){
var shader=Resources.Load<Shader>("ZalterixWeather");if(!shader)return;
weatherMaterial=new Material(shader){name="Zalterix weather runtime"};
var weatherRoot=new GameObject("Regional weather / non-colliding");weatherRoot.transform.SetParent(transform);
weatherParticles=weatherRoot.AddComponent<ParticleSystem>();
weatherParticles.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);
var renderer=weatherRoot.GetComponent<ParticleSystemRenderer>();renderer.sharedMaterial=weatherMaterial;
renderer.shadowCastingMode=ShadowCastingMode.Off;renderer.receiveShadows=false;
var main=weatherParticles.main;main.maxParticles=180;main.playOnAwake=false;main.loop=true;
main.simulationSpace=ParticleSystemSimulationSpace.World;main.cullingMode=ParticleSystemCullingMode.PauseAndCatchup;
var shape=weatherParticles.shape;shape.shapeType=ParticleSystemShapeType.Box;shape.scale=new Vector3(155,10,190);
var collision=weatherParticles.collision;collision.enabled=false;
var velocity=weatherParticles.velocityOverLifetime;velocity.enabled=true;velocity.space=ParticleSystemSimulationSpace.World;
weatherParticles.useAutoRandomSeed=false;weatherParticles.randomSeed=1526;}
// Stopping and clearing on every call keeps particles from the previous region or quality setting
// from lingering.
weatherParticles.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);
// Weather shows only when the player setting allows it and the region is not clear. Otherwise the
// object is turned off and left stopped.
bool enabled=Settings.weatherEnabled&&Region.weather!=RiverWeather.Clear;
weatherParticles.gameObject.SetActive(enabled);if(!enabled)return;
bool snow=Region.weather==RiverWeather.Snow;var mainModule=weatherParticles.main;
mainModule.maxParticles=Settings.quality==0?180:320;
mainModule.startLifetime=snow?6:2.5f;mainModule.startSpeed=0;mainModule.startSize=snow?.55f:.24f;
mainModule.startColor=snow?new Color(.95f,.98f,1,.7f):new Color(.66f,.83f,.93f,.38f);
var emission=weatherParticles.emission;emission.rateOverTime=snow
?(Settings.quality==0?28:48):(Settings.quality==0?65:115);
var lifetime=weatherParticles.velocityOverLifetime;lifetime.x=snow?1.1f:2.5f;
lifetime.y=snow?-6:-26;lifetime.z=snow?-1:-3;
var weatherRenderer=weatherParticles.GetComponent<ParticleSystemRenderer>();
weatherRenderer.renderMode=snow?ParticleSystemRenderMode.Billboard:ParticleSystemRenderMode.Stretch;
weatherRenderer.lengthScale=snow?1:2.2f;weatherRenderer.velocityScale=snow?0:.08f;
// The emitter is positioned before Play, so the first particles spawn ahead of the plane.
UpdateRegionWeather();weatherParticles.Play();}
void UpdateRegionWeather() {
if(!weatherParticles||!player)return;
// Keeps the emitter box 60 units ahead on the route centre line, at height 36.
weatherParticles.transform.position=new Vector3(RiverRoute.Center(Distance+60),36,Distance+60);
}
void RegionLandmarks() {
regionRenderers.Clear();
int region=RegionIndex;
// Regions 0, 1, 2, 5 and 9 get no landmarks.
if(region==0||region==1||region==2||region==5||region==9||!landscapes[MissionIndex])return;
var environment=landscapes[MissionIndex].GetComponent<RiverEnvironment>();
var mat=BiomeCopy(environment.rockMaterial);int count=12;
for(int i=0;i<count;i++){
// Up to 12 pillars are placed 108 legacy units apart from 180, and placing stops 110 units before
// the mission bridge.
float station=RiverRoute.FromLegacyZ(180+i*108,CampaignLevel);if(station>Mission.Bridge-110)break;
float side=i%2==0?-1:1;
// Pillars alternate sides, starting on the left. The extra shore offset cycles 0, 8, 16 units, so
// i=4 sits at width+24 on the left side.
float x=RiverRoute.Center(station)+side*(RiverRoute.Width(station)+16+i%3*8);
float y=RiverRoute.Height(x,station);
bool iceSpire=region==6||region==7;
var shape=Box(iceSpire?"Ice spire":region==8?"Basalt column":"Canyon pillar",
 new Vector3(x,y+3,station),new Vector3(iceSpire?3:5,6+i%4*3,iceSpire?5:7),mat,targetsRoot);
shape.transform.rotation=Quaternion.Euler(0,i*37,iceSpire?side*12:0);
regionRenderers.Add(shape.GetComponent<Renderer>());RegisterShoreStructure(shape.transform);
}}
void ReleaseTerrainCpuCopies() {
// Runs only in mobile builds outside the editor.
if(Application.isEditor || !RiverMobile.Active || landscapes==null)return;
var released=new HashSet<Mesh>();int count=0;
foreach(var landscape in landscapes){
if(!landscape)continue;
foreach(var filter in landscape.GetComponentsInChildren<MeshFilter>(true)){
var mesh=filter.sharedMesh;
// The set handles each shared mesh once, and meshes that are not readable are skipped.
if(!mesh||!released.Add(mesh)||!mesh.isReadable)continue;
// GPU-resident vertex copies stay visible while the CPU copy is released.
mesh.UploadMeshData(true);count++;
}}
Debug.Log("ZALTERIX_TERRAIN_CPU_COPIES_RELEASED "+count);
}
/// <summary>
/// Destroys the runtime material copies and the weather material, and empties both caches, so
/// InitializeRegions would build them again.
/// </summary>
void DisposeRegions(){DisposeFlightWeather();foreach(var m in biomeMaterials.Values)if(m)Destroy(m);biomeMaterials.Clear();biomeBaseColors.Clear();if(weatherMaterial)Destroy(weatherMaterial);}
public int MissionIndex{get;private set;}
public RiverMissionDefinition Mission=>missions[MissionIndex];
public int UiInputBlockedUntil{get;private set;}
public bool ShowSettings{get=>showSettings;
// Opening settings while flying pauses the game. Closing them blocks input for one frame, so the
// closing tap does not reach the game.
set{if(value&&State==FlightState.Flying)TogglePause();
showSettings=value;if(!value)UiInputBlockedUntil=Time.frameCount+1;}}
public int Unlocked=>Settings.unlocked;
public string L(string tr,string en)=>Settings.english?en:tr;
string SavePath=>Path.Combine(Application.persistentDataPath,"river-progress-v1.json");
public void InitializeSession(){
missions=new RiverMissionDefinition[3];for(int i=0;i<3;i++)missions[i]=RiverMissionDefinition.Create(i);
LoadFlight();
// Falls back to the backup file, then to fresh defaults, when a file is missing, unreadable or the
// wrong version.
Settings=ReadProgress(SavePath)??ReadProgress(SavePath+".bak")??new SavedData();
NormalizeRecords(Settings);
Settings.unlocked=Mathf.Clamp(Settings.unlocked,0,2);
// The highest level is at least one above the unlocked mission index and stays within 1–100. For
// example, unlocked 2 with highest 1 becomes 3.
Settings.highestLevel=Mathf.Clamp(Mathf.Max(Settings.highestLevel,Settings.unlocked+1),1,100);
Settings.resumeLevel=Mathf.Clamp(Settings.resumeLevel,1,Settings.highestLevel);
Settings.music=SafeVolume(Settings.music);Settings.sfx=SafeVolume(Settings.sfx);Settings.motor=SafeVolume(Settings.motor);
CameraShake=Settings.shake;Settings.quality=Mathf.Clamp(Settings.quality,0,1);ApplyQuality();
}
static SavedData ReadProgress(string path){
// A file without a "version" key, or with a version other than 1, counts as no data. Any read or
// parse exception is logged and also gives null.
try{if(!File.Exists(path))return null;var text=File.ReadAllText(path);if(!text.Contains("\"version\""))return null;
var data=JsonUtility.FromJson<SavedData>(text);return data!=null&&data.version==1?data:null;
}catch(System.Exception error){Debug.LogWarning("Progress read failed: "+error.GetType().Name);return null;}
}
static int[] NormalizeArray(int[] source,int count,int maximum){
// Always returns an array of exactly count values. Extra saved entries are dropped, missing ones
// stay 0, and each value is clamped to 0..maximum.
var values=new int[count];if(source!=null)for(int i=0;i<Mathf.Min(count,source.Length);i++)values[i]=Mathf.Clamp(source[i],0,maximum);
return values;}
public static void NormalizeRecords(SavedData data){
data.bestRunScore=Mathf.Clamp(data.bestRunScore,0,99999999);
data.scores=NormalizeArray(data.scores,3,99999999);data.medals=NormalizeArray(data.medals,3,3);
data.levelScores=NormalizeArray(data.levelScores,100,99999999);
data.levelMedals=NormalizeArray(data.levelMedals,100,3);
}
public int LevelScore(int level)=>level<1||level>100?0:Settings.levelScores[level-1];
public int LevelMedal(int level)=>level<1||level>100?0:Settings.levelMedals[level-1];
public void RecordLevel(int level,int score,int medals){
if(level<1||level>100)return;
// Keeps the best score and medal count ever reached for the level. Out-of-range levels are
// ignored.
Settings.levelScores[level-1]=Mathf.Max(LevelScore(level),Mathf.Clamp(score,0,99999999));
Settings.levelMedals[level-1]=Mathf.Max(LevelMedal(level),Mathf.Clamp(medals,0,3));
}
public void ApplyQuality(){
bool high=Settings.quality==1;
QualitySettings.antiAliasing=high?4:2;
QualitySettings.shadowCascades=high?4:2;QualitySettings.shadowDistance=high?180:115;
QualitySettings.shadowResolution=high?ShadowResolution.High:ShadowResolution.Medium;
// Mobile turns vsync off and caps at 60 fps, and its shadow settings override the desktop values
// set just above.
QualitySettings.vSyncCount=Application.isMobilePlatform?0:1;
if(Application.isMobilePlatform){
Application.targetFrameRate=60;QualitySettings.shadowDistance=high?100:70;QualitySettings.shadowCascades=high?2:1;
}
// Weather is rebuilt so its particle limit and emission rate follow the new quality.
if(weatherParticles)ConfigureWeather();
}
/// <summary>
/// NaN or infinite volumes become 0.5. Other values are clamped to 0–1.
/// </summary>
static float SafeVolume(float n)=>float.IsNaN(n)||float.IsInfinity(n)?.5f:Mathf.Clamp01(n);
public void SaveProgress(){
Settings.shake=CameraShake;
try{
Directory.CreateDirectory(Application.persistentDataPath);
var tmp=SavePath+".tmp";File.WriteAllText(tmp,JsonUtility.ToJson(Settings,true));
// The old file is kept as .bak only if it still reads as valid, so a damaged main file cannot
// overwrite a good backup.
if(File.Exists(SavePath))File.Replace(tmp,SavePath,ReadProgress(SavePath)!=null?SavePath+".bak":null);
else File.Move(tmp,SavePath);
}catch(System.Exception error){Debug.LogWarning("Progress save failed: "+error.Message);
Tell(L("Kayıt yazılamadı","Could not save progress"));}
}
public void SelectMission(int index){
// Only missions up to the unlocked index can be chosen, and never past 2.
if(index<0||index>Mathf.Min(2,Unlocked))return;
SaveFlight();runActive=false;MissionIndex=index;CampaignLevel=index+1;ShowSettings=false;ResetRun(false,false,true);
}
public bool SelectLevel(int level){
if(level<1||level>100||level>Settings.highestLevel)return false;
SaveFlight();runActive=false;
// Missions repeat every three levels: level 4 uses mission 0, and level 5 uses mission 1.
CampaignLevel=level;MissionIndex=(level-1)%3;ShowSettings=false;ResetRun(false,false,true);
return true;
}
public void ContinueCampaign(){
// A saved in-flight state takes priority. If it is missing or fails to restore, play resumes at
// the saved level.
if(HasSavedFlight&&RestoreFlight(savedFlight))return;
if(SelectLevel(Settings.resumeLevel))Begin();
}
public void StartCampaign(){SaveFlight();runActive=false;CampaignLevel=1;MissionIndex=0;ResetRun(false,false,true);Begin();}
public void NextMission(){
// After level 100, the campaign wraps back to mission 0 at level 1.
if(CampaignLevel>=100){SelectMission(0);Begin();return;}
if(SelectLevel(CampaignLevel+1))Begin();
}
void CompleteMission(){
AddScore(1500);Settings.scores[MissionIndex]=Mathf.Max(Settings.scores[MissionIndex],Score-missionStartScore);
// The medal count starts at 1. One more comes for ending with 3 or more lives, and one more when
// the mission score minus the 1500 bonus reaches 80% of 150 per encounter boat, for example 1200
// for 10 boats.
int medal=1+(Lives>=3?1:0)+(Score-missionStartScore-1500>=EncounterBoatCount*150*.8f?1:0);
Settings.medals[MissionIndex]=Mathf.Max(Settings.medals[MissionIndex],medal);
RecordLevel(CampaignLevel,Score-missionStartScore,medal);
Settings.unlocked=Mathf.Max(Settings.unlocked,Mathf.Min(2,MissionIndex+1));
Settings.highestLevel=Mathf.Max(Settings.highestLevel,Mathf.Min(100,CampaignLevel+1));
Settings.resumeLevel=Mathf.Min(100,CampaignLevel+1);
SaveProgress();AdvanceContinuation();
}
/// <summary>
/// Music uses unscaled time, so its timing does not depend on Time.timeScale. Effects pause with
/// the game, and the engine sound plays only while flying and not crashing.
/// </summary>
void UpdateAudio(){
UpdateCampaignMusic(Time.unscaledDeltaTime);
if(effects&&effects.sfx){
effects.sfx.volume=Settings.sfx*.36f;
if(State==FlightState.Paused)effects.sfx.Pause();else effects.sfx.UnPause();
}
if(engine){
engine.volume=Settings.motor*.12f;
if(State==FlightState.Flying&&!IsCrashing)engine.UnPause();else engine.Pause();
}}
void ApplyMissionEnvironment(){
// The route is set up for the level before ApplyRegion runs. Only the landscape matching the
// mission stays active.
RiverRoute.Configure(CampaignLevel);
if(landscapes!=null)for(int i=0;i<landscapes.Length;i++)if(landscapes[i])landscapes[i].SetActive(i==MissionIndex);
ApplyRegion();
}
public double MaxFlightStreamBuildMs{get;private set;}
public int StreamSectorCount=>streamSectors.Count;
/// <summary>
/// Gives the farthest chunk end among sectors at stage 2 or above, or float.MinValue when there are
/// none.
/// </summary>
public float StreamHorizon{get{float h=float.MinValue;foreach(var s in streamSectors)if(s.stage>=2)h=Mathf.Max(h,s.start+RiverEnvironment.ChunkLength);return h;}}
}
}
