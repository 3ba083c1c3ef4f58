/*
 * Builds engine exhaust plumes for an aircraft. On wake it creates one shared cone mesh and
 * material, then attaches an amber outer cone and a white inner cone at the centre of each child
 * renderer whose name starts with "Exhaust". Render stretches the cones each frame from the
 * throttle, with a slight flicker. It hides them when not flying and leaves them as they are while
 * paused.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace RiverStrike
{
    public sealed class RiverAircraftEffects : MonoBehaviour
    {
        /// <summary>
        /// Four slots hold both layers for up to two nozzles; even indices are amber plumes, odd
        /// indices white cores.
        /// </summary>
        readonly Transform[] flames=new Transform[4];
        Material material; Mesh cone; bool stopped=true; float pulse;
        public int FlameCount{get;private set;} public float ExhaustLength{get;private set;}
        void Awake()
        {
            MeshRenderer[] renderers=GetComponentsInChildren<MeshRenderer>();
            material=new Material(Resources.Load<Shader>("CydetoFlightEffects")){name="Flight feedback shared"}; cone=new Mesh{name="Exhaust cone"};
            // Eight rim vertices on a unit circle at z=0 fan into tip vertex 8 at z=-1, so the
            // cone points along local -Z and its z scale sets its length.
            Vector3[] v=new Vector3[10]; int[] t=new int[24]; for(int i=0;i<8;i++){float a=i*Mathf.PI*.25f;v[i]=new Vector3(Mathf.Cos(a),Mathf.Sin(a),0);t[i*3]=i;t[i*3+1]=(i+1)%8;t[i*3+2]=8;}v[8]=new Vector3(0,0,-1);
            // The tip gets zero alpha so each plume fades toward its end.
            Color[] colors=new Color[10];for(int j=0;j<10;j++)colors[j]=j==8?new Color(1,1,1,0):Color.white;cone.vertices=v;cone.colors=colors;cone.triangles=t;cone.RecalculateBounds();cone.UploadMeshData(true);
            for(int i=0;i<renderers.Length;i++) if(renderers[i].name.StartsWith("Exhaust")&&FlameCount<4)
            {
                Vector3 local=transform.InverseTransformPoint(renderers[i].bounds.center);
                for(int layer=0;layer<2;layer++)
                {
                    var go=new GameObject(layer==0?"Engine amber plume":"Engine white core");go.transform.SetParent(transform,false);go.transform.localPosition=local;
                    go.AddComponent<MeshFilter>().sharedMesh=cone;var mr=go.AddComponent<MeshRenderer>();mr.sharedMaterial=material;mr.shadowCastingMode=ShadowCastingMode.Off;mr.receiveShadows=false;
                    var block=new MaterialPropertyBlock();block.SetColor("_Color",layer==0?new Color(1,.36f,.055f,.88f):new Color(1,.93f,.63f,.95f));mr.SetPropertyBlock(block);flames[FlameCount++]=go.transform;
                }
            }
            Stop();
        }
        public void Render(bool flying,bool paused,float steer,float throttle,int quality,float dt)
        {
            if(paused) return;
            // Stop runs only on the first non-flying frame after flight.
            if(!flying){if(!stopped)Stop();return;}
            stopped=false;
            // Exhaust is feedback for active thrust; its length follows the throttle continuously.
            pulse+=Mathf.Max(0f,dt)*25f;
            // Throttle -1 gives 1.1, 0 gives 3.15, and +1 gives 5.2; the pulse then scales that by
            // 0.94 to 1.0.
            ExhaustLength=Mathf.Lerp(1.1f,5.2f,Mathf.InverseLerp(-1f,1f,throttle))*(.94f+.06f*Mathf.Sin(pulse));
            float worldScale=transform.lossyScale.z;
            // Dividing by lossyScale.z keeps the length in world units whatever the aircraft's
            // scale, and cores are 68% as long.
            for(int i=0;i<FlameCount;i++){flames[i].gameObject.SetActive(true);bool core=i%2==1;float diameter=core?.14f:.32f;flames[i].localScale=new Vector3(diameter,diameter,ExhaustLength/worldScale*(core?.68f:1f));}
        }
        public void Stop()
        {
            stopped=true;
            ExhaustLength=0;
            foreach(var f in flames)if(f)f.gameObject.SetActive(false);
        }
        void OnDestroy(){if(material)Object.Destroy(material);if(cone)Object.Destroy(cone);}
    }
}
