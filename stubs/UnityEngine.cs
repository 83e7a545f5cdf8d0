// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement,
// UnityEngine.Serialization). Unity is the host and is not rebuilt: this holds only what src/ and
// the example call. It keeps objects, components and scenes, and runs one frame per Engine.Frame();
// what a player would see or hear (a log, a gizmo, a sound) is printed as one line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            GameObject copy = original.Copy();
            copy.name += "(Clone)";
            copy.transform.SetParent(parent, false);
            return copy;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly Scene scene = SceneManager.building ?? SceneManager.GetActiveScene();
        public string tag;
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component component)
        {
            component.gameObject = this;
            // A RectTransform takes the place of the plain Transform, as in Unity.
            if (component is Transform t) { components.Remove(transform); transform = t; }
            components.Add(component);
            if (component is MonoBehaviour b) Engine.unwoken.Add(b);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            transform.Walk().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        /// <summary>
        /// Any string works as a tag here and the first match is returned; Unity throws for a tag
        /// that is not defined in its tag list.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.objects.Find(o => o.tag == tag);

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { tag = tag };
            foreach (Component c in components) copy.Attach(c.Clone());
            foreach (Transform child in transform) child.gameObject.Copy().transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        Transform parent;
        List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// worldPositionStays is ignored and no position changes; Unity, when it is true, adjusts
        /// the local position to keep the world position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal IEnumerable<Transform> Walk() => children.SelectMany(c => c.Walk()).Prepend(this);

        internal override Component Clone()
        {
            var copy = (Transform)base.Clone();
            copy.parent = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform { }

    public class MonoBehaviour : Component
    {
        internal bool started, ended;

        // Runs to its first yield at once; `yield return null` waits one frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Engine.routines.Add((this, routine));
        }
    }

    /// <summary>The host's frame loop.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> unwoken = new List<MonoBehaviour>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        internal static int frameCount;

        public static void Frame()
        {
            SceneManager.FinishLoading();
            while (unwoken.Count > 0)
            {
                MonoBehaviour b = unwoken[0];
                unwoken.RemoveAt(0);
                Send(b, "Awake");
                Send(b, "OnEnable");
            }
            MonoBehaviour[] live = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour b in live.Where(b => !b.started)) { b.started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in live) Send(b, "Update");
            foreach (var r in routines.ToArray())
                if (r.owner.ended || !r.routine.MoveNext()) routines.Remove(r);
            foreach (GameObject o in doomed.ToArray()) End(o);
            doomed.Clear();
            Input.down.Clear();
            frameCount++;
        }

        // Unity's private messages are called by name.
        static void Send(MonoBehaviour b, string message) =>
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(b, null);

        /// <summary>
        /// Objects already ended are skipped. A behaviour that has not yet been woken gets no
        /// OnDisable.
        /// </summary>
        internal static void End(GameObject root)
        {
            foreach (Transform t in root.transform.Walk().ToArray())
            {
                if (!objects.Remove(t.gameObject)) continue;
                foreach (MonoBehaviour b in t.gameObject.components.OfType<MonoBehaviour>())
                {
                    b.ended = true;
                    if (!unwoken.Remove(b)) Send(b, "OnDisable");
                }
            }
            root.transform.SetParent(null);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public enum KeyCode { M }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>The host presses a key for one frame.</summary>
        public static void Press(KeyCode key) => down.Add(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireCube(Vector3 center, Vector3 size) =>
            Console.WriteLine($"Gizmos: wire cube at {center}, size {size}, colour {color}");

        public static void DrawWireSphere(Vector3 center, float radius) =>
            Console.WriteLine($"Gizmos: wire sphere at {center}, radius {radius}, colour {color}");
    }

    public class Animator : Component { }

    public class AudioSource : Component
    {
        int playedFrame = -1;

        // The clip plays for the frame in which Play was called.
        public bool isPlaying => playedFrame == Engine.frameCount;

        public void Play()
        {
            playedFrame = Engine.frameCount;
            Console.WriteLine($"AudioSource on {name}: playing");
        }
    }

    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1), center;
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
        public Vector3 center;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public class Texture2D : Object { }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.Serialization
{
    // Only here so that `using UnityEngine.Serialization;` finds its namespace.
    class FormerlySerializedAsAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
        internal LoadSceneMode mode;
    }

    public static class SceneManager
    {
        static readonly List<Scene> scenes = new List<Scene>();
        static Scene active;
        // The scene whose sceneLoaded handlers run: objects they make belong to it.
        internal static Scene building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => scenes.Count;
        public static Scene GetSceneAt(int index) => scenes[index];

        // The scene is listed at once and finishes loading at the next frame. A Single load first
        // ends every live object.
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                // Every live object is ended at once, whichever scene it belongs to, not at the
                // end of the frame.
                foreach (GameObject o in Engine.objects.ToArray()) Engine.End(o);
                scenes.Clear();
                active = null;
            }
            scenes.Add(new Scene { name = name, mode = mode });
        }

        /// <summary>
        /// Returns nothing here, while Unity returns an AsyncOperation.
        /// </summary>
        public static void LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(name, mode);

        /// <summary>
        /// Scene is a class here, so a name that is not listed gives null; Unity's Scene is a
        /// struct and gives one that is not valid.
        /// </summary>
        public static Scene GetSceneByName(string name) => scenes.Find(s => s.name == name);

        public static Scene GetActiveScene() => active;

        public static void SetActiveScene(Scene scene)
        {
            if (scene == null || !scene.isLoaded) throw new ArgumentException("Scene is not loaded");
            active = scene;
        }

        public static void UnloadSceneAsync(Scene scene)
        {
            scenes.Remove(scene);
            foreach (GameObject o in Engine.objects.Where(o => o.scene == scene).ToArray()) Object.Destroy(o);
        }

        internal static void FinishLoading()
        {
            foreach (Scene scene in scenes.Where(s => !s.isLoaded).ToArray())
            {
                scene.isLoaded = true;
                active ??= scene;
                building = scene;
                sceneLoaded?.Invoke(scene, scene.mode);
                building = null;
            }
        }
    }
}
