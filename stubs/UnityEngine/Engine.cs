// Stand-in for the Unity engine, no renderer: game objects, components, coroutines and the engine's
// static services, enough for the SDK's code to run in a plain .NET process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public class GameObject
    {
        private readonly List<Component> components = new List<Component>();

        public string name;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, while in Unity a plain new GameObject gets a
            // Transform.
            transform = Attach(new RectTransform());
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; Unity would also run OnEnable, and Awake if it had never
        /// run.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// As the engine does, Awake runs at once when the object is active in the hierarchy.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = Attach(new T());
            if (activeInHierarchy)
            {
                // Only Awake runs here; Unity also calls OnEnable, and later Start.
                typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            }

            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the coroutine in the background, waiting out each WaitForSeconds.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // This runs on a thread-pool task, not frame by frame on the main thread as in Unity.
            // Any yield other than WaitForSeconds continues at once, and no Coroutine is returned.
            Task.Run(async () =>
            {
                try
                {
                    while (routine.MoveNext())
                    {
                        if (routine.Current is WaitForSeconds wait)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(wait.Seconds));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            });
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Finds a descendant by a path of names such as "a/b/c", inactive ones too; null when absent.
        /// </summary>
        public Transform Find(string path)
        {
            var found = this;
            foreach (var name in path.Split('/'))
            {
                found = found.children.Find(child => child.gameObject.name == name);
                if (found == null)
                {
                    return null;
                }
            }

            return found;
        }

        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }

        public Vector2 offsetMin { get; set; }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Random
    {
        /// <summary>
        /// This never returns the maximum, while Unity's float Range can.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + System.Random.Shared.NextSingle() * (maxInclusive - minInclusive);
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class Sprite
    {
    }

    public static class Application
    {
        /// <summary>
        /// These values are settable here but read-only in Unity.
        /// </summary>
        public static string version { get; set; } = "1.0";

        public static string identifier { get; set; } = "";

        /// <summary>
        /// Where the game keeps its files; the host's part sets it.
        /// </summary>
        public static string persistentDataPath { get; set; } = ".";

        /// <summary>
        /// There is no browser: the address is printed.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This gives the machine name, not a per-device identifier as in Unity.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public class TextAsset
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads Resources/&lt;path&gt;.json or .txt beside the running program; null when absent.
        /// </summary>
        public static T Load<T>(string path) where T : TextAsset
        {
            var file = new[] { ".json", ".txt" }
                .Select(extension => Path.Combine(AppContext.BaseDirectory, "Resources", path + extension))
                .FirstOrDefault(File.Exists);
            return file == null ? null : (T)new TextAsset(File.ReadAllText(file));
        }
    }

    public enum RuntimeInitializeLoadType
    {
        BeforeSceneLoad = 1,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        /// <summary>
        /// The load type is ignored, and nothing here calls the marked methods.
        /// </summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;

        public void RemoveListener(UnityAction call) => calls -= call;

        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call) => calls += call;

        public void RemoveListener(UnityAction<T0> call) => calls -= call;

        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}
