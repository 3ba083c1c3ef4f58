/*
 * Builds the river valley procedurally in 140-unit sectors along z: a sculpted ground mesh blended
 * by vertex colour, a flat river surface with foam strips along both banks, and batched trees and
 * rocks with two LOD levels. Generate seeds Unity's global Random from the route profile and
 * builds 14 sectors, then calls GenerateContinuation for three more under a separate parent.
 * MakeStreamSector builds one stage of one sector at a time at lower resolution. Each sector root
 * also gets a RiverFlightObstacles component, which is filled with footprints of every placed tree
 * and rock.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Linq;
namespace RiverStrike{
public class RiverEnvironment:MonoBehaviour{
public Material ground,water,foam,rockMaterial,cedarMaterial,leafMaterial,barkMaterial;public GameObject cedar,broadleaf,boulder;
/// <summary>
/// Sector z0 is sector*140-140, so sector 0 covers -140..0 and sector 13 ends at 1680. The seed
/// depends only on RiverRoute.Profile, so a given profile always yields the same layout.
/// </summary>
public const int ChunkLength=140;public void Generate(){Random.InitState(72591+RiverRoute.Profile*101);for(int sector=0;sector<14;sector++){float z0=sector*ChunkLength-ChunkLength;var sectorObject=new GameObject("Valley sector "+sector);sectorObject.transform.SetParent(transform);MakeGround(sectorObject.transform,z0);MakeWater(sectorObject.transform,z0);MakeNature(sectorObject.transform,z0);}GenerateContinuation();}
/// <summary>
/// The Find check makes repeat calls do nothing. The caller's Random.state is saved here and
/// restored in the finally block, so the fixed seed does not change later random draws.
/// </summary>
public void GenerateContinuation(){if(transform.Find("Portrait horizon continuation")!=null)return;var random=Random.state;Random.InitState(92591+RiverRoute.Profile*101);var continuation=new GameObject("Portrait horizon continuation");continuation.transform.SetParent(transform,false);
try{for(int sector=14;sector<17;sector++)
{
// Sectors 14..16 continue the valley from z 1820 to 2240.
float z0 = sector * ChunkLength - ChunkLength;
var sectorObject = new GameObject("Valley sector " + sector);
sectorObject.transform.SetParent(continuation.transform, false);
MakeGround(sectorObject.transform, z0);
MakeWater(sectorObject.transform, z0);
MakeNature(sectorObject.transform, z0);
}
}finally{Random.state=random;}
}
/// <summary>
/// Stage 0 builds ground, stage 1 water, and any other value builds nature with 110 props instead
/// of 350. The seed comes from z0, so a sector comes out the same whatever order its stages are
/// built in, and the prior random state is restored afterwards.
/// </summary>
public void MakeStreamSector(Transform root,float z0,int stage){var random=Random.state;Random.InitState(72591+Mathf.RoundToInt(z0)*101);try{if(stage==0)MakeGround(root,z0,true);else if(stage==1)MakeWater(root,z0,true);else MakeNature(root,z0,110);}finally{Random.state=random;}}
/// <summary>
/// The grid has a×b quads: 130×70 normally, or 65×35 streamed with double the x step, so both span
/// the same ±162.5. Columns beyond |x|=140 are stretched out toward 1024 to reach the horizon. For
/// example, x=151.25 gives InverseLerp 0.5, which maps to about 582.
/// </summary>
void MakeGround(Transform root,float z0,bool streamed=false){int a=streamed?65:130,b=streamed?35:70;float xStep=streamed?5:2.5f;Vector3[] v=new Vector3[(a+1)*(b+1)];Color[] c=new Color[v.Length];Vector2[] u=new Vector2[v.Length];int[] t=new int[a*b*6];int q=0;for(int z=0;z<=b;z++){for(int x=0;x<=a;x++){float wz=z0+z*(ChunkLength/(float)b),wx=(x-a*.5f)*xStep;if(Mathf.Abs(wx)>140)wx=Mathf.Sign(wx)*Mathf.Lerp(140,1024,Mathf.InverseLerp(140,162.5f,Mathf.Abs(wx)));
// Slope is half the central-difference gradient length, sampled ±1 unit away. Grass goes from full
// at height 0.6 to none at 4.2. Rock grows with slope from 0.8 to 2.1, plus noise patches capped
// at 0.6, and is then suppressed under grass. The colour channels hold r=rock, g=the remaining
// cover and b=grass.
int i=z*(a+1)+x;float h=RiverRoute.Height(wx,wz);v[i]=new Vector3(wx,h,wz);u[i]=new Vector2(wx,wz);float slope=new Vector2(RiverRoute.Height(wx+1f,wz)-RiverRoute.Height(wx-1f,wz),RiverRoute.Height(wx,wz+1f)-RiverRoute.Height(wx,wz-1f)).magnitude*.5f;float grass=1f-Mathf.SmoothStep(0,1,(h-.6f)/3.6f),rock=Mathf.SmoothStep(0,1,(slope-.8f)/1.3f);rock=Mathf.Max(rock,Mathf.SmoothStep(0,1,(RiverRoute.Noise(wx+19f,wz)-.55f)*4f)*.6f);rock*=1-grass;c[i]=new Color(rock,(1-rock)*(1-grass),grass,.95f);
// Each quad adds two triangles; i+a+1 is the vertex directly above i in the next row.
if(x<a&&z<b){t[q++]=i;t[q++]=i+a+1;t[q++]=i+1;t[q++]=i+1;t[q++]=i+a+1;t[q++]=i+a+2;}
}}
MeshObject("Sculpted valley",root,v,t,c,u,ground);
}
/// <summary>
/// The surface spans Width+3 on each side of the route centre at a fixed y of .06. Red holds
/// clamp01((terrain height+3)/3): it is 0 where the bed is at -3 or lower and 1 where the terrain
/// is at 0 or above.
/// </summary>
void MakeWater(Transform root,float z0,bool streamed=false){int a=streamed?30:60,b=streamed?35:70;Vector3[] v=new Vector3[(a+1)*(b+1)];Color[] c=new Color[v.Length];Vector2[] u=new Vector2[v.Length];int[] t=new int[a*b*6];int q=0;for(int z=0;z<=b;z++){for(int x=0;x<=a;x++){float wz=z0+z*(ChunkLength/(float)b),centerX=RiverRoute.Center(wz),wx=centerX+((float)x/a*2-1)*(RiverRoute.Width(wz)+3);int i=z*(a+1)+x;v[i]=new Vector3(wx,.06f,wz);u[i]=new Vector2((wx-centerX)*.1f,wz*.1f);c[i]=new Color(Mathf.Clamp01((RiverRoute.Height(wx,wz)+3)/3),0,0,1);if(x<a&&z<b){t[q++]=i;t[q++]=i+a+1;t[q++]=i+1;t[q++]=i+1;t[q++]=i+a+1;t[q++]=i+a+2;}}}
MeshObject("Living river",root,v,t,c,u,water);
// Foam ripples are generated for side -1 and side 1, one candidate per 10-unit z mark inside the
// sector.
for(int side=-1;side<=1;side+=2){int zMin=Mathf.CeilToInt(z0/10f),zMax=Mathf.FloorToInt((z0+ChunkLength)/10f);var foamVertices=new List<Vector3>();var foamColors=new List<Color>();var foamUv=new List<Vector2>();var foamTriangles=new List<int>();
// A mark is skipped only when (j*37+side*11)%5 is exactly zero. Each ripple has three
// cross-sections spaced step/2 apart: the middle one is 0.7 wide and the ends are .04, which gives
// a tapered strip. Generation stops as soon as a point would leave the sector, and triangles only
// join a section to the one before it.
for(int j=zMin;j<=zMax;j++){if((j*37+side*11)%5==0)continue;float center=j*10+side*1.5f,step=3.5f+Mathf.Abs(Mathf.Sin(j*2.31f))*2.5f;for(int k=0;k<3;k++){float wz=center+(k-1)*step*.5f;if(wz<z0+.1f||wz>z0+139.9f)break;float wx=RiverRoute.Center(wz)+side*(RiverRoute.Width(wz)-.55f),thickness=k==1?.7f:.04f;int start=foamVertices.Count;foamVertices.Add(new Vector3(wx,.12f,wz));foamVertices.Add(new Vector3(wx-side*thickness,.12f,wz));foamColors.Add(Color.white);foamColors.Add(Color.white);foamUv.Add(new Vector2(0,wz*.1f));foamUv.Add(new Vector2(1,wz*.1f));if(k>0){foamTriangles.Add(start-2);foamTriangles.Add(start);foamTriangles.Add(start-1);foamTriangles.Add(start-1);foamTriangles.Add(start);foamTriangles.Add(start+1);}}}
if(foamTriangles.Count>0)MeshObject("Broken foam ripples",root,foamVertices.ToArray(),foamTriangles.ToArray(),foamColors.ToArray(),foamUv.ToArray(),foam);}
}
/// <summary>
/// A candidate is rejected if it is within 9 of the bridge, in a band around BridgeZ-70 that lies
/// about 12 units outside the banks, below a height of 1.8, or more than 100 beyond the bank.
/// </summary>
void MakeNature(Transform root,float z0,int population=350){var combine=new Dictionary<Material,List<CombineInstance>>();var flightObstacles=root.gameObject.AddComponent<RiverFlightObstacles>();for(int i=0;i<population;i++){float wz=z0+Random.value*ChunkLength,wx=Random.Range(-130f,130f),h=RiverRoute.Height(wx,wz),riverDistance=Mathf.Abs(wx-RiverRoute.Center(wz))-RiverRoute.Width(wz);if(Mathf.Abs(wz-RiverRoute.BridgeZ)<9||(Mathf.Abs(wz-(RiverRoute.BridgeZ-70))<18&&Mathf.Abs(Mathf.Abs(wx-RiverRoute.Center(RiverRoute.BridgeZ-70))-RiverRoute.Width(RiverRoute.BridgeZ-70)-12)<14)||h<1.8f||riverDistance>100)continue;
// A boulder is chosen when the lateral height difference exceeds 3.2, or with a 15% chance.
// Otherwise the prop is a cedar with a 35% chance, or else a broadleaf.
bool rock=Mathf.Abs(RiverRoute.Height(wx+1,wz)-RiverRoute.Height(wx-1,wz))>3.2f||Random.value<.15f;var prefab=rock?boulder:Random.value<.35?cedar:broadleaf;if(prefab==null)continue;
// Trees within 5 units of the bank are halved in size. The matrix product re-expresses each child
// mesh relative to the prefab root and then places it at the sample point. Rocks register as
// obstacle kind 4 and trees as kind 3, and each submesh is grouped under the material chosen for
// it.
float scale=rock?Random.Range(.7f,2.8f):Random.Range(.85f,1.8f);if(riverDistance<5&&!rock)scale*=.5f;float yScale=rock?1:Random.Range(.8f,1.45f);Matrix4x4 world=Matrix4x4.TRS(new Vector3(wx,h-.25f,wz),Quaternion.Euler(rock?Random.Range(-18f,18f):0,Random.value*360,0),new Vector3(scale,scale*yScale,scale));var obstacleMeshes=prefab.GetComponentsInChildren<MeshFilter>();foreach(var f in obstacleMeshes){var r=f.GetComponent<MeshRenderer>();if(r==null)continue;flightObstacles.AddMesh(f.sharedMesh,world*prefab.transform.worldToLocalMatrix*f.transform.localToWorldMatrix,rock?4:3);for(int m=0;m<f.sharedMesh.subMeshCount;m++){Material mat=rock?rockMaterial:r.sharedMaterials[Mathf.Min(m,r.sharedMaterials.Length-1)].name.Contains("Bark")?barkMaterial:prefab==cedar?cedarMaterial:leafMaterial;if(!combine.ContainsKey(mat))combine[mat]=new List<CombineInstance>();combine[mat].Add(new CombineInstance{mesh=f.sharedMesh,subMeshIndex=m,transform=world*prefab.transform.worldToLocalMatrix*f.transform.localToWorldMatrix});}}}
// One mesh is combined per material, with 32-bit indices so large batches fit. The near renderer
// is shown down to 0.7 of screen height. Below that the simplified far mesh is shown without
// shadows, down to 0.025, and below that the batch is culled.
foreach(var group in combine){Mesh mesh=new Mesh{name="Batched forest",indexFormat=IndexFormat.UInt32};mesh.CombineMeshes(group.Value.ToArray());mesh.RecalculateBounds();var batch=new GameObject(group.Key.name);batch.transform.SetParent(root);var near=new GameObject("Near");near.transform.SetParent(batch.transform);near.AddComponent<MeshFilter>().sharedMesh=mesh;var nearRenderer=near.AddComponent<MeshRenderer>();nearRenderer.sharedMaterial=group.Key;var far=new GameObject("Far");far.transform.SetParent(batch.transform);far.AddComponent<MeshFilter>().sharedMesh=RiverMeshLod.Simplify(mesh,.9f);var farRenderer=far.AddComponent<MeshRenderer>();farRenderer.sharedMaterial=group.Key;farRenderer.shadowCastingMode=ShadowCastingMode.Off;var lodGroup=batch.AddComponent<LODGroup>();lodGroup.SetLODs(new[]{new LOD(.7f,new Renderer[]{nearRenderer}),new LOD(.025f,new Renderer[]{farRenderer})});lodGroup.RecalculateBounds();}
}
/// <summary>
/// Normals and bounds are recomputed here. Every vertex gets the same tangent (1,0,0,-1) instead of
/// computed tangents.
/// </summary>
public static GameObject MeshObject(string name,Transform root,Vector3[] vertices,int[] triangles,Color[] colors,Vector2[] uv,Material material){var mesh=new Mesh{name=name,indexFormat=IndexFormat.UInt32};mesh.vertices=vertices;mesh.triangles=triangles;mesh.colors=colors;mesh.uv=uv;mesh.RecalculateNormals();mesh.RecalculateBounds();var tangents=new Vector4[vertices.Length];for(int i=0;i<tangents.Length;i++)tangents[i]=new Vector4(1,0,0,-1);mesh.tangents=tangents;var o=new GameObject(name);o.transform.SetParent(root);o.AddComponent<MeshFilter>().sharedMesh=mesh;o.AddComponent<MeshRenderer>().sharedMaterial=material;return o;}
}
}
