// Stand-in for the Unity engine (UnityEngine), not the engine itself: the application, screen,
// input, saved preferences and the scene objects the project's scripts touch. A host program sets
// the screen size, feeds input and calls the scripts, as Unity would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static int targetFrameRate;

        /// <summary>Per-user folders like Unity's on Linux; a host or a test may point them elsewhere.</summary>
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "SelvaZo");
        public static string temporaryCachePath = Path.Combine(Path.GetTempPath(), "unity3d", "SelvaZo");

        /// <summary>Host side: raised by Quit, so the host can stop.</summary>
        public static event Action quitting;

        public static void Quit()
        {
            if (quitting != null) { quitting(); }
        }

        public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL: " + url); }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>Saved in a file under Application.persistentDataPath, read and written on each call.</summary>
    public static class PlayerPrefs
    {
        static string FileName { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Read()
        {
            return File.Exists(FileName) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName)) : new Dictionary<string, string>();
        }

        static void Write(Dictionary<string, string> prefs)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FileName, JsonSerializer.Serialize(prefs));
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            Write(prefs);
        }

        public static void DeleteKey(string key)
        {
            Dictionary<string, string> prefs = Read();
            if (prefs.Remove(key)) { Write(prefs); }
        }
    }

    /// <summary>Unity writes this to the player log; here it goes to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>
    /// Positions count from the bottom left, as in Unity. The host sets what this frame holds:
    /// touches, the mouse position and button state, and the characters typed.
    /// </summary>
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Vector3 mousePosition;

        /// <summary>Host side: the left button went down, is held, or came up in this frame.</summary>
        public static bool MouseDown, MouseHeld, MouseUp;

        /// <summary>The characters typed this frame; the focused text field takes them.</summary>
        public static string inputString = string.Empty;

        public static bool GetMouseButtonDown(int button) { return button == 0 && MouseDown; }
        public static bool GetMouseButton(int button) { return button == 0 && (MouseDown || MouseHeld); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && MouseUp; }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T) { return (T)component; }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component { }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Mesh : Object
    {
        Vector2[] uvs = new Vector2[0];
        /// <summary>Like Unity's, the getter hands out a copy.</summary>
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }
}
