// Stand-in for Unity's rendering types. Mesh data, renderer bounds and camera projection are real;
// the rest only holds what the game sets, since no renderer or GPU runs here. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt16, UInt32 }
    public enum AmbientMode { Skybox, Trilight, Flat }
}

namespace UnityEngine {

public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
public enum LightType { Spot, Directional, Point }
public enum ShadowResolution { Low, Medium, High, VeryHigh }
public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
public enum TextAlignment { Left, Center, Right }

public struct CombineInstance { public Mesh mesh; public int subMeshIndex; public Matrix4x4 transform; }

public sealed class Mesh : Object {
    Vector3[] points = new Vector3[0];
    List<int[]> submeshes = new List<int[]> { new int[0] };
    public IndexFormat indexFormat { get; set; }
    public bool isReadable { get; private set; } = true;
    public Bounds bounds { get; set; }
    public Color[] colors { get; set; }
    public Vector2[] uv { get; set; }
    public Vector4[] tangents { get; set; }
    /// <summary>An unreadable mesh gives empty arrays, as Unity does after UploadMeshData(true).</summary>
    public Vector3[] vertices { get => isReadable ? (Vector3[])points.Clone() : new Vector3[0]; set => points = (Vector3[])value.Clone(); }
    public int[] triangles {
        get { var all = new List<int>(); if (isReadable) foreach (var s in submeshes) all.AddRange(s); return all.ToArray(); }
        set { submeshes = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); }
    }
    public int subMeshCount {
        get => submeshes.Count;
        set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (submeshes.Count > value) submeshes.RemoveRange(value, submeshes.Count - value); }
    }
    internal int[] GetTriangles(int submesh) => isReadable ? (int[])submeshes[submesh].Clone() : new int[0];
    public void SetVertices(List<Vector3> list) => points = list.ToArray();
    public void SetTriangles(List<int> list, int submesh) { submeshes[submesh] = list.ToArray(); RecalculateBounds(); }
    /// <summary>No lighting is computed here, so normals are not kept.</summary>
    public void RecalculateNormals() { }
    public void RecalculateBounds() {
        if (points.Length == 0) { bounds = new Bounds(); return; }
        var b = new Bounds(points[0], Vector3.zero);
        foreach (var p in points) b.Encapsulate(p);
        bounds = b;
    }
    public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
    /// <summary>Merges every instance's chosen submesh into one submesh, with its vertices transformed.</summary>
    public void CombineMeshes(CombineInstance[] items) {
        var v = new List<Vector3>(); var t = new List<int>();
        foreach (var item in items) {
            int start = v.Count;
            foreach (var p in item.mesh.vertices) v.Add(item.transform.MultiplyPoint3x4(p));
            foreach (int i in item.mesh.GetTriangles(item.subMeshIndex)) t.Add(start + i);
        }
        points = v.ToArray(); submeshes = new List<int[]> { t.ToArray() }; RecalculateBounds();
    }
}

static class Primitives {
    static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
    static Material defaultMaterial;
    internal static Material DefaultMaterial => defaultMaterial ? defaultMaterial : defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
    internal static void Reset() { meshes.Clear(); defaultMaterial = null; }
    internal static Mesh Get(PrimitiveType type) {
        if (meshes.TryGetValue(type, out var m) && m) return m;
        // Capsule, Cylinder and Plane all get the sphere mesh here, unlike Unity, which has a
        // distinct mesh for each primitive.
        m = type == PrimitiveType.Cube ? Cube() : type == PrimitiveType.Quad ? Quad() : Sphere();
        m.name = type.ToString();
        return meshes[type] = m;
    }
    static Mesh Quad() => new Mesh {
        vertices = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0) },
        triangles = new[] { 0, 3, 1, 3, 0, 2 } };
    static Mesh Cube() {
        // Four vertices a face, so each face keeps its own corners as in Unity's cube.
        var v = new List<Vector3>(); var t = new List<int>();
        Vector3[] normals = { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward };
        foreach (var n in normals) {
            Vector3 a = new Vector3(n.y, n.z, n.x), b = Vector3.Cross(n, a);
            int s = v.Count;
            v.Add((n - a - b) * .5f); v.Add((n + a - b) * .5f); v.Add((n + a + b) * .5f); v.Add((n - a + b) * .5f);
            t.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
        }
        var m = new Mesh(); m.SetVertices(v); m.triangles = t.ToArray(); return m;
    }
    static Mesh Sphere() {
        // A latitude/longitude sphere of radius 0.5.
        const int rings = 10, segments = 16;
        var v = new List<Vector3>(); var t = new List<int>();
        for (int r = 0; r <= rings; r++) for (int s = 0; s <= segments; s++) {
            float lat = Mathf.PI * r / rings, lon = 2f * Mathf.PI * s / segments;
            v.Add(new Vector3(Mathf.Sin(lat) * Mathf.Cos(lon), Mathf.Cos(lat), Mathf.Sin(lat) * Mathf.Sin(lon)) * .5f);
        }
        for (int r = 0; r < rings; r++) for (int s = 0; s < segments; s++) {
            int a = r * (segments + 1) + s, b = a + segments + 1;
            t.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
        }
        var m = new Mesh(); m.SetVertices(v); m.triangles = t.ToArray(); return m;
    }
}

