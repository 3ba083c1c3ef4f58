/*
 * Builds a hot air balloon model from Unity primitives under one new root object that is scaled by
 * 1.75. Create lays out each piece in the root's local space, and Part creates, names, parents,
 * sizes and colours each primitive and removes its collider. The method returns the root, and
 * every piece shares one of the three materials passed in.
 */
using UnityEngine;

namespace RiverStrike {
// Builds the hot air balloon from primitives: amber envelope, crown, cream
// canopy stripes, ropes and a wicker basket.
public static class RiverBalloonVisual {
    static Transform Part(Transform root,string name,PrimitiveType shape,Vector3 position,Vector3 scale,Material material){
        var part=GameObject.CreatePrimitive(shape);part.name=name;part.transform.SetParent(root,false);
        part.transform.localPosition=position;part.transform.localScale=scale;
        // The collider is disabled before the deferred Object.Destroy runs, so it stops taking
        // part in physics for the rest of the current frame.
        var collider=part.GetComponent<Collider>();collider.enabled=false;Object.Destroy(collider);
        part.GetComponent<Renderer>().sharedMaterial=material;return part.transform;
    }
    public static GameObject Create(Transform parent,Vector3 position,Material envelope,Material stripe,Material basket){
        var root=new GameObject("Hot air balloon");root.transform.SetParent(parent,false);root.transform.position=position;
        // This scale multiplies every child offset below. For example, the envelope's local height
        // of 2.05 ends up about 3.59 above the root in the parent's space.
        root.transform.localScale=Vector3.one*1.75f;
        Part(root.transform,"Amber envelope",PrimitiveType.Sphere,new Vector3(0,2.05f,0),new Vector3(3.8f,3.9f,3.6f),envelope);
        // side takes only the values -1 and 1, so each stripe and each rope is mirrored across the
        // x axis.
        for(int side=-1;side<=1;side+=2){
            Part(root.transform,"Cream canopy stripe",PrimitiveType.Sphere,new Vector3(side*1.05f,3.78f,0),new Vector3(.56f,.38f,2.8f),stripe);
            Part(root.transform,"Visible basket rope",PrimitiveType.Cube,new Vector3(side*.55f,.15f,-2.7f),new Vector3(.08f,.08f,2.8f),basket);
        }
        Part(root.transform,"Canopy crown",PrimitiveType.Sphere,new Vector3(0,4.02f,0),new Vector3(.7f,.2f,.7f),stripe);
        Part(root.transform,"Wicker basket",PrimitiveType.Cube,new Vector3(0,-.8f,-4.1f),new Vector3(1.6f,.9f,1.5f),basket);
        Part(root.transform,"Basket rim",PrimitiveType.Cube,new Vector3(0,-.27f,-4.1f),new Vector3(1.75f,.16f,1.65f),stripe);
        return root;
    }
}}
