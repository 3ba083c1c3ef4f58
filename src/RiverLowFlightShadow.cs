/*
 * Builds an aircraft-shaped flat mesh once and places it as a shadow on the water beneath a
 * low-flying aircraft. Awake creates the mesh, the material and a child object holding them.
 * Render is then called with the aircraft position each time, showing or hiding the silhouette and
 * placing it. OnDestroy releases the mesh and material this component made.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace RiverStrike {
public sealed class RiverLowFlightShadow : MonoBehaviour {
    Transform silhouette;Mesh mesh;Material material;
    public bool Visible => silhouette && silhouette.gameObject.activeSelf;
    void Awake(){
        // The outline is symmetric in x and ordered around the shape in the XZ plane, with the
        // nose at positive z.
        Vector2[] points={new(0,4.8f),new(.65f,1.2f),new(4.2f,-1.1f),new(4.2f,-1.8f),new(.75f,-1.2f),new(.55f,-3.1f),
            new(1.75f,-4f),new(1.75f,-4.4f),new(0,-3.8f),new(-1.75f,-4.4f),new(-1.75f,-4f),new(-.55f,-3.1f),
            new(-.75f,-1.2f),new(-4.2f,-1.8f),new(-4.2f,-1.1f),new(-.65f,1.2f)};
        var vertices=new Vector3[points.Length+1];var triangles=new int[points.Length*3];
        // Vertex 0 stays at the origin as a fan centre. Each triangle joins it to two neighbouring
        // outline points, and for i=15 the modulo wraps back to vertex 1 to close the shape.
        for(int i=0;i<points.Length;i++){vertices[i+1]=new Vector3(points[i].x,0,points[i].y);triangles[i*3]=0;triangles[i*3+1]=i+1;triangles[i*3+2]=(i+1)%points.Length+1;}
        // Passing true to UploadMeshData frees the CPU-side copy, so the mesh can no longer be
        // read or edited from script afterwards.
        mesh=new Mesh{name="Low flight silhouette"};mesh.vertices=vertices;mesh.triangles=triangles;mesh.RecalculateBounds();mesh.UploadMeshData(true);
        material=new Material(Resources.Load<Shader>("RivunoxFlightShadow"));
        var shadowObject=new GameObject("Low flight water shadow");silhouette=shadowObject.transform;silhouette.SetParent(transform,false);
        shadowObject.AddComponent<MeshFilter>().sharedMesh=mesh;var renderer=shadowObject.AddComponent<MeshRenderer>();renderer.sharedMaterial=material;
        renderer.shadowCastingMode=ShadowCastingMode.Off;renderer.receiveShadows=false;
    }
    public void Render(Vector3 position,bool visible,bool mobile){
        // The shadow shows only when the caller asks for it and RiverRoute.Height at the
        // aircraft's x,z is below .05.
        visible&=RiverRoute.Height(position.x,position.z)<.05f;
        silhouette.gameObject.SetActive(visible);
        if(!visible)return;
        // A fixed height and a +.8/−.8 offset place the shadow off to one side. Identity rotation
        // means it does not turn with the aircraft or its parent.
        silhouette.position=new Vector3(position.x+.8f,.2f,position.z-.8f);silhouette.rotation=Quaternion.identity;
        // The shadow is full size on mobile and .72 otherwise.
        silhouette.localScale=Vector3.one*(mobile?1f:.72f);
    }
    void OnDestroy(){if(mesh)Destroy(mesh);if(material)Destroy(material);}
}
}
