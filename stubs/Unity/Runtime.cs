// Stand-in for Unity's runtime services: input (set by the start each frame), time, cursor, log, prefs, random, cameras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Space, Escape, Alpha1, Alpha2 }

    public static class Input
    {
        public static readonly HashSet<string> held = new(), pressed = new();
        public static readonly Dictionary<string, float> axes = new();

        static string Name(KeyCode key) => key switch { KeyCode.Alpha1 => "1", KeyCode.Alpha2 => "2", _ => key.ToString().ToLower() };
        public static bool GetKey(string key) => held.Contains(key);
        public static bool GetKey(KeyCode key) => GetKey(Name(key));
        public static bool GetKeyDown(string key) => pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => GetKeyDown(Name(key));
        public static bool GetMouseButton(int button) => GetKey("mouse" + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown("mouse" + button);
        public static float GetAxisRaw(string axis) => axes.TryGetValue(axis, out var v) ? v : 0;
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds here; Unity sets it each frame from the time the frame actually
        /// took.
        /// </summary>
        public static float deltaTime = 0.02f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("error: " + message);
    }

    // Kept in memory; a missing key gives 0 or "".
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new();
        public static void SetFloat(string key, float value) => values[key] = value;
        public static float GetFloat(string key) => values.TryGetValue(key, out var v) && v is float f ? f : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key) => values.TryGetValue(key, out var v) && v is string s ? s : "";
    }

    public static class Random
    {
        static System.Random random = new();
        public static void InitState(int seed) => random = new System.Random(seed);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any camera on an active object is returned; Unity returns the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public class AudioClip : Object { }

    // Keeps what it was asked to play, so the start can show it.
    public class AudioSource : Behaviour
    {
        public List<AudioClip> played = new();
        public void PlayOneShot(AudioClip clip, float volume) => played.Add(clip);
    }

    public class ParticleSystem : Component
    {
        public int plays;
        public void Play() => plays++;
    }

    public class LineRenderer : Component
    {
        public Vector3[] positions;
        public void SetPositions(Vector3[] points) => positions = points;
    }

    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeFieldAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspectorAttribute : Attribute { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour { public Color color; }
    public class Button : MonoBehaviour { public Events.UnityEvent onClick { get; } = new(); }

    public class Slider : MonoBehaviour
    {
        float current;
        /// <summary>
        /// The bounds are fixed at 0 and 1 and no change event fires, unlike Unity's Slider, whose
        /// minimum and maximum can be set.
        /// </summary>
        public float value { get => current; set => current = Mathf.Clamp(value, 0, 1); }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour { public string text = ""; }
    public class TMP_InputField : UnityEngine.MonoBehaviour { public string text = ""; }
    public class TMP_Dropdown : UnityEngine.MonoBehaviour { public int value; }
}

namespace Unity.VisualScripting
{
    [System.AttributeUsage(System.AttributeTargets.Field)] public class SerializeAttribute : System.Attribute { }
}

// Imported by the game's files, which use nothing from it; a namespace needs a type to exist.
namespace UnityEngine.SceneManagement { class Imported { } }
namespace UnityEngine.EventSystems { class Imported { } }
