// Stand-in for Unity's Input, IMGUI (GUI, GUIStyle, GUIContent), JsonUtility and Profiler, written from
// what the game calls. Input is fed by StandIn; GUI.Label records what it draws. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine {

public enum KeyCode {
    None, Backspace, Tab, Return, Escape, Space, Delete,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0
}
public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
public struct Touch { public int fingerId; public Vector2 position; public TouchPhase phase; }

public static class Input {
    static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
    static readonly List<(KeyCode key, bool press, bool once)> queued = new List<(KeyCode, bool, bool)>();
    static readonly HashSet<KeyCode> releaseNext = new HashSet<KeyCode>();
    /// <summary>Mouse events wait in line, one taken a frame, so a press, a move and a release are
    /// seen in turn.</summary>
    static readonly Queue<(Vector3 position, bool? button)> mouseEvents = new Queue<(Vector3, bool?)>();
    static bool button, buttonDown;
    internal static void QueueMouse(Vector3 position, bool? pressed) => mouseEvents.Enqueue((position, pressed));
    internal static void Queue(KeyCode key, bool press, bool once) => queued.Add((key, press, once));
    internal static void BeginFrame() {
        down.Clear(); up.Clear(); buttonDown = false;
        foreach (var k in releaseNext) if (held.Remove(k)) up.Add(k);
        releaseNext.Clear();
        foreach (var (key, press, once) in queued) {
            if (press) { if (held.Add(key)) down.Add(key); if (once) releaseNext.Add(key); }
            else if (held.Remove(key)) up.Add(key);
        }
        queued.Clear();
        if (mouseEvents.Count > 0) {
            var (position, pressed) = mouseEvents.Dequeue();
            mousePosition = position;
            if (pressed.HasValue) { buttonDown = pressed.Value && !button; button = pressed.Value; }
        }
    }
    internal static void Reset() {
        held.Clear(); down.Clear(); up.Clear(); queued.Clear(); releaseNext.Clear();
        mouseEvents.Clear(); button = buttonDown = false;
        mousePosition = Vector3.zero;
    }
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    public static float GetAxisRaw(string axis) {
        bool Any(KeyCode a, KeyCode b) => held.Contains(a) || held.Contains(b);
        return axis == "Horizontal" ? (Any(KeyCode.D, KeyCode.RightArrow) ? 1 : 0) - (Any(KeyCode.A, KeyCode.LeftArrow) ? 1 : 0)
             : axis == "Vertical" ? (Any(KeyCode.W, KeyCode.UpArrow) ? 1 : 0) - (Any(KeyCode.S, KeyCode.DownArrow) ? 1 : 0)
             : throw new ArgumentException("Input axis " + axis + " is not set up");
    }
    /// <summary>In screen pixels with the origin at the bottom left, as in Unity.</summary>
    public static Vector3 mousePosition { get; private set; }
    public static bool GetMouseButton(int index) => index == 0 && button;
    public static bool GetMouseButtonDown(int index) => index == 0 && buttonDown;
    /// <summary>No touch screen here: the mobile preview reads the mouse.</summary>
    public static int touchCount => 0;
    public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
}

public enum FontStyle { Normal, Bold }
public sealed class GUIStyleState { public Color textColor; }
public sealed class GUIStyle {
    public static GUIStyle none => new GUIStyle();
    public Font font; public bool richText, wordWrap; public int fontSize; public FontStyle fontStyle;
    public TextAnchor alignment; public GUIStyleState normal = new GUIStyleState();
}
public sealed class GUIContent { public static GUIContent none => new GUIContent(); }

public static class GUI {
    public static Color color = Color.white;
    public static Matrix4x4 matrix = Matrix4x4.identity;
    /// <summary>A GUI rect in screen pixels (origin top left), through GUI.matrix.</summary>
    static Rect ToScreen(Rect r) {
        Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.x, r.y, 0)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0));
        return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
    }
    static Vector2 Mouse => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
    public static void Label(Rect position, string text, GUIStyle style) => StandIn.Labels.Add((ToScreen(position), text));
    public static void DrawTexture(Rect position, Texture image) { }
    /// <summary>True when this frame's click lies inside the rect.</summary>
    public static bool Button(Rect position, GUIContent content, GUIStyle style) =>
        Input.GetMouseButtonDown(0) && ToScreen(position).Contains(Mouse);
    /// <summary>Takes the value under the pressed mouse when it lies inside the rect.</summary>
    public static float HorizontalSlider(Rect position, float value, float left, float right) {
        Rect r = ToScreen(position);
        return Input.GetMouseButton(0) && r.Contains(Mouse) ? Mathf.Lerp(left, right, (Mouse.x - r.x) / r.width) : value;
    }
}

public static class JsonUtility {
    /// <summary>Public instance fields only, as Unity's serializer; no properties.</summary>
    static readonly JsonSerializerOptions plain = Options(false), pretty = Options(true);
    static JsonSerializerOptions Options(bool indented) {
        var resolver = new DefaultJsonTypeInfoResolver();
        resolver.Modifiers.Add(info => {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (info.Properties[i].AttributeProvider is not FieldInfo f || !f.IsPublic || f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)))
                    info.Properties.RemoveAt(i);
        });
        return new JsonSerializerOptions { IncludeFields = true, WriteIndented = indented, TypeInfoResolver = resolver,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
    }
    public static string ToJson(object obj) => ToJson(obj, false);
    public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : plain);
    public static T FromJson<T>(string json) {
        try { return JsonSerializer.Deserialize<T>(json, plain); }
        catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
    }
    public static void FromJsonOverwrite(string json, object target) {
        object read = FromJsonAs(json, target.GetType());
        foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(target, f.GetValue(read));
    }
    static object FromJsonAs(string json, Type type) {
        try { return JsonSerializer.Deserialize(json, type, plain); }
        catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
    }
}
}

namespace UnityEngine.Profiling {
    public static class Profiler { public static long GetTotalAllocatedMemoryLong() => GC.GetTotalAllocatedBytes(); }
}

namespace UnityEngine.SceneManagement {
    /// <summary>The game imports this namespace and calls nothing from it.</summary>
    public static class SceneManager { }
}