public sealed class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

public class Renderer : Component {
    Material[] materials = new Material[0];
    public bool enabled { get; set; } = true;
    public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    public bool receiveShadows { get; set; } = true;
    public Material sharedMaterial {
        get => materials.Length > 0 ? materials[0] : null;
        set { if (materials.Length == 0) materials = new Material[1]; else materials = (Material[])materials.Clone(); materials[0] = value; }
    }
    public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }
    /// <summary>
    /// Both overloads discard the block, so per-renderer overrides have no effect here, unlike
    /// Unity, which applies them when drawing.
    /// </summary>
    public void SetPropertyBlock(MaterialPropertyBlock block) { }
    public void SetPropertyBlock(MaterialPropertyBlock block, int materialIndex) { }
    /// <summary>World-space bounds: the mesh bounds taken through the transform.</summary>
    public virtual Bounds bounds {
        get {
            Bounds local = LocalBounds();
            var m = transform.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++) {
                var e = local.extents;
                b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }
    }
    internal virtual Bounds LocalBounds() {
        var text = GetComponent<TextMesh>();
        // A TextMesh box is estimated from character count, character size and font size, not
        // measured from glyphs as Unity does.
        if (text != null) return new Bounds(Vector3.zero, new Vector3((text.text ?? "").Length * text.characterSize * text.fontSize * .05f, text.characterSize * text.fontSize * .1f, 0f));
        var filter = GetComponent<MeshFilter>();
        return filter != null && filter.sharedMesh ? filter.sharedMesh.bounds : new Bounds();
    }
    internal override void AfterClone() => materials = (Material[])materials.Clone();
}
public sealed class MeshRenderer : Renderer { }

public sealed class LineRenderer : Renderer {
    Vector3[] positions = new Vector3[0];
    public bool useWorldSpace { get; set; } = true;
    public float startWidth { get; set; } = 1f;
    public float endWidth { get; set; } = 1f;
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
    public int numCapVertices { get; set; }
    public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
    public void SetPosition(int index, Vector3 p) => positions[index] = p;
    public Vector3 GetPosition(int index) => positions[index];
    public void SetPositions(Vector3[] list) { for (int i = 0; i < list.Length && i < positions.Length; i++) positions[i] = list[i]; }
    internal override void AfterClone() { base.AfterClone(); positions = (Vector3[])positions.Clone(); }
}

/// <summary>
/// Find gives a new Shader for "Standard" and null for every other name, unlike Unity, which finds
/// any shader included in the build.
/// </summary>
public class Shader : Object {
    /// <summary>The engine's built-in shader; the game's own shaders come from Resources.</summary>
    public static Shader Find(string name) => name == "Standard" ? new Shader { name = name } : null;
}

public class Material : Object {
    readonly Dictionary<string, Color> colorValues = new Dictionary<string, Color>();
    readonly Dictionary<string, float> floatValues = new Dictionary<string, float>();
    public Shader shader { get; }
    public Material(Shader shader) {
        this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
        colorValues["_Color"] = Color.white;
    }
    public Material(Material source) {
        shader = source.shader; name = source.name;
        colorValues = new Dictionary<string, Color>(source.colorValues); floatValues = new Dictionary<string, float>(source.floatValues);
    }
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public bool HasProperty(string property) => colorValues.ContainsKey(property) || floatValues.ContainsKey(property);
    public void SetColor(string property, Color value) => colorValues[property] = value;
    public Color GetColor(string property) => colorValues.TryGetValue(property, out var c) ? c : new Color(0, 0, 0, 0);
    public void SetFloat(string property, float value) => floatValues[property] = value;
    public float GetFloat(string property) => floatValues.TryGetValue(property, out var f) ? f : 0f;
    /// <summary>
    /// Keywords are not recorded, unlike Unity, which turns the keyword on for this material.
    /// </summary>
    public void EnableKeyword(string keyword) { }
}

/// <summary>
/// Every setter discards its value and Clear has nothing to clear, unlike Unity, whose block stores
/// the values.
/// </summary>
public sealed class MaterialPropertyBlock {
    public void Clear() { }
    public void SetFloat(string property, float value) { }
    public void SetColor(string property, Color value) { }
}

