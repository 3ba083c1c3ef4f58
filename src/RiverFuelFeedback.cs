/*
 * Builds two displays on a refuelling platform: a green nameplate whose caption follows the game's
 * English setting, and an eight-cell tank gauge that fades in while the player refuels over that
 * platform. Each is added through its static Attach. The gauge anchors itself just below the
 * caption if the label was attached first; otherwise it floats four units above the platform. Each
 * LateUpdate reads RiverGame state, and the gauge's public Tick does all animation, so it can also
 * be driven directly. Both components create a material from the same shader and destroy it in
 * OnDestroy.
 */
using UnityEngine;
namespace RiverStrike{
public sealed class RiverFuelFeedback:MonoBehaviour{RiverGame game;Transform root;readonly Transform[] cells=new Transform[8],flow=new Transform[3];readonly Renderer[] cellRenderers=new Renderer[8],flowRenderers=new Renderer[3];Material material;MaterialPropertyBlock properties;float displayed,phase,visibility;bool wasContact;public float DisplayedFuel{get{return displayed;}}public float FlowPhase{get{return phase;}}public bool Visible{get{return root&&root.gameObject.activeSelf;}}
/// <summary>
/// With several matches the last one wins; null means none, and Attach then uses its fallback
/// position.
/// </summary>
static Transform RefuelAnchor(Transform platform){Transform found=null;foreach(var t in platform.GetComponentsInChildren<TextMesh>())if(t.name=="Localized fuel caption")found=t.transform;return found;}
/// <summary>
/// The position is set in world space before SetParent keeps it, so these offsets are world units.
/// </summary>
public static RiverFuelFeedback Attach(Transform platform,RiverGame owner){var f=platform.gameObject.AddComponent<RiverFuelFeedback>();f.game=owner;f.properties=new MaterialPropertyBlock();var anchor=RefuelAnchor(platform);var go=new GameObject("Aircraft tank refill indicator");f.root=go.transform;f.root.position=anchor?anchor.position+new Vector3(0,.08f,-2.1f):platform.position+new Vector3(0,4f,0);f.root.SetParent(platform,true);f.material=new Material(Resources.Load<Shader>("CydetoFuelPlate"));f.material.color=new Color(.025f,.12f,.08f);
f.Part("Gauge backing",Vector3.zero,new Vector3(7f,.08f,1.35f));for(int i=0;i<f.cells.Length;i++){var c=f.Part("Tank fill cell "+i,new Vector3(-3.03f+i*.86f,.08f,.23f),new Vector3(.72f,.08f,.55f));f.cells[i]=c;f.cellRenderers[i]=c.GetComponent<Renderer>();}for(int i=0;i<f.flow.Length;i++){f.flow[i]=f.Part("Fuel transfer pulse "+i,new Vector3(0,.08f,-.37f),new Vector3(.24f,.08f,.24f));f.flowRenderers[i]=f.flow[i].GetComponent<Renderer>();}f.root.localScale=Vector3.one/platform.lossyScale.x;f.root.gameObject.SetActive(false);return f;}
Transform Part(string name,Vector3 position,Vector3 scale){var p=GameObject.CreatePrimitive(PrimitiveType.Cube);p.name=name;Destroy(p.GetComponent<Collider>());p.transform.SetParent(root,false);p.transform.localPosition=position;p.transform.localScale=scale;p.GetComponent<Renderer>().sharedMaterial=material;return p.transform;}
/// <summary>
/// Contact needs Flying, no crash, Refueling, and the player within 8 units along z and 6 along x;
/// fuel is read on a 0 to 100 scale.
/// </summary>
void LateUpdate(){if(!game||!root||game.State==FlightState.Paused)return;bool contact=game.State==FlightState.Flying&&!game.IsCrashing&&game.Refueling&&Mathf.Abs(transform.position.z-game.Distance)<8f&&Mathf.Abs(transform.position.x-game.Player.position.x)<6f;Tick(game.Fuel/100f,contact,contact&&game.Fuel<99.99f,Time.deltaTime);}
/// <summary>
/// Touching down snaps the display to the tank level, so no stale value animates in; visibility
/// fades at 4 per second, the display moves at 2, and the pulse loops about every 0.59 seconds.
/// </summary>
public void Tick(float tank,bool contact,bool transferring,float dt){if(dt<=0)return;tank=Mathf.Clamp01(tank);if(contact&&!wasContact)displayed=tank;visibility=Mathf.MoveTowards(visibility,contact?1:0,dt*4);root.gameObject.SetActive(visibility>0);if(contact)displayed=Mathf.MoveTowards(displayed,tank,dt*2f);if(contact&&transferring)phase=Mathf.Repeat(phase+dt*1.7f,1);
// For displayed 0.4, 0.4*8=3.2 fills cells 0 to 2, cell 3 a fifth, the rest none; brightness falls
// to 35% as the gauge fades.
for(int i=0;i<cells.Length;i++){float filled=Mathf.Clamp01(displayed*cells.Length-i);cells[i].localScale=new Vector3(.72f,.08f,.55f);properties.Clear();properties.SetColor("_Color",Color.Lerp(new Color(.04f,.22f,.12f),displayed>=.999f?new Color(.55f,1,.70f):new Color(.12f,.95f,.32f),filled)*Mathf.Lerp(.35f,1f,visibility));cellRenderers[i].SetPropertyBlock(properties);}
// The three pulses sit a third of a cycle apart, sliding left to right across the backing.
for(int i=0;i<flow.Length;i++){flow[i].gameObject.SetActive(contact&&transferring);flow[i].localPosition=new Vector3(Mathf.Lerp(-3.15f,3.15f,Mathf.Repeat(phase+i/3f,1)),.08f,-.37f);properties.Clear();properties.SetColor("_Color",new Color(.6f,1,.75f));flowRenderers[i].SetPropertyBlock(properties);}wasContact=contact;}
void OnDestroy(){if(material)Destroy(material);}}
public sealed class RiverFuelLabel:MonoBehaviour{RiverGame game;TextMesh label;Material plateMaterial;bool english;float width;public string Caption{get{return label?label.text:"";}}
/// <summary>
/// Without a matching nameplate renderer, a 3-unit box one unit above the platform sets the plate
/// height; each match is hidden.
/// </summary>
public static void Attach(Transform platform,RiverGame owner){var l=platform.gameObject.AddComponent<RiverFuelLabel>();l.game=owner;var bounds=new Bounds(platform.position+Vector3.up,Vector3.one*3);foreach(var r in platform.GetComponentsInChildren<MeshRenderer>())if(r.name.StartsWith("YAKIT integrated nameplate")){bounds=r.bounds;r.enabled=false;}
l.width=4.8f;var plate=GameObject.CreatePrimitive(PrimitiveType.Cube);plate.name="Green fuel nameplate";Destroy(plate.GetComponent<Collider>());plate.transform.position=new Vector3(platform.position.x,bounds.max.y+.12f,platform.position.z);plate.transform.localScale=new Vector3(6f,.08f,2.5f);plate.transform.SetParent(platform,true);l.plateMaterial=new Material(Resources.Load<Shader>("CydetoFuelPlate"));l.plateMaterial.color=new Color(.015f,.33f,.12f);plate.GetComponent<Renderer>().sharedMaterial=l.plateMaterial;
var go=new GameObject("Localized fuel caption");go.transform.position=plate.transform.position+Vector3.up*.08f;go.transform.rotation=Quaternion.Euler(90,0,0);go.transform.SetParent(platform,true);l.label=go.AddComponent<TextMesh>();l.label.font=Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");l.label.GetComponent<Renderer>().sharedMaterial=l.label.font.material;l.label.anchor=TextAnchor.MiddleCenter;l.label.alignment=TextAlignment.Center;l.label.fontSize=64;l.label.color=Color.white;l.Refresh();}
/// <summary>
/// Text is measured at size 1, then rescaled so its rendered width equals width; a near-zero width
/// keeps size 1.
/// </summary>
public void Refresh(){english=game.Settings.english;label.text=english?"FUEL":"YAKIT";label.characterSize=1;float w=label.GetComponent<Renderer>().bounds.size.x;if(w>.001f)label.characterSize=width/w;}
/// <summary>
/// Layout is redone only when the language setting actually changes.
/// </summary>
void LateUpdate(){if(game&&label&&english!=game.Settings.english)Refresh();}
void OnDestroy(){if(plateMaterial)Destroy(plateMaterial);}}}
