// Stand-in for Unity's object model (Object with its fake null, GameObject, Component, Transform,
// MonoBehaviour), written from what the game calls. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine {

public enum HideFlags { None = 0, DontSave = 52 }
public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
public enum Space { World, Self }
public enum FindObjectsSortMode { None, InstanceID }

[AttributeUsage(AttributeTargets.Class)]
public sealed class CreateAssetMenuAttribute : Attribute { public string menuName; }

public class Object {
    internal bool destroyed;
    string objectName = "";
    public virtual string name { get => objectName; set => objectName = value; }
    public HideFlags hideFlags { get; set; }

    /// <summary>A destroyed object is false and equal to null, as in Unity.</summary>
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public static bool operator ==(Object a, Object b) {
        bool aLive = a, bLive = b;
        if (!aLive || !bLive) return aLive == bLive;
        return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object other ? this == other : o == null && !this;
    public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    /// <summary>
    /// ToString here returns only the name, unlike Unity, which appends the type in parentheses.
    /// </summary>
    public override string ToString() => name;

    public static void Destroy(Object o) => StandIn.Destroy(o);
    public static T Instantiate<T>(T original, Transform parent) where T : Object =>
        (T)(Object)StandIn.Clone(AsGameObject(original), parent, null, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
        (T)(Object)StandIn.Clone(AsGameObject(original), parent, position, rotation);
    /// <summary>
    /// Only GameObjects can be cloned in this stub; any other Object throws NotSupportedException,
    /// unlike Unity, which also instantiates components and assets.
    /// </summary>
    static GameObject AsGameObject(Object o) => o as GameObject ?? throw new NotSupportedException("Only GameObjects are instantiated here");
    /// <summary>
    /// The sort mode is ignored, so InstanceID ordering is not applied as it is in Unity.
    /// </summary>
    public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => StandIn.Find<T>().ToArray();
    public static T FindFirstObjectByType<T>() where T : Object { var all = StandIn.Find<T>(); return all.Count > 0 ? all[0] : null; }
}

public class ScriptableObject : Object {
    /// <summary>
    /// This stub only constructs the object and needs a public parameterless constructor, unlike
    /// Unity, which has no new() constraint and runs Awake and OnEnable.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal bool active = true;
    public int layer;
    public Transform transform { get; }
    public GameObject() : this("New Game Object") { }
    public GameObject(string name) {
        this.name = name;
        transform = new Transform(); transform.gameObject = this; components.Add(transform);
        StandIn.Register(this);
    }
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) {
        if (active == value) return;
        active = value;
        if (value && activeInHierarchy) StandIn.Activated(this);
    }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    internal Component AddComponent(Type type) {
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = this; components.Add(c);
        // The components that Unity adds alongside (RequireComponent).
        if (c is ParticleSystem && GetComponent<ParticleSystemRenderer>() is null) AddComponent<ParticleSystemRenderer>();
        if (c is TextMesh && GetComponent<MeshRenderer>() is null) AddComponent<MeshRenderer>();
        if (c is MonoBehaviour b && activeInHierarchy) StandIn.Awake(b);
        return c;
    }
    public T GetComponent<T>() {
        foreach (var c in components) if (c is T t && !c.destroyed) return t;
        return default;
    }
    public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
        var found = new List<T>(); Collect(this, includeInactive, found); return found.ToArray();
    }
    static void Collect<T>(GameObject go, bool includeInactive, List<T> found) {
        // Walks down from the queried object; an inactive object hides its subtree unless asked.
        if (!includeInactive && !go.activeSelf) return;
        foreach (var c in go.components) if (c is T t && !c.destroyed) found.Add(t);
        foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, found);
    }
    public static GameObject CreatePrimitive(PrimitiveType type) {
        var go = new GameObject(type.ToString());
        go.AddComponent<MeshFilter>().sharedMesh = Primitives.Get(type);
        go.AddComponent<MeshRenderer>().sharedMaterial = Primitives.DefaultMaterial;
        // A plain Collider is added for every shape, unlike Unity, which adds a Box, Sphere,
        // Capsule or Mesh collider to match the primitive.
        go.AddComponent<Collider>();
        return go;
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    internal Component CloneInto(GameObject target) {
        var copy = (Component)MemberwiseClone(); copy.gameObject = target; copy.AfterClone(); return copy;
    }
    internal virtual void AfterClone() { }
}

