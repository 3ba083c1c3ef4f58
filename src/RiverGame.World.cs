/*
 * Part of RiverGame that holds flight state, streams river sectors along the route, spawns
 * wildlife, and defines the serializable snapshot and settings types. StartStream builds every
 * sector around the current Distance at once. During flight, UpdateStream removes sectors that are
 * far behind and does one build step per call: either the next stage of an unfinished sector or
 * the first stage of a new sector ahead. After each stage, BuildSector swaps in the current biome
 * materials. Fish schools always spawn, and the larger animals depend on RegionIndex and
 * CampaignLevel.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RiverStrike {
public partial class RiverGame:MonoBehaviour {
    public float Fuel{get;private set;}=82f; public int Lives{get;private set;}=3; public int Bombs{get;private set;}=3;
    public float Speed{get;private set;}=22f;
    public int BridgeHealth{get;private set;}=5;
    readonly RiverSimulationClock clock=new RiverSimulationClock(); float routeDistance=40f, cruiseSpeed=22f;
    public int CampaignLevel{get;private set;}=1;
    public int Lap{get;private set;}=1; int nextExtraLife=5000;
    public string Notice{get;private set;}="";
    public bool CameraShake{get;set;}=true;
    readonly List<Transform> exhausts=new List<Transform>(), cloudPatches=new List<Transform>(), cloudShadows=new List<Transform>(), birds=new List<Transform>(), birdWings=new List<Transform>();
    readonly List<Quaternion> birdWingRest=new List<Quaternion>();
    int activeMusicIndex=-1, incomingMusicIndex=-1; float musicBlend=1f;
    readonly Queue<Transform> bulletPool=new Queue<Transform>();
    readonly List<Target> targets=new List<Target>();
    readonly List<Bullet> bullets=new List<Bullet>();
    readonly List<Artillery> artillery=new List<Artillery>();
    readonly List<ColorBlend> colorBlends=new List<ColorBlend>();
    readonly List<FloatBlend> floatBlends=new List<FloatBlend>();
    readonly List<Target> preparedTargets=new List<Target>();
    readonly List<Transform> retiredRoots=new List<Transform>();
    float regionBlendTime=1f;
    readonly Dictionary<Material,Material> biomeMaterials=new Dictionary<Material,Material>();
    readonly Dictionary<Material,Color> biomeBaseColors=new Dictionary<Material,Color>();
    readonly List<Renderer> regionRenderers=new List<Renderer>();
    readonly ParticleSystem.Particle[] shiftedWeather=new ParticleSystem.Particle[320]; readonly List<Transform> reeds=new List<Transform>();
    /// <summary>
    /// start is the route distance where the chunk begins. stage counts the completed build
    /// batches, and the value 3 means the sector is finished and its obstacles are cached.
    /// </summary>
    sealed class StreamSector{public Transform root;public RiverFlightObstacles obstacles;public float start;public int stage;}
    readonly List<StreamSector> streamSectors=new List<StreamSector>();
    public SavedData Settings{get;private set;}=new SavedData();
    /// <summary>
    /// Uses the first landscape's RiverEnvironment as the template and hides every landscape
    /// object. It then fully builds each chunk from 180 behind to 700 ahead of Distance in this one
    /// call.
    /// </summary>
    void StartStream(){
        ClearStream();
        streamTemplate=landscapes[0].GetComponent<RiverEnvironment>();
        foreach(var landscape in landscapes)if(landscape)landscape.SetActive(false);
        // The first start is rounded down to a multiple of ChunkLength, which matches the grid
        // UpdateStream uses. For example, with a ChunkLength of 100 and a Distance of 250,
        // floor(70/100)*100 gives 0, so sectors start at 0 and every 100 up to 900.
        for(float start=Mathf.Floor((Distance-180f)/RiverEnvironment.ChunkLength)*RiverEnvironment.ChunkLength;start<=Distance+700f;start+=RiverEnvironment.ChunkLength){
            var sector=NewSector(start);
            while(sector.stage<3)BuildSector(sector);
        }
    }
    StreamSector NewSector(float start){
        var root=new GameObject("Streamed river sector").transform;
        root.SetParent(transform);
        var sector=new StreamSector{root=root,start=start};
        streamSectors.Add(sector);
        return sector;
    }
    /// <summary>
    /// Each call runs exactly one template stage and advances stage. The material swap then covers
    /// all renderers under the root, including inactive ones and those from earlier stages.
    /// </summary>
    void BuildSector(StreamSector sector,bool duringFlight=false){
        long started=System.Diagnostics.Stopwatch.GetTimestamp();
        streamTemplate.MakeStreamSector(sector.root,sector.start,sector.stage++);
        if(sector.stage==3)sector.obstacles=sector.root.GetComponent<RiverFlightObstacles>();
        var renderers=sector.root.GetComponentsInChildren<Renderer>(true);
        for(int i=0;i<renderers.Length;i++){
            var renderer=renderers[i];
            // sharedMaterials returns a copy of the array, so the edited array only takes effect
            // when it is assigned back below.
            var materials=renderer.sharedMaterials;
            for(int m=0;m<materials.Length;m++){
                if(biomeMaterials.TryGetValue(materials[m],out var biome))materials[m]=biome;
            }
            renderer.sharedMaterials=materials;
        }
        // Release the CPU-side mesh buffers once the sector's final batch is complete.
        if(sector.stage==3&&!Application.isEditor){
            var meshFilters=sector.root.GetComponentsInChildren<MeshFilter>(true);
            for(int i=0;i<meshFilters.Length;i++){
                var generatedMesh=meshFilters[i].sharedMesh;
                // Skipping meshes that are no longer readable prevents a repeat upload. In the
                // editor, the meshes stay readable.
                if(generatedMesh.isReadable)generatedMesh.UploadMeshData(true);
            }
        }
        // Keeps the worst single in-flight build time in milliseconds. For example, 30,000 ticks
        // at 10,000,000 ticks per second gives 3 ms.
        if(duringFlight)MaxFlightStreamBuildMs=System.Math.Max(MaxFlightStreamBuildMs,(System.Diagnostics.Stopwatch.GetTimestamp()-started)*1000.0/System.Diagnostics.Stopwatch.Frequency);
    }
    /// <summary>
    /// Does nothing unless the template exists and the state is Flying. Each call performs at most
    /// one build stage, which spreads sector construction across frames.
    /// </summary>
    void UpdateStream(){
        if(!streamTemplate||State!=FlightState.Flying)return;
        // Walks the list backwards so that RemoveAt does not skip the following entry. A sector is
        // dropped once its end is more than 220 behind Distance.
        for(int i=streamSectors.Count-1;i>=0;i--)if(streamSectors[i].start+RiverEnvironment.ChunkLength<Distance-220f){DestroySector(streamSectors[i]);streamSectors.RemoveAt(i);}
        // Returns after advancing the first unfinished sector, so no new sector is added until
        // every existing one reaches stage 3.
        foreach(var sector in streamSectors)if(sector.stage<3){BuildSector(sector,true);return;}
        // With no sectors, this starts from the same aligned grid as StartStream. Otherwise
        // float.MinValue lets the loop below pick the furthest sector end.
        float next=streamSectors.Count==0?Mathf.Floor((Distance-180f)/RiverEnvironment.ChunkLength)*RiverEnvironment.ChunkLength:float.MinValue;
        foreach(var sector in streamSectors)next=Mathf.Max(next,sector.start+RiverEnvironment.ChunkLength);
        // Only the new sector's first stage runs here; its later stages come from the loop above
        // on following calls.
        if(next<Distance+700f)BuildSector(NewSector(next),true);
    }
    /// <summary>
    /// Moves every sector root back along z and lowers its start by the same amount, so the
    /// recorded start stays consistent with the moved geometry.
    /// </summary>
    void ShiftStream(float shift){
        foreach(var sector in streamSectors){sector.start-=shift;sector.root.position-=Vector3.forward*shift;}
    }
    void DestroySector(StreamSector sector){
        // Runtime meshes are not destroyed together with their GameObject, so they are destroyed
        // explicitly here.
        foreach(var filter in sector.root.GetComponentsInChildren<MeshFilter>(true))if(filter.sharedMesh)Destroy(filter.sharedMesh);
        // Deactivating the object hides it at once, because Destroy only takes effect at the end
        // of the frame.
        sector.root.gameObject.SetActive(false);
        Destroy(sector.root.gameObject);
    }
    void ClearStream(){
        // The Unity null check skips roots that have already been destroyed.
        foreach(var sector in streamSectors)if(sector.root)DestroySector(sector);
        streamSectors.Clear();
    }
    void FirePlayer(Vector3 position,bool automatic){
        // The shot spawns 3 units ahead and travels at 110 forward, with a sideways speed of seven
        // times steerForShots.
        Shoot(position+Vector3.forward*3.0f,new Vector3(steerForShots*7.0f,0f,110f),false);
        // The two flags are written to the last entry of bullets, which is taken to be the shot
        // just fired. manualFuel is the inverse of automatic.
        bullets[bullets.Count-1].manualFuel=!automatic;
        bullets[bullets.Count-1].steerable=true;
        fireCooldown=0.105f;
        if(effects)effects.Fire();
    }
    /// <summary>
    /// Colours the animal through a property block, so the shared material stays unchanged. Both
    /// _BaseColor and _Color are set so that either colour property name receives the tint.
    /// </summary>
    void TintWildlife(GameObject part,Color color){
        var renderer=part.GetComponent<Renderer>();
        renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows=false;
        var block=new MaterialPropertyBlock();
        block.SetColor("_BaseColor",color);
        block.SetColor("_Color",color);
        renderer.SetPropertyBlock(block);
    }
    /// <summary>
    /// Each part uses the shared metal material, gets its colour from TintWildlife, and loses its
    /// collider.
    /// </summary>
    GameObject WildlifePart(Transform parent,string name,PrimitiveType shape,Vector3 at,Vector3 scale,Color color){
        var part=GameObject.CreatePrimitive(shape);
        part.name=name;
        part.transform.SetParent(parent,false);
        part.transform.localPosition=at;
        part.transform.localScale=scale;
        part.GetComponent<Renderer>().sharedMaterial=metal;
        TintWildlife(part,color);
        Destroy(part.GetComponent<Collider>());
        return part;
    }
    static readonly Color DolphinColor=new Color(0.37f,0.58f,0.60f),WhaleColor=new Color(0.26f,0.48f,0.53f);
    /// <summary>
    /// The x position is the route centre plus width times fraction, so -0.35 places the animal 35%
    /// of the width left of centre. The height is 0.14 only when the name is exactly "Fish school",
    /// 0.28 when the name contains "Whale", and 0.2 otherwise.
    /// </summary>
    Transform WildlifeRoot(string name,float legacyZ,float fraction){
        float distance=RiverRoute.FromLegacyZ(legacyZ,CampaignLevel);
        var root=new GameObject(name).transform;
        root.SetParent(targetsRoot,false);
        bool fish=name=="Fish school";
        float height=fish?0.14f:name.Contains("Whale")?0.28f:0.2f;
        root.localPosition=new Vector3(RiverRoute.Center(distance)+RiverRoute.Width(distance)*fraction,height,distance);
        // Both motion components receive legacyZ*0.01, for example 3 for a legacyZ of 300. Whales
        // get 1.2 and other animals get 2.2 as the first argument.
        if(fish)root.gameObject.AddComponent<RiverFishSchoolMotion>().Configure(legacyZ*0.01f);
        else root.gameObject.AddComponent<RiverWildlifeMotion>().Configure(name.Contains("Whale")?1.2f:2.2f,legacyZ*0.01f);
        return root;
    }
    /// <summary>
    /// Builds the material and mesh only once. If the shader is missing, fishSurface stays null and
    /// Fish then creates nothing.
    /// </summary>
    void EnsureFishVisual(){
        if(fishSurface)return;
        var shader=Resources.Load<Shader>("CydetoFish");
        if(!shader){Debug.LogError("Missing submerged fish shader");return;}
        fishSurface=new Material(shader){name="Submerged fish silhouettes"};
        var outline=new[]{
            new Vector3(0f,0f,1.85f),new Vector3(0.48f,0f,1.25f),new Vector3(0.8f,0f,0.25f),new Vector3(0.72f,0f,-0.65f),
            new Vector3(0.27f,0f,-1.38f),new Vector3(0.18f,0f,-1.68f),new Vector3(0.72f,0f,-2.16f),new Vector3(0f,0f,-1.89f),new Vector3(-0.72f,0f,-2.16f),
            new Vector3(-0.18f,0f,-1.68f),new Vector3(-0.27f,0f,-1.38f),new Vector3(-0.72f,0f,-0.65f),new Vector3(-0.8f,0f,0.25f),new Vector3(-0.48f,0f,1.25f)
        };
        // Vertex 0 is the centre of the shape, and the 14 outline points follow it, all lying flat
        // at y = 0.
        var vertices=new Vector3[outline.Length+1];vertices[0]=Vector3.zero;System.Array.Copy(outline,0,vertices,1,outline.Length);
        // The triangles form a fan around the centre and wrap back to the first outline point. For
        // example, i = 13 gives the triangle 0, 14, 1.
        var triangles=new int[outline.Length*3];for(int i=0;i<outline.Length;i++){triangles[i*3]=0;triangles[i*3+1]=i+1;triangles[i*3+2]=(i+1)%outline.Length+1;}
        fishShape=new Mesh{name="River fish silhouette"};fishShape.vertices=vertices;fishShape.triangles=triangles;fishShape.RecalculateNormals();fishShape.RecalculateBounds();
    }
    /// <summary>
    /// Lays the fish out in three columns with rows spaced 4.6 apart, offsetting every other row
    /// sideways. For example, index 7 gives row 2 and column 1, which is position (0, 0, -8.5), and
    /// a scale of 0.78 plus 1 times 0.075, which is 0.855.
    /// </summary>
    void Fish(Transform school,int index,int schoolIndex){
        if(!fishSurface||!fishShape)return;
        int row=index/3, column=index%3;
        var visual=new GameObject("Swimming fish").transform;
        visual.SetParent(school,false);
        visual.localPosition=new Vector3((column-1)*3.5f+(row%2)*.65f,0f,-row*4.6f+column*.7f);
        visual.localRotation=Quaternion.Euler(0,(column-1)*11+schoolIndex*8f,0);
        visual.localScale=Vector3.one*(0.78f+(index*3%5)*.075f);
        visual.gameObject.AddComponent<MeshFilter>().sharedMesh=fishShape;
        var renderer=visual.gameObject.AddComponent<MeshRenderer>();
        renderer.sharedMaterial=fishSurface;
        renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;renderer.receiveShadows=false;
        // Translucent tint follows the current biome's water colours.
        var fishTint=Color.Lerp(Region.water,Region.shallows,(index%3==0?.9f:.62f));
        // Every third fish (index%3 == 0) sits closer to the shallows colour and is more opaque,
        // at 0.54 instead of 0.44.
        fishTint=Color.Lerp(fishTint,Color.white,.12f);fishTint.a=(index%3==0?.54f:.44f);
        var block=new MaterialPropertyBlock();
        block.SetColor("_Color",fishTint);
        renderer.SetPropertyBlock(block);
        visual.gameObject.AddComponent<RiverFishMotion>().Configure(index*0.83f+schoolIndex*2.4f);
    }
    /// <summary>
    /// Every call adds two schools of eight fish, at legacy positions 300 and 720. The dolphin
    /// needs a RegionIndex of at least 8, and the whale needs region 9 and a level divisible by 4.
    /// </summary>
    void SpawnWildlife(){
        EnsureFishVisual();
        for(int s=0;s<2;s++){var school=WildlifeRoot("Fish school",s==0?300f:720f,s==0?-.35f:.36f);for(int i=0;i<8;i++)Fish(school,i,s);}
        if(RegionIndex<8)return;
        var dolphin=WildlifeRoot("Coastal dolphin",590f,-.55f);
        WildlifePart(dolphin,"Dolphin body",PrimitiveType.Sphere,Vector3.zero,new Vector3(2.2f,.65f,5.3f),DolphinColor);
        WildlifePart(dolphin,"Dorsal fin",PrimitiveType.Cube,new Vector3(0,.48f,.25f),new Vector3(.35f,.8f,1.1f),DolphinColor);
        for(int side=-1;side<=1;side+=2)WildlifePart(dolphin,"Dolphin fluke",PrimitiveType.Cube,new Vector3(side*.9f,0,-2.7f),new Vector3(1.7f,.22f,.55f),DolphinColor);
        if(RegionIndex!=9||CampaignLevel%4!=0)return;
        var whale=WildlifeRoot("Archipelago whale",770f,.57f);
        WildlifePart(whale,"Whale body",PrimitiveType.Sphere,Vector3.zero,new Vector3(5.2f,1.1f,15f),WhaleColor);
        for(int side=-1;side<=1;side+=2){
            WildlifePart(whale,"Whale tail fluke",PrimitiveType.Cube,new Vector3(side*2f,0,-8.1f),new Vector3(3.2f,.3f,1.1f),WhaleColor).transform.localRotation=Quaternion.Euler(0,side*22f,0);
            WildlifePart(whale,"Whale pectoral fin",PrimitiveType.Cube,new Vector3(side*3.4f,0,1.8f),new Vector3(3.4f,.25f,1.4f),WhaleColor);
        }
    }
    /// <summary>
    /// Nulling both fields lets EnsureFishVisual rebuild them on its next call.
    /// </summary>
    void DisposeFishVisual(){
        if(fishSurface)Destroy(fishSurface);
        if(fishShape)Destroy(fishShape);
        fishSurface=null;
        fishShape=null;
    }
    /// <summary>
    /// Fifteen rows of message pairs, each holding two language versions of one text, with column 1
    /// in English.
    /// </summary>
    static readonly string[,] DamageReasons=new string[,]{
        {"Hasar aldın","Aircraft destroyed"},{"Adaya çarptın","Island collision"},{"Kıyıya çarptın","River bank collision"},
        {"Yakıt bitti","Out of fuel"},{"Hava devriyesine çarptın","Air patrol collision"},{"Tanka çarptın","Tank collision"},
        {"Tekneye çarptın","Boat collision"},{"Köprü sağlam — yeniden yaklaş","Bridge intact — make another approach"},
        {"Düşman ateşi","Enemy fire"},{"Tank topu patlaması","Tank shell blast"},{"Balona çarptın","Balloon collision"},
        {"Ada kayalığına çarptın","Island peak collision"},{"Yüksek ağaca çarptın","Tall tree collision"},
        {"Yüksek engele çarptın","High obstacle collision"},{"Yüksek araziye çarptın","High terrain collision"}
    };
    /// <summary>
    /// age defaults to -1. Copy duplicates every field, so a saved copy shares no instance with the
    /// live flight.
    /// </summary>
    [System.Serializable]public class BirdFlight{public float age=-1f,startX,endX,shoreX,z;public bool finished;public BirdFlight Copy()=>new BirdFlight{age=age,startX=startX,endX=endX,shoreX=shoreX,z=z,finished=finished};}
    private class Artillery{
        public Vector3 from,target;public float age,duration;public bool impacted;public Transform shell;public RiverProjectileVisual visual;public LineRenderer marker;
    }
    // Data-only flight save. It deliberately excludes the menu settings and any
    // unlock progress.
    [System.Serializable]public class FlightSnapshot{
        public int schema=1,layout,level,lap,lives,bombs,score,bridge;public float fuel,route,offset,speed;public Vector3 position;
        public float lateral,simulation,protection,crash,respawn,fire;public bool ended,sideEntries;public int missionScore,reward,bridges;public int deathCause;
        /// <summary>
        /// Nested arrays hold one snapshot entry for each target, shot and shell.
        /// </summary>
        public double worldOffset;public TargetSnapshot[] targets;public ShotSnapshot[] shots;public ArtillerySnapshot[] shells;
        public BirdFlight[] birds;
    }
    [System.Serializable]public class TargetSnapshot{
        public float health,cooldown,x,z,home;public Vector3 position;public Quaternion rotation;
        public bool engaged,sideStarted;public int direction;
    }
    [System.Serializable]public class ShotSnapshot{public Vector3 position,velocity;public float life;public bool enemy,manualFuel,steerable;}
    [System.Serializable]public class ArtillerySnapshot{public Vector3 from,target;public float age,duration;public bool impacted;}
    private class Target{
        public Transform tr;public float health,cooldown,z,x,homeX;
        public bool fuel,aerial,jet,balloon,bridgeTank,engaged,sideStarted,balanceRetired;
        public Vector2 footprint;public Transform warning,rotor,turret,muzzle;public Transform[] armor;public Renderer[] beacons;
        public MeshRenderer[] shotRenderers;public Bounds[] shotBounds;public Vector3 shotPrevious;public bool movedForShots;public int direction=1;
    }
    /// <summary>
    /// manualFuel defaults to true, and FirePlayer overwrites it for player shots.
    /// </summary>
    private class Bullet{public Transform tr;public Vector3 velocity;public float life;public bool enemy,steerable;public bool manualFuel=true;}
    private sealed class ColorBlend{public Material material;public string property;public Color from,to;}
    private sealed class FloatBlend{public Material material;public string property;public float from,to;}
    [System.Serializable]public class SavedData{
        public int version=1,unlocked,highestLevel=1,resumeLevel=1,quality;
        public bool autoFire,fixedJoystick,introHintsSeen,english,weatherEnabled=true,tutorialHints=true,shake=true,musicEnabled=true;
        public int bestRunScore;
        /// <summary>
        /// The array lengths are fixed when the object is constructed: 3 entries each for scores
        /// and medals, and 100 each for the per-level arrays.
        /// </summary>
        public int[] scores=new int[3],medals=new int[3],levelScores=new int[100],levelMedals=new int[100];
        public float music=0.65f,sfx=0.7f,motor=0.5f;
    }
}
}
