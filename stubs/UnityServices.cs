// Stand-in for Unity's services (time, input, PlayerPrefs, application, resources, logging) and the
// components that have no engine behind them here (camera, animator, audio, UI). It is not Unity: only
// what the game's scripts call, plus the settings the host sets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static float step;
        public static float timeScale = 1;
        public static float deltaTime { get { return step * timeScale; } }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 acceleration;

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>Host side: the key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }
    }

    /// <summary>Kept in memory for one run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }

        public static void DeleteAll()
        {
            values.Clear();
        }
    }

    public static class Application
    {
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "InfRacer", "ExampleGameStudio", "TrafficRacer");
        public static int targetFrameRate;
        /// <summary>Host side: the last scene the game asked for and the last page it opened.</summary>
        public static string requestedLevel, openedURL;

        public static void LoadLevel(string name)
        {
            requestedLevel = name;
        }

        public static void OpenURL(string url)
        {
            openedURL = url;
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public static class RenderSettings
    {
        public static Material skybox;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> entries = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object o;
            return entries.TryGetValue(path, out o) ? o : null;
        }

        /// <summary>Host side: a GameObject registered here stays out of the scene.</summary>
        public static void Register(string path, Object obj)
        {
            if (obj is GameObject go) Engine.Prefab(go);
            entries[path] = obj;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    // Assets: blank placeholders.
    public class AudioClip : Object { }
    public class Texture : Object { }
    public class Sprite : Object { }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Collider : Component { }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    /// <summary>What the host's physics stand-in hands to OnCollisionEnter.</summary>
    public class Collision
    {
        public Transform transform;
        public ContactPoint[] contacts;

        public Collision(Transform other, params Vector3[] points)
        {
            transform = other;
            contacts = Array.ConvertAll(points, p => new ContactPoint { point = p });
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        // A simple perspective projection from the camera's position, rotation and vertical field of view.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var h = (float)Math.Tan(fieldOfView * Math.PI / 360) * p.z;
            var aspect = (float)Screen.width / Screen.height;
            return new Vector3(0.5f + p.x / (h * aspect) * 0.5f, 0.5f + p.y / h * 0.5f, p.z);
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>The state last crossfaded to.</summary>
        public string state;

        public void CrossFade(string stateName, float transitionDuration)
        {
            state = stateName;
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1, pitch = 1, dopplerLevel = 1;
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>The clip last played once over the rest.</summary>
        public AudioClip oneShot;

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { oneShot = clip; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public Image image;
    }
}
