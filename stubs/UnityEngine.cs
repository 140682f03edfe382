// Stand-in for the Unity engine, which is the host of these scripts and is not rebuilt here. It holds
// only the members the scripts call, and Host, the frame loop that Unity's player runs: Awake on
// AddComponent; then each frame Start (once), Update, one step of every coroutine, and OnGUI; OnDestroy
// on quit. GUI draws nothing: it records what OnGUI drew this frame. An AssetBundle is any file; the root
// manifest bundle is text in the form of Unity's .manifest ("Name: x" lines, each followed by its
// "Dependency_N: y" lines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        static bool alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) { return alive(a) || alive(b) ? ReferenceEquals(a, b) : true; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public struct Color
    {
        public Color(float r, float g, float b) { }
    }

    public class Transform : Object
    {
        public Vector3 eulerAngles;
    }

    public class GameObject : Object
    {
        public readonly Transform transform = new Transform();
        readonly List<MonoBehaviour> m_components = new List<MonoBehaviour>();

        public GameObject(string name) { }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T c = new T();
            c.gameObject = this;
            m_components.Add(c);
            Host.components.Add(c);
            Host.call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() where T : MonoBehaviour
        {
            return m_components.OfType<T>().FirstOrDefault(c => c != null);
        }
    }

    public class MonoBehaviour : Object
    {
        internal bool started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : MonoBehaviour { return gameObject.GetComponent<T>(); }

        // Runs to the first yield at once; each yield then waits one frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                Host.coroutines.Add(routine);
        }
    }

    public class WaitForEndOfFrame { }

    /// <summary>The player's frame loop and quit, which the start and the tests share.</summary>
    public static class Host
    {
        internal static readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        internal static void call(MonoBehaviour c, string method)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
                m.Invoke(c, null);
        }

        /// <summary>Runs frames of dt seconds of the stand-in's clock, each also taking dt of real time.</summary>
        public static void Run(int frames, float dt)
        {
            for (int f = 0; f < frames; f++)
            {
                Time.deltaTime = dt;
                Time.realtimeSinceStartup += dt;
                List<IEnumerator> due = coroutines.ToList();
                foreach (MonoBehaviour c in components.ToList().Where(c => !c.started))
                {
                    c.started = true;
                    call(c, "Start");
                }
                foreach (MonoBehaviour c in components.ToList())
                    call(c, "Update");
                foreach (IEnumerator routine in due)
                    if (!routine.MoveNext())
                        coroutines.Remove(routine);
                GUI.drawn.Clear();
                foreach (MonoBehaviour c in components.ToList())
                    call(c, "OnGUI");
                Thread.Sleep(TimeSpan.FromSeconds(dt));
            }
        }

        /// <summary>Calls OnDestroy on every component and destroys the scene, as quitting does.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour c in components)
            {
                call(c, "OnDestroy");
                c.destroyed = c.gameObject.destroyed = true;
            }
            components.Clear();
            coroutines.Clear();
            AssetBundle.loaded.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public enum RuntimePlatform { LinuxPlayer, Android }

    public enum LogType { Log }

    public static class Application
    {
        // Set by the host, as Unity's player does.
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath;
        public static string streamingAssetsPath;
        public static event Action<string, string, LogType> logMessageReceived;

        internal static void log(string message)
        {
            if (logMessageReceived != null)
                logMessageReceived(message, string.Empty, LogType.Log);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
            Application.log(message.ToString());
        }
    }

    public static class Resources
    {
        public static int unloadUnusedAssetsCount;

        public static void UnloadUnusedAssets() { unloadUnusedAssetsCount++; }
    }

    public static class GUI
    {
        /// <summary>What OnGUI drew this frame, a line each.</summary>
        public static readonly List<string> drawn = new List<string>();
        static readonly List<string> m_clicks = new List<string>();
        public static Color color;

        /// <summary>A click on the button with this text, taken by its next Button call.</summary>
        public static void click(string text) { m_clicks.Add(text); }

        public static void Box(Rect position, string text) { drawn.Add("Box: " + text); }
        public static void Label(Rect position, string text) { drawn.Add("Label: " + text); }

        public static bool Button(Rect position, string text)
        {
            drawn.Add("Button: " + text);
            return m_clicks.Remove(text);
        }
    }

    public class AssetBundle : Object
    {
        internal static readonly HashSet<string> loaded = new HashSet<string>();
        string m_path;

        // Null for a missing file, and for a file already loaded and not unloaded.
        public static AssetBundle LoadFromFile(string path)
        {
            path = Path.GetFullPath(path);
            if (!File.Exists(path) || !loaded.Add(path))
                return null;
            return new AssetBundle { m_path = path };
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return typeof(T) == typeof(AssetBundleManifest) ? (T)(Object)new AssetBundleManifest(File.ReadAllLines(m_path)) : null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(m_path);
            destroyed = true;
        }
    }

    public class AssetBundleCreateRequest
    {
        public AssetBundle assetBundle;
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, List<string>> m_deps = new Dictionary<string, List<string>>();

        internal AssetBundleManifest(string[] lines)
        {
            List<string> deps = null;
            foreach (string line in lines.Select(l => l.Trim()))
            {
                if (line.StartsWith("Name: "))
                    m_deps[line.Substring(6)] = deps = new List<string>();
                else if (line.StartsWith("Dependency_") && deps != null)
                    deps.Add(line.Substring(line.IndexOf(": ") + 2));
            }
        }

        public string[] GetAllAssetBundles() { return m_deps.Keys.ToArray(); }

        // Direct dependencies, then indirect ones, each once.
        public string[] GetAllDependencies(string name)
        {
            List<string> all = new List<string>();
            for (int i = -1; i < all.Count; i++)
                foreach (string dep in m_deps.GetValueOrDefault(i < 0 ? name : all[i], new List<string>()))
                    if (dep != name && !all.Contains(dep))
                        all.Add(dep);
            return all.ToArray();
        }
    }
}

namespace UnityEngine.Profiling
{
    // Unity's memory figures, taken from the .NET runtime's where it has one.
    public static class Profiler
    {
        public static long GetMonoHeapSizeLong() { return Math.Max(GC.GetGCMemoryInfo().TotalCommittedBytes, GC.GetTotalMemory(false)); }
        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
        public static uint GetTempAllocatorSize() { return 0; }
        public static long GetTotalAllocatedMemoryLong() { return Environment.WorkingSet; }
        public static long GetTotalReservedMemoryLong() { return Process.GetCurrentProcess().VirtualMemorySize64; }
        public static long GetTotalUnusedReservedMemoryLong() { return GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong(); }
    }
}
