// Stand-in for the Unity engine's core (not Unity's code): objects, components and their lifecycle,
// frames, coroutines, time, logging, settings and resources, with only the members that src/,
// example/ and the tests call. The host builds its scene in code and calls Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reflection;
using NAudio.Wave;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: one call runs one frame, another tears the scene down.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Stopwatch watch = Stopwatch.StartNew();
        static long frame;

        // Frame time: Time.time, WaitForSeconds and UniRx's Sample run on it.
        internal static readonly HistoricalScheduler Clock = new HistoricalScheduler();
        internal static readonly Subject<long> EndOfFrame = new Subject<long>();

        // Real time, which the speaker and the microphone follow between frames too.
        internal static double Seconds => watch.Elapsed.TotalSeconds;

        public static void Frame()
        {
            Clock.AdvanceTo(DateTimeOffset.MinValue + watch.Elapsed);
            frame++;
            var live = objects.Where(g => g.activeSelf).SelectMany(g => g.components)
                .OfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
            foreach (var b in live.Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (var b in live.Where(b => b.gameObject != null && b.gameObject.activeSelf && b.enabled))
            {
                b.Call("Update");
            }
            Resume(c => !c.endOfFrame && c.frame < frame && c.until <= Clock.Now);
            Resume(c => c.endOfFrame);
            EndOfFrame.OnNext(frame);
        }

        public static void Clear()
        {
            foreach (var g in objects.ToArray())
            {
                Object.Destroy(g);
            }
            coroutines.Clear();
        }

        internal static Coroutine Run(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Resume(Func<Coroutine, bool> due)
        {
            foreach (var c in coroutines.Where(due).ToArray())
            {
                Step(c);
            }
        }

        static void Step(Coroutine c)
        {
            if (!c.routine.MoveNext())
            {
                coroutines.Remove(c);
                return;
            }
            c.frame = frame;
            c.endOfFrame = c.routine.Current is WaitForEndOfFrame;
            c.until = Clock.Now + TimeSpan.FromSeconds((c.routine.Current as WaitForSeconds)?.seconds ?? 0);
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal long frame;
        internal bool endOfFrame;
        internal DateTimeOffset until;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    public static class Time
    {
        public static float time => (float)(Engine.Clock.Now - DateTimeOffset.MinValue).TotalSeconds;

        public static float realtimeSinceStartup => (float)Engine.Seconds;
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Destroy acts at once here, removing components and calling OnDisable and OnDestroy
        /// during the call; Unity defers the actual destruction to the end of the current frame's
        /// update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject g)
            {
                foreach (var c in g.components.ToArray())
                {
                    Destroy(c);
                }
                Engine.objects.Remove(g);
            }
            else if (obj is Component c && c.gameObject != null)
            {
                if (c.gameObject.activeSelf) c.Sleep();
                if (c.awake) c.Call("OnDestroy");
                c.gameObject.components.Remove(c);
                c.gameObject = null;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Engine.objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            foreach (var c in components.ToArray())
            {
                if (value) c.Wake(); else c.Sleep();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!components.Any(r.m_Type0.IsInstanceOfType)) AddComponent(r.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (activeSelf) c.Wake();
            return c;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        internal bool awake;

        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// A GameObject gets no Transform in this stub unless one is added, so this gives null; in
        /// Unity every GameObject has one.
        /// </summary>
        public Transform transform => GetComponent<Transform>();

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // Lifecycle messages are found by name, public or not, as Unity does.
        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        internal void Wake()
        {
            if (!awake)
            {
                awake = true;
                Call("Awake");
            }
            if (this is Behaviour { enabled: true }) Call("OnEnable");
        }

        internal void Sleep()
        {
            if (this is Behaviour { enabled: true }) Call("OnDisable");
        }
    }

    public class Transform : Component { }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awake && gameObject.activeSelf) Call(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Coroutines here live in the engine's single list, not on the behaviour, so they keep
        /// running after the behaviour's object is deactivated or destroyed, until Engine.Clear.
        /// Unity stops them when the MonoBehaviour is destroyed or its GameObject is deactivated.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Run(routine);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type type) { m_Type0 = type; }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public enum SystemLanguage { English, Russian }

    public static class Application
    {
        /// <summary>
        /// Settable by the host here; Unity's property is read-only.
        /// </summary>
        public static bool isEditor { get; set; }

        /// <summary>
        /// A folder under the system temp path that the host may replace; in Unity this property is
        /// read-only and gives the platform's own data folder.
        /// </summary>
        public static string persistentDataPath { get; set; } =
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "trumpet")).FullName;

        /// <summary>
        /// Only Russian or English is reported here, with English for any other culture, while
        /// Unity's enum covers many more languages.
        /// </summary>
        public static SystemLanguage systemLanguage =>
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? SystemLanguage.Russian : SystemLanguage.English;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed here at 720 by 1280 whatever the host's display; Unity reports the actual screen
        /// size.
        /// </summary>
        public static int width { get; } = 720;
        public static int height { get; } = 1280;
    }

    /// <summary>
    /// Kept for the run in memory.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key) => values.TryGetValue(key, out var v) ? (int)v : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out var v) ? (float)v : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
    }

    /// <summary>
    /// Loads sounds from the Resources folder beside the build: path.wav becomes an AudioClip,
    /// the same object for the same path each time.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Only a .wav file is read, and it becomes an AudioClip; asking for any other type gives
        /// null here, while Unity's Resources.Load handles any asset type in the project.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            if (!loaded.ContainsKey(path) && File.Exists(file))
            {
                using (var reader = new WaveFileReader(file))
                {
                    var format = reader.WaveFormat;
                    var data = new float[reader.SampleCount * format.Channels];
                    reader.ToSampleProvider().Read(data);
                    var clip = AudioClip.Create(Path.GetFileName(path), (int)reader.SampleCount, format.Channels, format.SampleRate, false);
                    clip.SetData(data, 0);
                    loaded[path] = clip;
                }
            }
            return loaded.TryGetValue(path, out var found) ? found as T : null;
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Abs(float f) => Math.Abs(f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }
}