public class Behaviour : Component {
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class Collider : Component { public bool enabled { get; set; } = true; }

public class MonoBehaviour : Behaviour {
    internal bool awoken, started;
    internal System.Collections.IEnumerator routine;
    internal double routineWait;
    internal override void AfterClone() { awoken = started = false; routine = null; }
}

public sealed class Transform : Component {
    internal readonly List<Transform> children = new List<Transform>();
    Vector3 local; Quaternion localRot = Quaternion.identity; Vector3 scale = Vector3.one;
    public Transform parent { get; private set; }
    public Vector3 localPosition { get => local; set => local = value; }
    public Quaternion localRotation { get => localRot; set => localRot = value; }
    public Vector3 localScale { get => scale; set => scale = value; }
    public Vector3 position {
        get => parent is null ? local : parent.TransformPoint(local);
        set => local = parent is null ? value : parent.InverseTransformPoint(value);
    }
    public Quaternion rotation {
        get => parent is null ? localRot : parent.rotation * localRot;
        set => localRot = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
    }
    public Vector3 lossyScale => parent is null ? scale : Vector3.Scale(parent.lossyScale, scale);
    public Vector3 forward => rotation * Vector3.forward;
    public Matrix4x4 localToWorldMatrix {
        get { var m = Matrix4x4.TRS(local, localRot, scale); return parent is null ? m : parent.localToWorldMatrix * m; }
    }
    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
    public Vector3 TransformPoint(Vector3 p) {
        Vector3 q = local + localRot * Vector3.Scale(scale, p);
        return parent is null ? q : parent.TransformPoint(q);
    }
    public Vector3 InverseTransformPoint(Vector3 p) {
        Vector3 q = (parent is null ? p : parent.InverseTransformPoint(p)) - local;
        q = Quaternion.Inverse(localRot) * q;
        return new Vector3(Div(q.x, scale.x), Div(q.y, scale.y), Div(q.z, scale.z));
    }
    static float Div(float a, float b) => b == 0f ? 0f : a / b;
    public void SetParent(Transform newParent) => SetParent(newParent, true);
    public void SetParent(Transform newParent, bool worldPositionStays) {
        Vector3 p = position, lossy = lossyScale; Quaternion r = rotation;
        parent?.children.Remove(this);
        parent = newParent is null || newParent.destroyed ? null : newParent;
        parent?.children.Add(this);
        if (worldPositionStays) {
            position = p; rotation = r;
            if (parent is not null) { Vector3 ps = parent.lossyScale; scale = new Vector3(Div(lossy.x, ps.x), Div(lossy.y, ps.y), Div(lossy.z, ps.z)); }
            else scale = lossy;
        }
        if (gameObject.activeInHierarchy) StandIn.Activated(gameObject);
    }
    internal void Detach() { parent?.children.Remove(this); parent = null; }
    public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    public void Rotate(Vector3 axis, float angle, Space relativeTo) {
        if (relativeTo == Space.Self) localRot = localRot * Quaternion.AngleAxis(angle, axis);
        else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
    }
    public void RotateAround(Vector3 point, Vector3 axis, float angle) {
        var q = Quaternion.AngleAxis(angle, axis);
        position = point + q * (position - point);
        rotation = q * rotation;
    }
    public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);
    /// <summary>
    /// Only direct children whose name equals the whole string are matched, unlike Unity, which
    /// also follows slash-separated paths.
    /// </summary>
    public Transform Find(string childName) {
        foreach (var c in children) if (c.name == childName) return c;
        return null;
    }
}
}
