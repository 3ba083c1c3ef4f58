/*
 * Holds the river flight game's shared data and helpers: region palettes, the procedural river
 * course and terrain height, screen layout, segment-versus-box hit timing, a fixed-step clock,
 * small idle-motion behaviours and projectile visuals. RiverRoute keeps static state. Configure
 * sets a level, which turns on streaming: Center, Width, Noise, Island and Height then pass z
 * through Locate, which treats the course as a chain of level segments. Setting Profile clears the
 * level and falls back to one fixed layout. RiverProjectileVisual shares its lathe-built meshes
 * across instances and counts them, so the last destroyed instance frees those meshes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiverStrike
{
    public enum RiverWeather
    {
        Clear,
        Rain,
        Snow
    }

    public enum FlightState
    {
        Ready,
        Flying,
        Paused,
        Lost,
        Complete,
        Menu
    }

    /// <summary>
    /// Holds an immutable set of colours and climate weights for one region. In the All table, the
    /// first two strings are a Turkish and an English form of the region's name.
    /// </summary>
    public sealed class RiverRegion
    {
        public readonly string tr;
        public readonly string en;
        public readonly Color grass;
        public readonly Color sand;
        public readonly Color rock;
        public readonly Color water;
        public readonly Color shallows;
        public readonly Color leaves;
        public readonly Color sky;
        public readonly Color sun;
        public readonly float snow;
        public readonly float dry;
        public readonly float wet;
        public readonly RiverWeather weather;

        /// <summary>
        /// Colours arrive as bare six-digit hex. The snow, dry and wet weights default to 0, and
        /// weather defaults to Clear.
        /// </summary>
        public RiverRegion(string tr, string en, string grass, string sand, string rock,
                           string water, string shallows, string leaves, string sky,
                           string sun, float snow = 0f, float dry = 0f, float wet = 0f,
                           RiverWeather weather = RiverWeather.Clear)
        {
            this.tr = tr; this.en = en; this.grass = C(grass); this.sand = C(sand);
            this.rock = C(rock); this.water = C(water); this.shallows = C(shallows);
            this.leaves = C(leaves); this.sky = C(sky); this.sun = C(sun);
            this.snow = snow; this.dry = dry; this.wet = wet; this.weather = weather;
        }

        /// <summary>
        /// Prepends '#' because the table stores hex without it, and TryParseHtmlString expects the
        /// prefix.
        /// </summary>
        private static Color C(string hex) { Color c; ColorUtility.TryParseHtmlString("#" + hex, out c); return c; }
        /// <summary>
        /// Holds ten regions in fixed order. Omitted trailing arguments keep their defaults. For
        /// example, Amber Valley passes snow 0 and dry .35, which leaves wet at 0 and weather at
        /// Clear.
        /// </summary>
        public static readonly RiverRegion[] All = new[]
        {
            new RiverRegion("Zümrüt Orman","Emerald Forest","B4D8AA","E2D2A2","BDC4B1","123F42","498C72","659D4C","9AB9B0","FFF0CF"),
            new RiverRegion("Kehribar Vadisi","Amber Valley","D8B570","EAC384","AC8D79","234554","6C9791","CD762D","C7B9AB","FFE0B0",0f,.35f),
            new RiverRegion("Yağmur Deltası","Rain Delta","80A78D","B1AF8C","8D9DA6","1B364C","497880","447866","879EAD","D6E6F5",0f,0f,1f,RiverWeather.Rain),
            new RiverRegion("Kızıl Kanyon","Red Canyon","C99D71","E9AA6A","C36E4C","214D54","67A49A","BBA366","C9A28D","FFD9AC",0f,.9f),
            new RiverRegion("Kum Sınırı","Dune Frontier","E4C685","F1D59B","CFB98C","2C7375","78B5A0","BCA974","C2CDD0","FFF1D7",0f,1f),
            new RiverRegion("Sisli Bataklık","Mist Marsh","A3AF83","A5A18B","94998D","253E42","627D72","728868","A8B8B1","E3EADA",0f,0f,.7f),
            new RiverRegion("Kar Ormanı","Snow Forest","B3C6D0","E8EDF1","AEBECD","1D425F","6395AB","98AEB9","B5C8DC","E3F1FF",.9f,0f,0f,RiverWeather.Snow),
            new RiverRegion("Buz Boğazı","Frozen Gorge","B1C5D9","E3F4F7","A6CDE1","193951","7BBCCD","B8D5DF","9DBACC","DAF3FF",1f,0f,0f,RiverWeather.Snow),
            new RiverRegion("Bazalt Kıyısı","Basalt Coast","7E8177","818587","655D5C","233F49","537B80","837665","AE9691","FFC6A1",0f,.8f),
            new RiverRegion("Şafak Adaları","Dawn Archipelago","B9CB9B","F0D3B3","BAB0A9","255D6F","81B9B0","85AC70","C9BACD","FFD3BC")
        };
    }

    /// <summary>Three deterministic winding routes with bends, shoals and decorative islands.</summary>
    public static class RiverRoute
    {
        public const float Length = 1900f;
        /// <summary>
        /// Gives the segment end z for each profile, picked by (level-1)%3. The bridge sits 90
        /// units before the end.
        /// </summary>
        private static readonly float[] Ends = {840f, 930f, 1020f};
        /// <summary>
        /// These are the end distances that FromLegacyZ maps from.
        /// </summary>
        private static readonly float[] LegacyEnds = {1190f, 1525f, 1800f};
        /// <summary>
        /// Lists island z positions for each profile in LegacyEnds coordinates. Island remaps them
        /// through FromLegacyZ.
        /// </summary>
        private static readonly float[][] Islands =
        {
            new[]{370f}, new[]{370f, 850f}, new[]{550f, 1100f}
        };
        /// <summary>
        /// When level is 0, the route is in fixed single-layout mode. When it is above 0, the route
        /// streams a chain of segments.
        /// </summary>
        private static int profile;
        private static int level;
        /// <summary>
        /// The setter also zeroes level, so assigning Profile turns streaming off. Configure sets
        /// both fields without clearing either.
        /// </summary>
        public static int Profile { get { return profile; } set { profile = value; level = 0; } }
        public static bool Streaming { get { return level > 0; } }

        /// <summary>
        /// Clamps the level to 1..100 and cycles profile through 0, 1, 2. For example, level 5
        /// gives profile 1.
        /// </summary>
        public static void Configure(int campaignLevel)
        {
            level = Mathf.Clamp(campaignLevel, 1, 100);
            profile = (level - 1) % 3;
        }
        /// <summary>
        /// Expects campaignLevel of at least 1. Ends repeat every three levels, so level 4 gives
        /// 840, the same as level 1.
        /// </summary>
        public static float EndFor(int campaignLevel) { return Ends[(campaignLevel - 1) % 3]; }
        public static float LegacyEndFor(int campaignLevel) { return LegacyEnds[(campaignLevel - 1) % 3]; }
        /// <summary>
        /// Maps z piecewise. From 40 up to the old bridge it scales linearly; past that it keeps
        /// the same offset beyond the new bridge. Example for level 1: oldBridge 1100, newBridge
        /// 750, so z 370 becomes 40 + 330*710/1060 ≈ 261.
        /// </summary>
        public static float FromLegacyZ(float z, int campaignLevel)
        {
            float oldBridge = LegacyEndFor(campaignLevel) - 90f;
            float newBridge = EndFor(campaignLevel) - 90f;
            return z <= oldBridge ? 40f + (z - 40f) * (newBridge - 40f) / (oldBridge - 40f)
                : newBridge + z - oldBridge;
        }
        /// <summary>
        /// Segments overlap at z 40, so each spans 40..end. Past the end, z drops by end-40 and the
        /// seed moves to the next level, wrapping 100 to 1. Below 40 it steps back. Example: level
        /// 1 (end 840) and z 900 give z 100 with seed 2 and end 930.
        /// </summary>
        private static void Locate(ref float z, out int seed, out float end)
        {
            seed = level; end = EndFor(seed);
            while (z >= end) { z -= end - 40f; seed = seed == 100 ? 1 : seed + 1; end = EndFor(seed); }
            while (z < 40f) { seed = seed == 1 ? 100 : seed - 1; end = EndFor(seed); z += end - 40f; }
        }
        /// <summary>
        /// Returns 0 at z 40 and at the end, rising to 1 over 210 units from each side. At z 145
        /// the clamped ratio is .5, giving .5. Values that are multiplied by this match at every
        /// segment joint.
        /// </summary>
        private static float Envelope(float z, float end)
        {
            return Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((z - 40f) / 210f)) *
                   Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((end - z) / 210f));
        }
        /// <summary>
        /// Sums two sines whose frequency and phase depend on the seed. The amplitude reaches up to
        /// 25 mid-segment and falls to 0 at the joints, so neighbouring segments meet at x 0.
        /// </summary>
        private static float FlowCenter(float z, int seed, float end)
        {
            return Envelope(z, end) * (17f * Mathf.Sin((z - 40f) * (.0055f + seed%7*.00023f) + seed*.61f) +
                8f * Mathf.Sin(z * .015f + seed * 1.37f));
        }
        /// <summary>
        /// Gives 1.2 for seed 3 or lower, falls to 1.0 at seed 10, then falls to .92 at seed 40 and
        /// stays there.
        /// </summary>
        private static float LevelWidthScale(int seed) { return 1f + .2f*(1f-Mathf.InverseLerp(3f,10f,seed)) - .08f*Mathf.InverseLerp(10f,40f,seed); }
        /// <summary>
        /// Blends toward the next level's scale over the last 210 units. As a result, the end of
        /// one segment and the start of the next both use the next seed's scale.
        /// </summary>
        private static float WidthScale(float z, int seed, float end)
        { return Mathf.Lerp(LevelWidthScale(seed), LevelWidthScale(seed==100?1:seed+1), Mathf.SmoothStep(0f,1f,Mathf.InverseLerp(end - 210f, end, z))); }
        /// <summary>
        /// Width is half-width, because callers compare it with |x-center|. At the joints it is 32
        /// times the scale. Inside a segment it is about 29 minus (seed%4)*.65, plus or minus 3.
        /// </summary>
        private static float FlowWidth(float z, int seed, float end)
        {
            return Mathf.Lerp(32f, 29f - seed%4*.65f + 3f*Mathf.Sin(z*.013f + seed*.73f), Envelope(z, end)) * WidthScale(z, seed, end);
        }
        /// <summary>
        /// Uses Profile rather than level, with the index clamped. Profile 0 gives 750.
        /// </summary>
        public static float BridgeZ { get { return Ends[Mathf.Clamp(Profile, 0, 2)] - 90f; } }

        public static float Center(float z)
        {
            if (level > 0) { int seed; float end; Locate(ref z, out seed, out end); return FlowCenter(z, seed, end); }
            return 19f*Mathf.Sin(z*.0065f + Profile*.6f) + 9f*Mathf.Sin(z*.017f + .7f + Profile);
        }
        /// <summary>
        /// In fixed mode, a Gaussian dip narrows the river by up to 5 units around z 1150, with a
        /// spread of 150.
        /// </summary>
        public static float Width(float z)
        {
            if (level > 0) { int seed; float end; Locate(ref z, out seed, out end); return FlowWidth(z, seed, end); }
            return 27f - Profile*1.5f + 4f*Mathf.Sin(z*.012f) + 1.7f*Mathf.Sin(z*.065f) + .8f*Mathf.Sin(z*.137f) -
                   5f*Mathf.Exp(-Mathf.Pow((z-1150f)/150f,2));
        }
        public static float Noise(float x, float z)
        {
            if (level > 0) { int seed; float end; Locate(ref z, out seed, out end); return FlowNoise(x, z, seed, end); }
            return Mathf.PerlinNoise(x*.029f+147f, z*.029f+53f);
        }
        /// <summary>
        /// At the joints the envelope is 0, so the noise depends only on x and continues across
        /// segments.
        /// </summary>
        private static float FlowNoise(float x, float z, int seed, float end)
        { return Mathf.Lerp(Mathf.PerlinNoise(x*.029f+147f, 53f), Mathf.PerlinNoise(x*.029f+147f, z*.029f+seed), Envelope(z,end)); }
        /// <summary>
        /// Returns the highest island score at this point, or -9 when there is none. A score above
        /// 0 means the point is inside an island's ellipse.
        /// </summary>
        public static float Island(float x, float z)
        {
            float best = -9f;
            if (level > 0)
            {
                int seed; float end; Locate(ref z, out seed, out end);
                // Seeds 1 and 2 get one island. Other seeds get two, or three when the seed is
                // odd; for example, seed 5 gets three.
                int count = seed <= 2 ? 1 : 2 + (seed % 2);
                for (int k = 0; k < count; k++)
                {
                    // Islands are spaced evenly between 330 and end-300, then shifted by
                    // (seed%5-2)*13, which ranges from -26 to +26.
                    float iz = Mathf.Lerp(330f, end - 300f, (k+1f)/(count+1)) + (seed%5-2)*13;
                    // The across-river radius shrinks on wider levels: a scale of 1.2 multiplies
                    // it by .88. The along-river half-length is 34 to 44.
                    float u = (x-FlowCenter(iz,seed,end))/((7.2f+seed%3*.35f)*(1f-.6f*Mathf.Max(0f,LevelWidthScale(seed)-1f))), v=(z-iz)/(34+seed%11);
                    // The score is 6.8 at the centre and -1.2 on the ellipse edge, plus up to .6
                    // of noise.
                    best = Mathf.Max(best, (1f-u*u-v*v)*8f - 1.2f + FlowNoise(x, z, seed, end)*.6f);
                }
                return best;
            }
            int layout = Mathf.Clamp(Profile, 0, 2);
            foreach (float legacyZ in Islands[layout])
            {
                // In fixed mode the layout index plus 1 serves as the campaign level, so that
                // FromLegacyZ uses that layout's end distances.
                float iz = FromLegacyZ(legacyZ, layout + 1);
                float u = (x - Center(iz)) / 8.2f, v = (z - iz) / 43f, d = 1 - u*u - v*v;
                best = Mathf.Max(best, d*8f - 1.2f + Noise(x, z)*.6f);
            }
            return best;
        }

        public static float Height(float x, float z)
        {
            // dx is the distance beyond the bank, so it is negative inside the channel.
            float dx = Mathf.Abs(x - Center(z)) - Width(z), n = Noise(x, z);
            // low is z remapped into the local segment. In streaming mode it is scaled by the
            // envelope, so at the joints it is 0 and bump and wide depend only on x, matching
            // across segments.
            float low = z, bump = Mathf.PerlinNoise(x*.11f+37f,low*.11f+9f);
            if (level > 0)
            {
                int seed; float end; Locate(ref low, out seed, out end);
                low *= Envelope(low, end);
                bump = Mathf.PerlinNoise(x*.11f+37f, low*.11f+9f);
            }
            // A deep central basin is surrounded by wide, fully land-filled banks.
            float bottom = dx*.25f + (n-.5f)*1.4f;
            // Rises from 0 at dx 13 to 1 at dx 56.
            float bank = Mathf.SmoothStep(0, 1, Mathf.Max(0, dx-13)/43f);
            // The sine is squared, so this ranges from 5 to about 35.
            float wide = 5f + 21f*n + 9f * Mathf.Sin(low*.027f + x*.061f) * Mathf.Sin(low*.027f + x*.061f);
            // Unity's SmoothStep clamps its input, so this is 0 up to dx 7 and 2.5 from dx 14.
            float cliff = Mathf.SmoothStep(0, 1, (dx-7)/7)*2.5f;
            float h = bottom + bank*wide + cliff;
            // Inside the channel only the bed counts, floored at -4. For example, dx -20 with n .5
            // gives a bed of -5, which becomes -4.
            if (dx < 0) h = Mathf.Max(-4f, bottom);
            else h += bump * .9f * bank;
            // An island replaces the terrain wherever its score is higher.
            return Mathf.Max(h, Island(x, z));
        }
        /// <summary>
        /// A point is safe only when it lies inside the half-width by the margin and away from
        /// every island's edge.
        /// </summary>
        public static bool Safe(float x, float z, float margin = 1.3f)
        { return Mathf.Abs(x - Center(z)) < Width(z)-margin && Island(x,z) < -.1f; }
        /// <summary>
        /// A fraction of -1 or 1 reaches either bank. The height is fixed at 7.
        /// </summary>
        public static Vector3 Point(float z, float fraction = 0)
        { return new Vector3(Center(z)+Width(z)*fraction, 7f, z); }
    }

    public static class RiverScreenLayout
    {
        public static bool Wide(Rect safe) { return safe.width > safe.height; }
        /// <summary>
        /// The safe rect arrives bottom-origin; screenHeight-safe.yMax converts it to top-origin.
        /// Design sizes are 720x420 landscape and 420x700 portrait. For example, a 1080x1920
        /// portrait area gives scale min(2.571, 2.743) = 2.571, x 0, width 420 and height about
        /// 747.
        /// </summary>
        public static Rect Flight(Rect safe, float screenHeight, out float scale)
        {
            bool wide = Wide(safe);
            scale = Mathf.Max(.01f, wide ? Mathf.Min(safe.width/720f, safe.height/420f) : Mathf.Min(safe.width/420f,safe.height/700f));
            float width = wide ? safe.width / scale : 420f;
            return new Rect(safe.x + (safe.width-width*scale)*.5f, screenHeight-safe.yMax, width, safe.height/scale);
        }
        public static Rect Menu(Rect safe, float screenHeight, out float scale)
        {
            // The menu is always 420 units wide and centred. Only the height reference changes
            // with orientation.
            scale = Mathf.Max(.01f, Mathf.Min(safe.width/420f, safe.height/(Wide(safe)?420f:700f)));
            return new Rect(safe.x + (safe.width-420f*scale)*.5f, screenHeight-safe.yMax, 420f, safe.height/scale);
        }
        public static float CameraAspect(float aspect) { return Mathf.Clamp(aspect, .3f, .75f); }
        /// <summary>
        /// Aspect is clamped to .3..75, so the size runs from about 69.3 to about 173. An aspect of
        /// .5 gives 104.
        /// </summary>
        public static float CameraSize(float aspect) { return 52f / CameraAspect(aspect); }
    }

    public static class RiverShotRules
    {
        /// <summary>
        /// from and to are relative to the box centre, and extent holds the half-sizes. The result
        /// is the fraction along the segment of first contact: 0 if the segment starts inside the
        /// box, infinity if it misses.
        /// </summary>
        public static float HitTime(Vector2 from, Vector2 to, Vector2 extent)
        {
            float enter = 0, exit = 1; Vector2 delta = to - from;
            if (!Slab(from.x, delta.x, extent.x, ref enter, ref exit) ||
                !Slab(from.y, delta.y, extent.y, ref enter, ref exit)) return float.PositiveInfinity;
            return enter;
        }
        private static bool Slab(float start, float delta, float extent, ref float enter, ref float exit)
        {
            // When the motion is parallel to this axis, it hits only if the start already lies
            // within the slab.
            if (Mathf.Abs(delta) < 1e-6f) return Mathf.Abs(start) <= extent;
            float a = (-extent - start)/delta, b = (extent-start)/delta;
            // Narrows the shared entry and exit interval. Example: from (-5,0) to (5,0) with
            // extent (1,1) gives an x interval of .4 to .6, and y passes, so the hit time is .4.
            enter = Mathf.Max(enter, Mathf.Min(a,b)); exit = Mathf.Min(exit, Mathf.Max(a,b));
            return enter <= exit;
        }
    }

    /// <summary>Runs fixed simulation steps and keeps the leftover time.</summary>
    public sealed class RiverSimulationClock
    {
        public const double Step = 1d / 60d;
        private double accumulator;
        /// <summary>
        /// Is time carried to the next Advance, always under one step. It is clamped because the
        /// tolerance below can leave the accumulator just under 0.
        /// </summary>
        public float Remainder { get { return (float)System.Math.Max(0, accumulator); } }
        public void Reset() { accumulator = 0; }
        public bool Advance(double elapsed, System.Action<float> simulate)
        {
            // A NaN, infinite or over-.25 s frame discards any carried time, runs no steps and
            // returns false. Negative elapsed adds nothing.
            if (double.IsNaN(elapsed) || double.IsInfinity(elapsed) || elapsed > .25d) { Reset(); return false; }
            accumulator += System.Math.Max(0, elapsed);
            // The tolerance stops rounding from losing a step. Elapsed 1/30 runs two steps.
            while (accumulator + 1e-8 >= Step)
            {
                accumulator -= Step;
                simulate((float)Step);
            }
            return true;
        }
    }

    /// <summary>
    /// Configure must run after the object is placed, because it captures the current local
    /// position as the centre of the sway.
    /// </summary>
    public sealed class RiverWildlifeMotion : MonoBehaviour
    {
        private Vector3 origin; private float amplitude, phase;
        public void Configure(float sway, float seed)
        { origin = transform.localPosition; amplitude = sway; phase = seed; }
        private void Update()
        {
            transform.localPosition = origin + new Vector3(
                Mathf.Sin(Time.time*.6f + phase)*amplitude,
                Mathf.Sin(Time.time*1.2f + phase)*.08f,
                Mathf.Cos(Time.time*.45f + phase)*1.5f);
        }
    }

    /// <summary>
    /// Slowly sways a group around its configured position and yaws it by up to 9 degrees in step
    /// with the z sway.
    /// </summary>
    public sealed class RiverFishSchoolMotion : MonoBehaviour
    {
        private Vector3 origin; private float phase;
        public void Configure(float seed) { origin = transform.localPosition; phase = seed; }
        private void Update()
        {
            float t = Time.time;
            transform.localPosition = origin + new Vector3(Mathf.Sin(t*.23f+phase)*1.8f,
                0f, Mathf.Sin(t*.19f+phase)*5.5f);
            transform.localRotation = Quaternion.Euler(0f, Mathf.Sin(t*.19f+phase)*9f, 0f);
        }
    }

    /// <summary>
    /// Wiggles around the captured position and yaws relative to the captured heading, so the
    /// original facing is kept.
    /// </summary>
    public sealed class RiverFishMotion : MonoBehaviour
    {
        private Vector3 origin; private Quaternion heading; private float phase;
        public void Configure(float seed) { origin = transform.localPosition; heading = transform.localRotation; phase = seed;}
        private void Update()
        {
            float a = Time.time*3.2f + phase;
            transform.localPosition = origin + new Vector3(Mathf.Sin(a)*.28f, 0f, Mathf.Cos(a*.7f)*.18f);
            transform.localRotation = heading * Quaternion.Euler(0f, Mathf.Sin(a)*13f, 0f);
        }
    }

    public sealed class RiverProjectileVisual : MonoBehaviour
    {
        /// <summary>
        /// These meshes are shared by all instances, built lazily, and freed when the registered
        /// count reaches 0.
        /// </summary>
        private static Mesh roundMesh;
        private static Mesh shellMesh;
        private static int instances;
        private bool registered;
        private MeshRenderer body;
        private LineRenderer smoke;
        private Material smokeMaterial;
        private readonly Material[] materials = new Material[3];

        /// <summary>
        /// Only objects made here set registered and raise the count, so the component added some
        /// other way never frees the shared meshes.
        /// </summary>
        public static Transform Create(Transform parent, bool shell = false)
        {
            var created = new GameObject(shell ? "Bridge artillery shell" : "Pooled tracer");
            created.transform.SetParent(parent, false);
            var visual = created.AddComponent<RiverProjectileVisual>();
            visual.registered = true; instances++;
            if (!roundMesh) roundMesh = BuildMesh(false);
            if (shell && !shellMesh) shellMesh = BuildMesh(true);
            created.AddComponent<MeshFilter>().sharedMesh = shell ? shellMesh : roundMesh;
            visual.body = created.AddComponent<MeshRenderer>();
            visual.body.shadowCastingMode = ShadowCastingMode.Off;
            visual.body.receiveShadows = false;
            if (shell) visual.CreateSmoke();
            return created.transform;
        }
        /// <summary>
        /// The array order matches the submeshes: 0 body, 1 nose, 2 rear.
        /// </summary>
        public void Configure(Material casing, Material nose, Material trace)
        {
            materials[0] = casing;
            materials[1] = nose;
            materials[2] = trace;
            body.sharedMaterials = materials;
        }
        private void CreateSmoke()
        {
            var trail = new GameObject("Short shell smoke");
            trail.transform.SetParent(transform, false);
            smoke = trail.AddComponent<LineRenderer>();
            smoke.useWorldSpace = true;
            smoke.positionCount = 0;
            smoke.shadowCastingMode = ShadowCastingMode.Off;
            smoke.receiveShadows = false;
            smoke.numCapVertices = 2;
            // Loads the shader by name from Resources. Each shell gets its own material, which
            // OnDestroy destroys.
            smokeMaterial = new Material(Resources.Load<Shader>("CydetoProjectileSmoke"));
            smokeMaterial.name = "Shell smoke";
            smokeMaterial.SetColor("_Color", Color.white);
            smoke.sharedMaterial = smokeMaterial;
            smoke.startColor = new Color(.65f,.66f,.61f,.42f);
            smoke.endColor = new Color(.65f,.66f,.61f,0f);
            smoke.startWidth=.22f; smoke.endWidth=.8f;
        }
        /// <summary>
        /// Follows a straight line plus an arc that peaks 12 units up at u .5.
        /// </summary>
        public static Vector3 ShellPosition(Vector3 from, Vector3 target, float u)
        { return Vector3.Lerp(from,target,u) + Vector3.up * Mathf.Sin(u*Mathf.PI)*12f; }
        /// <summary>
        /// This is the derivative of ShellPosition with respect to u: the arc term becomes
        /// 12π·cos(uπ).
        /// </summary>
        public static Vector3 ShellDirection(Vector3 from,Vector3 target,float u)
        { return target - from + Vector3.up*(Mathf.PI*12f)*Mathf.Cos(u*Mathf.PI); }
        // The local +Y axis is the visual's long axis.
        public void PlaceShell(Vector3 from, Vector3 target, float age, float duration)
        {
            // Valid only on visuals created with shell true, since smoke exists only for those.
            float u = Mathf.Clamp01(age/duration);
            transform.position = ShellPosition(from,target,u);
            transform.rotation = Quaternion.FromToRotation(Vector3.up, ShellDirection(from,target,u).normalized);
            smoke.positionCount = 9;
            for (int i=0;i<9;++i)
            {
                // Sets nine trail points, each .018 s older than the one before. The times clamp
                // at launch, so early points bunch at from. Each point is pulled back along the
                // flight direction by .9 of the local y scale.
                float sample = Mathf.Clamp01((age-i*.018f)/duration);
                smoke.SetPosition(i, ShellPosition(from,target,sample) - ShellDirection(from,target,sample).normalized*(transform.localScale.y*.9f));
            }
        }
        private void OnDestroy()
        {
            if (smokeMaterial) Destroy(smokeMaterial);
            // Only the last registered instance frees the shared meshes. Nulling them lets a later
            // Create rebuild them.
            if (!registered || --instances != 0) return;
            if (roundMesh) Destroy(roundMesh); if (shellMesh) Destroy(shellMesh);
            shellMesh = null; roundMesh = null;
        }

        // Separate submeshes for body, nose and rear.
        private static Mesh BuildMesh(bool shell)
        {
            // Profile points are (radius, height). The tracer's rear is a thin spike reaching y
            // -1.85; the shell's rear is a raised band around the body.
            var vertices = new List<Vector3>(); var bodyTriangles = new List<int>(); var nose = new List<int>(); var rear = new List<int>();
            Lathe(vertices, bodyTriangles, new[]{new Vector2(0f,-.85f), new Vector2(.46f,-.85f), new Vector2(.46f,.35f)});
            Lathe(vertices, nose, new[]{new Vector2(.46f,.35f), new Vector2(.34f,.66f), new Vector2(0f,1f)});
            if (shell) Lathe(vertices, rear, new[]{new Vector2(.47f,-.70f),new Vector2(.52f,-.68f),new Vector2(.52f,-.50f),new Vector2(.47f,-.48f)});
            else Lathe(vertices, rear, new[]{new Vector2(0f,-1.85f),new Vector2(.13f,-.82f),new Vector2(0f,-.82f)});
            var mesh = new Mesh { name = shell ? "Pointed cannon shell" : "Pointed tracer round", hideFlags = HideFlags.DontSave };
            mesh.SetVertices(vertices); mesh.subMeshCount = 3;
            mesh.SetTriangles(bodyTriangles, 0); mesh.SetTriangles(nose, 1); mesh.SetTriangles(rear, 2);
            mesh.RecalculateNormals(); mesh.RecalculateBounds(); return mesh;
        }
        /// <summary>
        /// Revolves each profile point around Y into a ring of 10 vertices, then joins neighbouring
        /// rings with two triangles per segment. The modulo closes each ring. A 3-point profile
        /// yields 30 vertices and 40 triangles.
        /// </summary>
        private static void Lathe(List<Vector3> vertices, List<int> triangles, Vector2[] profile)
        {
            const int segments = 10; int start = vertices.Count;
            foreach (var point in profile)
                for (int i = 0; i < segments; ++i)
                {
                    float angle = i*Mathf.PI*2/segments;
                    vertices.Add(new Vector3(Mathf.Cos(angle)*point.x, point.y, Mathf.Sin(angle)*point.x));
                }
            for (int row = 0; row < profile.Length-1; ++row)
                for (int i = 0; i < segments; ++i)
                {
                    int a = start + row*segments + i, b = start + row*segments + (i+1)%segments;
                    int x = a + segments, y = b + segments;
                    triangles.Add(a); triangles.Add(x); triangles.Add(b);
                    triangles.Add(b); triangles.Add(x); triangles.Add(y);
                }
        }
    }
}