public class Texture : Object { }
public sealed class Texture2D : Texture {
    static Texture2D white;
    public static Texture2D whiteTexture => white ? white : white = new Texture2D(4, 4);
    /// <summary>
    /// The size is ignored and SetPixel and Apply do nothing, so no pixel data is kept, unlike
    /// Unity.
    /// </summary>
    public Texture2D(int width, int height) { }
    public void SetPixel(int x, int y, Color color) { }
    public void Apply() { }
}
public sealed class RenderTexture : Texture {
    public int antiAliasing { get; set; } = 1;
    /// <summary>
    /// Width, height and depth are ignored, unlike Unity, which sizes the texture from them.
    /// </summary>
    public RenderTexture(int width, int height, int depth) { }
    public void Release() { }
}
public sealed class Font : Object { public Material material { get; } = new Material(Shader.Find("Standard")) { name = "Font Material" }; }
public sealed class TextAsset : Object { public string text { get; } public TextAsset(string text) { this.text = text; } }

public sealed class TextMesh : Component {
    public string text { get; set; } = "";
    public Font font { get; set; }
    public TextAnchor anchor { get; set; }
    public TextAlignment alignment { get; set; }
    public int fontSize { get; set; } = 13;
    public float characterSize { get; set; } = 1f;
    public Color color { get; set; } = Color.white;
}

public sealed class Camera : Behaviour {
    public float fieldOfView { get; set; } = 60f;
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public float farClipPlane { get; set; } = 1000f;
    public int cullingMask { get; set; } = -1;
    public Color backgroundColor { get; set; }
    public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
    public RenderTexture targetTexture { get; set; }
    public float aspect => Screen.width * rect.width / (Screen.height * rect.height);
    /// <summary>Viewport x and y run 0..1 across the camera's rect; z is the depth in front of it.</summary>
    public Vector3 WorldToViewportPoint(Vector3 world) {
        Vector3 v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
        float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad) * v.z;
        if (halfHeight == 0f) halfHeight = 1e-6f;
        return new Vector3(.5f + v.x / (halfHeight * aspect) * .5f, .5f + v.y / halfHeight * .5f, v.z);
    }
    public Vector3 WorldToScreenPoint(Vector3 world) {
        Vector3 v = WorldToViewportPoint(world);
        return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
    }
    public void CopyFrom(Camera other) {
        fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
        farClipPlane = other.farClipPlane; cullingMask = other.cullingMask;
        backgroundColor = other.backgroundColor; rect = other.rect;
        transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
    }
    /// <summary>
    /// Nothing is drawn, unlike Unity, which renders the view into targetTexture or the screen.
    /// </summary>
    public void Render() { }
}

public sealed class Light : Behaviour {
    public LightType type { get; set; } = LightType.Point;
    public Color color { get; set; } = Color.white;
    public float intensity { get; set; } = 1f;
}

public struct LOD {
    public float screenRelativeTransitionHeight; public Renderer[] renderers;
    public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; }
}
public sealed class LODGroup : Component {
    LOD[] lods = new LOD[0];
    public void SetLODs(LOD[] value) => lods = (LOD[])value.Clone();
    public LOD[] GetLODs() => (LOD[])lods.Clone();
    public void RecalculateBounds() { }
}

public static class RenderSettings {
    public static Light sun;
    public static bool fog;
    public static FogMode fogMode = FogMode.ExponentialSquared;
    public static Color fogColor, ambientSkyColor, ambientEquatorColor, ambientGroundColor;
    public static float fogStartDistance, fogEndDistance = 300f;
    public static AmbientMode ambientMode;
}

public static class QualitySettings {
    public static int antiAliasing, shadowCascades, vSyncCount;
    public static float shadowDistance;
    public static ShadowResolution shadowResolution;
}

public static class Resources {
    /// <summary>Reads Resources/NAME.* beside the program; null when there is no such file.</summary>
    public static T Load<T>(string path) where T : Object {
        string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
        if (!Directory.Exists(folder)) return null;
        foreach (var file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*")) {
            // Only Shader and TextAsset requests return an object; any other type gives null even
            // when a matching file exists, unlike Unity, which loads any asset type.
            if (typeof(T) == typeof(Shader)) return (T)(Object)new Shader { name = path };
            if (typeof(T) == typeof(TextAsset)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = path };
        }
        return null;
    }
    /// <summary>
    /// Only Font is supported, as a new object named after the path; every other type gives null,
    /// unlike Unity.
    /// </summary>
    public static T GetBuiltinResource<T>(string path) where T : Object =>
        typeof(T) == typeof(Font) ? (T)(Object)new Font { name = path } : null;
}
}
