/*
 * Draws short-lived explosion and muzzle effects from a pool of collider-less cubes, shows a
 * fading blast-radius ring, and plays two sound clips synthesized at startup. Awake prefills the
 * pool with 256 cubes. Muzzle and Burst move cubes from the pool into the live puff list, and
 * Update ages each puff and returns it to the pool when its life runs out. Clear returns
 * everything at once, and Rebase shifts live effects back along z.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RiverStrike
{
    public class RiverEffects : MonoBehaviour
    {
        readonly List<Puff> puffs = new List<Puff>();
        readonly Queue<Transform> pool = new Queue<Transform>();
        Material smoke, flame;
        LineRenderer ring;
        float ringTime;
        public AudioSource sfx;
        AudioClip boom, shot;
        class Puff { public Transform tr; public Vector3 velocity; public float life, max, size; public Material mat; public Color color; }
        public void Clear()
        {
            foreach (var p in puffs) { p.tr.gameObject.SetActive(false); pool.Enqueue(p.tr); }
            puffs.Clear();
            if (ring) ring.gameObject.SetActive(false);
            if (sfx) sfx.Stop();
        }
        /// <summary>
        /// Moves every live puff and ring point back along z by shift, keeping them aligned with a
        /// world moved by the same amount.
        /// </summary>
        public void Rebase(float shift)
        {
            foreach (var p in puffs) p.tr.position -= Vector3.forward * shift;
            if (ring && ring.gameObject.activeSelf)
                for (int i = 0; i < ring.positionCount; i++) ring.SetPosition(i, ring.GetPosition(i) - Vector3.forward * shift);
        }
        Transform Particle()
        {
            // Reuses a pooled cube when one is waiting. Otherwise it makes a new cube under this
            // object with its collider removed, so the pool can grow past its initial 256.
            if (pool.Count > 0) { var q = pool.Dequeue(); q.gameObject.SetActive(true); return q; }
            var g = GameObject.CreatePrimitive(PrimitiveType.Cube); g.transform.SetParent(transform); g.name = "Pooled impact"; Destroy(g.GetComponent<Collider>()); return g.transform;
        }
        public void BlastRing(Vector3 center, Material mat)
        {
            if (!ring)
            {
                var ringObject = new GameObject("Bomb radius"); ringObject.transform.SetParent(transform);
                ring = ringObject.AddComponent<LineRenderer>(); ring.positionCount = 65; ring.startWidth = ring.endWidth = 0.25f;
            }
            ring.gameObject.SetActive(true); ring.sharedMaterial = mat; ringTime = 0.6f;
            // 65 points make 64 segments: index 64 lands on the same angle as index 0 and closes
            // the loop. The 32 by 55 half-axes match RiverContactRules.InBlast. The ring is drawn
            // 5 units below the center and hidden by Update after 0.6 seconds.
            for (int i = 0; i <= 64; i++)
            {
                float angle = i * Mathf.PI * 2 / 64;
                ring.SetPosition(i, center + new Vector3(Mathf.Cos(angle) * 32, -5, Mathf.Sin(angle) * 55));
            }
        }
        void Awake()
        {
            smoke = new Material(Shader.Find("Standard")); smoke.color = new Color(.16f, .18f, .17f);
            flame = new Material(Shader.Find("Standard")); flame.color = new Color(1, .32f, .025f); flame.EnableKeyword("_EMISSION"); flame.SetColor("_EmissionColor", flame.color * 2);
            sfx = gameObject.AddComponent<AudioSource>(); sfx.volume = .25f;
            boom = Sound("Impact", .45f, true); shot = Sound("Cannon", .075f, false);
            var spawned = new List<Transform>();
            // All 256 cubes are created before any is enqueued; enqueuing inside the loop would
            // let Particle dequeue the same cube again each time.
            for (int i = 0; i < 256; i++) spawned.Add(Particle());
            foreach (var particle in spawned) { particle.gameObject.SetActive(false); pool.Enqueue(particle); }
        }
        static AudioClip Sound(string name, float duration, bool noise)
        {
            // Builds a mono 22050 Hz clip from a decaying sine plus noise. The noise is seeded, so
            // each clip comes out the same every run. Example: Impact at 0.45 s gives 9922 samples
            // of an 80 Hz tone with decay rate 9, and Cannon uses an 850 Hz tone decaying at 48.
            int samples = (int)(22050 * duration); var data = new float[samples]; var random = new System.Random(42);
            for (int i = 0; i < samples; i++)
            {
                float time = i / 22050f; float envelope = Mathf.Exp(-time * (noise ? 9 : 48));
                data[i] = (Mathf.Sin(time * (noise ? 80 : 850) * 6.28f) * .5f + (float)(random.NextDouble() * 2 - 1) * (noise ? .5f : .1f)) * envelope;
            }
            var clip = AudioClip.Create(name, samples, 1, 22050, false); clip.SetData(data, 0); return clip;
        }
        public void Warmup(Camera template, Material tracer, Material enemyTracer)
        {
            var root = new GameObject("Effect warmup"); var cameraHost = new GameObject("Warmup camera");
            var warmupCamera = cameraHost.AddComponent<Camera>(); warmupCamera.CopyFrom(template); warmupCamera.enabled = false;
            // The camera is disabled, so it renders only through the explicit Render call below.
            // It sees just layer 30, where the four material cubes sit around (10000, 0, 10000).
            warmupCamera.cullingMask = 1 << 30; Vector3 post = new Vector3(10000, 0, 10000);
            warmupCamera.transform.position = post + new Vector3(0, 2, -6); warmupCamera.transform.LookAt(post);
            warmupCamera.farClipPlane = 20;
            // A RenderTexture needs an antiAliasing of at least 1, so a quality setting of 0 maps
            // to 1.
            var target = new RenderTexture(64, 64, 16) { antiAliasing = QualitySettings.antiAliasing > 0 ? QualitySettings.antiAliasing : 1 };
            warmupCamera.targetTexture = target;
            var materials = new[] { smoke, flame, tracer, enemyTracer };
            for (int i = 0; i < materials.Length; i++)
            {
                var item = GameObject.CreatePrimitive(PrimitiveType.Cube); item.layer = 30;
                item.transform.SetParent(root.transform); item.transform.position = post + new Vector3(i - 1.5f, 0, 0);
                item.GetComponent<Renderer>().sharedMaterial = materials[i];
            }
            warmupCamera.Render(); warmupCamera.targetTexture = null; target.Release(); Object.Destroy(target);
            Object.Destroy(root); Object.Destroy(cameraHost);
        }
        public void Fire() { if (sfx && shot) sfx.PlayOneShot(shot, .22f); }
        public void Muzzle(Vector3 p)
        {
            if (sfx && shot) sfx.PlayOneShot(shot, .45f);
            for (int i = 0; i < 4; i++)
            {
                var particle = Particle(); particle.position = p; particle.localScale = Vector3.one * .3f;
                particle.GetComponent<Renderer>().sharedMaterial = flame;
                puffs.Add(new Puff { tr = particle, velocity = Random.insideUnitSphere * 3, life = 0, max = .12f, size = .5f, mat = flame });
            }
        }
        public void Burst(Vector3 p, bool large = false)
        {
            if (sfx && boom) sfx.PlayOneShot(boom, large ? .85f : .4f);
            // Live puffs are capped at 256 here. Every third puff (i = 0, 3, 6 ...) is smoke, so a
            // large burst gives 10 smoke and 18 flame, and a small one gives 4 and 8.
            for (int i = 0; i < (large ? 28 : 12) && puffs.Count < 256; i++)
            {
                var particle = Particle(); particle.position = p; particle.localScale = Vector3.one * (large ? 1.5f : .6f);
                Material material = i % 3 == 0 ? smoke : flame; particle.GetComponent<Renderer>().sharedMaterial = material;
                puffs.Add(new Puff
                {
                    tr = particle, velocity = new Vector3(Random.Range(-5f, 5f), Random.Range(3f, 9f), Random.Range(-5f, 5f)) * (large ? 1.6f : 1),
                    life = 0, max = Random.Range(.5f, 1.3f), size = Random.Range(.3f, 1.1f) * (large ? 1.7f : 1), mat = material
                });
            }
        }
        void Update()
        {
            if (ring && ring.gameObject.activeSelf) { ringTime -= Time.deltaTime; if (ringTime <= 0) ring.gameObject.SetActive(false); }
            // Walks backward so RemoveAt does not skip the next puff.
            for (int i = puffs.Count - 1; i >= 0; i--)
            {
                var p = puffs[i]; p.life += Time.deltaTime;
                if (p.life > p.max) { p.tr.gameObject.SetActive(false); pool.Enqueue(p.tr); puffs.RemoveAt(i); continue; }
                // Velocity shrinks by a factor of 1 - 1.5 × the frame step, which is about 0.975
                // per frame at 60 fps.
                p.tr.position += p.velocity * Time.deltaTime; p.velocity *= 1 - Time.deltaTime * 1.5f;
                // Scale grows with age and shrinks over the last quarter second: size 1, max 1 and
                // life 0.9 give 1.5 × 0.4 = 0.6.
                p.tr.localScale = Vector3.one * p.size * (.6f + p.life) * Mathf.Min(1, (p.max - p.life) * 4);
            }
        }
        void OnDestroy() { if (smoke) Destroy(smoke); if (flame) Destroy(flame); if (boom) Destroy(boom); if (shot) Destroy(shot); }
    }
}
