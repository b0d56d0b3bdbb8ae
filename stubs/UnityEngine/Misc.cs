// A stand-in for Unity's API, not Unity: camera, sprites and UI without rendering, time, logs, player
// prefs kept in memory, events, scenes and the inspector's attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.Live);

        // Orthographic, centred on the camera.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float w = orthographicSize * Screen.width / Screen.height;
            Vector3 c = transform.position;
            // This stub always uses orthographic math and returns z = 0, ignoring p.z. Unity
            // follows the camera's projection and places the point p.z in front of the camera.
            return new(c.x + (2f * p.x / Screen.width - 1f) * w, c.y + (2f * p.y / Screen.height - 1f) * orthographicSize, 0f);
        }
    }

    public static class Screen
    {
        public static int width = 640, height = 480;
    }

    // A named blank placeholder.
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public bool flipX, flipY;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public static class Time
    {
        /// <summary>
        /// This is always 0.02 here, whereas in Update Unity's deltaTime is the measured time of
        /// the last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float unscaledDeltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Application
    {
        public static bool isEditor => false;
    }

    public static class Debug
    {
        // The example runs as a development build.
        public static bool isDebugBuild => true;
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.Error.WriteLine("Warning: " + message);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    // Kept in memory for the life of the process.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> Values = new();
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.GetValueOrDefault(key, defaultValue);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void DeleteAll() => Values.Clear();
    }

    [AttributeUsage(AttributeTargets.All)] public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class MinAttribute : Attribute { public MinAttribute(float min) { } }
    public class SpaceAttribute : Attribute { }
    public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction _calls;
        public void AddListener(UnityAction call) => _calls += call;
        public void Invoke() => _calls?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, Action> Builders = new();
        static int _active;

        // The host's builder for a build index.
        public static void Register(int buildIndex, Action build) => Builders[buildIndex] = build;
        public static Scene GetActiveScene() => new() { buildIndex = _active };

        // Destroys every object of the scene, then builds the scene of that index.
        public static void LoadScene(int buildIndex)
        {
            foreach (Transform root in Engine.Roots.ToList()) { Engine.Remove(root.gameObject); }
            Engine.Pending.Clear();
            _active = buildIndex;
            // The scene is built at once, inside this call; Unity's LoadScene finishes loading in
            // the next frame.
            Builders[buildIndex]();
        }
    }
}
