// Stand-ins for the Unity engine's built-in components and services that the project calls:
// 2D bodies and colliders (no forces, only velocity and contact tests), audio sources whose time
// runs while playing (nothing is heard), the animator's parameters, the camera's size, gizmos
// (nothing is drawn), time, keyboard input that the host presses, player prefs kept in a file and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal Vector2 center => (Vector2)transform.position + offset;
        internal abstract Vector2 Closest(Vector2 p);
        internal abstract Vector2 HalfExtents { get; }

        internal bool Overlaps(Collider2D other)
        {
            if (other is CircleCollider2D c) return (Closest(c.center) - c.center).magnitude <= c.radius + 1e-4f;
            if (this is CircleCollider2D) return other.Overlaps(this);
            // Boxes are tested as upright rectangles of their size alone, so this stub ignores the
            // transform's rotation and scale, which Unity's colliders follow.
            Vector2 d = center - other.center, e = HalfExtents + other.HalfExtents;
            return Math.Abs(d.x) <= e.x + 1e-4f && Math.Abs(d.y) <= e.y + 1e-4f;
        }

        /// <summary>Distance along the ray to this collider's bounds, or -1.</summary>
        internal float Cast(Vector2 origin, Vector2 dir)
        {
            Vector2 min = center - HalfExtents, max = center + HalfExtents;
            float t0 = 0, t1 = float.MaxValue;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (Math.Abs(d) < 1e-6f) { if (o < lo || o > hi) return -1; continue; }
                float a = (lo - o) / d, b = (hi - o) / d;
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
            }
            return t0 <= t1 ? t0 : -1;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 HalfExtents => size * 0.5f;
        internal override Vector2 Closest(Vector2 p) =>
            new Vector2(Mathf.Clamp(p.x, center.x - size.x / 2, center.x + size.x / 2), Mathf.Clamp(p.y, center.y - size.y / 2, center.y + size.y / 2));
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        /// <summary>
        /// Circles are raycast as this bounding square, so a ray can hit a corner the circle does
        /// not cover, unlike Unity.
        /// </summary>
        internal override Vector2 HalfExtents => new Vector2(radius, radius);
        internal override Vector2 Closest(Vector2 p)
        {
            Vector2 d = p - center;
            return d.magnitude <= radius ? p : center + d.normalized * radius;
        }
    }

    public class Collision2D
    {
        public Collider2D collider;
        public Collider2D otherCollider;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> InMask(int mask) => EngineLoop.Colliders().Where(c => (mask & (1 << c.gameObject.layer)) != 0);

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1) =>
            InMask(layerMask).FirstOrDefault(c => (c.Closest(point) - point).magnitude <= radius);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask = -1)
        {
            var dir = direction.normalized;
            // A miss returns a null collider with distance float.MaxValue, where Unity returns an
            // empty hit with distance 0; this stub's hit also lacks Unity's normal and its
            // conversion to bool.
            var hit = new RaycastHit2D { distance = float.MaxValue };
            foreach (var c in InMask(layerMask))
            {
                float d = c.Cast(origin, dir);
                if (d >= 0 && d <= distance && d < hit.distance)
                    hit = new RaycastHit2D { collider = c, distance = d, point = origin + dir * d };
            }
            return hit;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        /// <summary>
        /// Nothing in this stub reads playOnAwake, so a source never starts by itself, whereas
        /// Unity plays the clip when a source with this set is enabled.
        /// </summary>
        public bool playOnAwake = true;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; time = 0; }

        internal void Advance(float dt)
        {
            if (!isPlaying) return;
            time += dt;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            // Only logs a line, where Unity creates a temporary object whose audio source plays
            // the clip at that point and is destroyed afterwards.
            if (clip != null) Debug.Log("[audio] " + clip.name + " at " + position);
        }
    }

    public class AudioListener : Behaviour { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public float speed = 1;
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        /// <summary>
        /// A fixed default here; Unity derives the aspect from the screen or target size.
        /// </summary>
        public float aspect = 16f / 9;
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>Hermite interpolation between the keys by their tangents; clamped outside them.</summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (t > b.time) continue;
                float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent +
                       (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>(), buttonsBefore = new HashSet<string>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static HashSet<string> buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Host side: presses or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) held.Add(key); else held.Remove(key); }
        public static void SetButton(string name, bool pressed) { if (pressed) buttons.Add(name); else buttons.Remove(name); }
        public static void SetAxis(string name, float value) { axes[name] = value; }

        internal static void BeginFrame()
        {
            down = new HashSet<KeyCode>(held.Except(heldBefore));
            up = new HashSet<KeyCode>(heldBefore.Except(held));
            buttonsDown = new HashSet<string>(buttons.Except(buttonsBefore));
            buttonsUp = new HashSet<string>(buttonsBefore.Except(buttons));
            heldBefore.Clear(); heldBefore.UnionWith(held);
            buttonsBefore.Clear(); buttonsBefore.UnionWith(buttons);
        }

        public static bool anyKeyDown => down.Count > 0 || buttonsDown.Count > 0;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// An unknown axis gives 0 and an unknown button gives false, and set values come back
        /// unsmoothed; Unity throws for names missing from its input settings and smooths keyboard
        /// axes.
        /// </summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0;
        public static bool GetButton(string name) => buttons.Contains(name);
        public static bool GetButtonDown(string name) => buttonsDown.Contains(name);
        public static bool GetButtonUp(string name) => buttonsUp.Contains(name);
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightApple, LeftApple, LeftWindows, RightWindows,
        Mouse0, Mouse1, JoystickButton0, JoystickButton1
    }

    /// <summary>Kept in the plain file $HOME/.playerprefs, a "key, type, value" line each (tab-separated):
    /// read on first use, written on every change.</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".playerprefs");
        static Dictionary<string, object> values;
        static Dictionary<string, object> Values => values ?? (values = !File.Exists(FilePath) ? new Dictionary<string, object>()
            : File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '\t' }, 3)).ToDictionary(p => p[0], p => Parse(p[1], p[2])));
        static object Parse(string type, string text) =>
            type == "int" ? int.Parse(text, CultureInfo.InvariantCulture) : type == "float" ? float.Parse(text, CultureInfo.InvariantCulture) : (object)text;
        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        static void Set(string key, object value)
        {
            Values[key] = value;
            File.WriteAllLines(FilePath, values.Select(kv => kv.Key + "\t" + (kv.Value is int ? "int" : kv.Value is float ? "float" : "string")
                + "\t" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
        }
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void DeleteAll()
        {
            values = new Dictionary<string, object>();
            File.Delete(FilePath);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor, LinuxPlayer, LinuxEditor
    }

    public static class Application
    {
        /// <summary>Settable here, so a host can play the editor of another desktop.</summary>
        public static RuntimePlatform platform = Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsEditor
            : Environment.OSVersion.Platform == PlatformID.MacOSX ? RuntimePlatform.OSXEditor : RuntimePlatform.LinuxEditor;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace passed is always empty, whereas Unity fills it in as its stack trace
        /// settings allow.
        /// </summary>
        internal static void Log(string message, LogType type) => logMessageReceived?.Invoke(message, string.Empty, type);
    }

    public static class Debug
    {
        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Log(text, type);
        }

        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception e) => Write(e, LogType.Exception);
    }
}
