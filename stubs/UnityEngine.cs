// Stand-in for the Unity engine's object model: objects, components and their lifecycle (Awake, Start,
// Update, OnApplicationQuit), coroutines, SendMessage, scenes, and the frame loop, which the host drives
// through Engine (not Unity's: run one frame, run N seconds of game time, quit).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model over one static list of game objects, and Engine drives it.
    /// Each Frame advances a fixed 0.05 s clock, loads any pending scene, and starts and updates
    /// the behaviours that have woken. It then steps the coroutines, first the normal ones and then
    /// those waiting for the end of the frame.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return this == other as Object;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.kept = true;
        }

        /// <summary>
        /// Destroys the object at once, children first, and detaches it, while Unity waits until
        /// the end of the current frame; no OnDestroy is sent here, unlike Unity.
        /// </summary>
        public static void Destroy(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach (Component component in go.components)
            {
                component.destroyed = true;
            }
            go.destroyed = true;
            go.transform.SetParent(null);
            GameObject.all.Remove(go);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T)
                {
                    found.Add(go as T);
                }
                found.AddRange(go.components.OfType<T>());
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public int layer;
        public bool activeSelf { get; private set; }
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            activeSelf = true;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only Awake is sent when the object becomes active; unlike Unity, no OnEnable or
        /// OnDisable is called on activation or deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
                {
                    behaviour.Wake();
                }
            }
        }

        /// <summary>
        /// Matches the exact name only, while Unity also accepts a slash-separated path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return all.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && activeInHierarchy)
            {
                behaviour.Wake();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            if (activeInHierarchy)
            {
                found.AddRange(components.OfType<T>());
                foreach (Transform child in transform.children)
                {
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>());
                }
            }
            return found.ToArray();
        }

        /// <summary>Calls the named method, public or not, on every component of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A component without the method is skipped silently, while Unity's default
            // RequireReceiver option logs an error when no component receives the message.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                Engine.Call(behaviour, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Engine.Call(this, "Awake", null);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            Engine.coroutines.ForEach(c => c.done |= c.owner == this);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        /// <summary>
        /// Keeps localPosition unchanged, unlike Unity's SetParent, which by default keeps the
        /// world position and works out a new local one.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
        }

        /// <summary>Local to world space; rotation is left out, as nothing here is rotated.</summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            return position + Vector3.Scale(lossyScale, point);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private int yieldFrame;
        private float resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool AtEndOfFrame
        {
            get { return waitingFor is WaitForEndOfFrame; }
        }

        internal bool Ready(bool endOfFrame)
        {
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                done = true;
                return false;
            }
            if (endOfFrame)
            {
                return AtEndOfFrame && yieldFrame <= Time.frameCount;
            }
            if (AtEndOfFrame || yieldFrame >= Time.frameCount)
            {
                return false;
            }
            WWW www = waitingFor as WWW;
            Coroutine inner = waitingFor as Coroutine;
            return (www == null || www.isDone) && (inner == null || inner.done) && Time.time >= resumeTime;
        }

        /// <summary>Runs the routine to its next yield; a yielded IEnumerator runs nested inside it.</summary>
        internal void Step()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator)
                {
                    stack.Push((IEnumerator)top.Current);
                    continue;
                }
                waitingFor = top.Current;
                WaitForSeconds wait = waitingFor as WaitForSeconds;
                resumeTime = wait == null ? 0 : Time.time + wait.seconds;
                // A wait for the end of frame that starts at the end of a frame ends with the next one.
                yieldFrame = Time.frameCount + (AtEndOfFrame && Engine.endOfFrame ? 1 : 0);
                return;
            }
            done = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>Not Unity's: the host's entry to the engine loop.</summary>
    public static class Engine
    {
        public const float FrameTime = 0.05f;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool endOfFrame;
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>Starts the engine; PlayerPrefs are read from the named file, and written to it on save.</summary>
        public static void Boot(string playerPrefsFile)
        {
            PlayerPrefs.Load(playerPrefsFile);
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.time = Time.frameCount * FrameTime;
            SceneManagement.SceneManager.LoadPending();
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start", null);
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, "Update", null);
                }
            }
            RunCoroutines(false);
            endOfFrame = true;
            RunCoroutines(true);
            endOfFrame = false;
        }

        private static void RunCoroutines(bool atEndOfFrame)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.Ready(atEndOfFrame))
                {
                    coroutine.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void Run(float seconds)
        {
            for (int frames = (int)Math.Round(seconds / FrameTime); frames > 0; frames--)
            {
                Frame();
            }
        }

        /// <summary>OnApplicationQuit on every object, PlayerPrefs saved, then every object destroyed and the clock reset.</summary>
        public static void Quit()
        {
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
            {
                go.SendMessage("OnApplicationQuit");
            }
            PlayerPrefs.Save();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                Object.Destroy(go);
            }
            coroutines.Clear();
            Time.frameCount = 0;
            Time.time = 0;
        }

        /// <summary>Calls a method by name, public or not, with the value where it takes one; what it throws is logged.</summary>
        internal static void Call(MonoBehaviour target, string methodName, object value)
        {
            MethodInfo method;
            string key = target.GetType().FullName + "." + methodName;
            if (!methods.TryGetValue(key, out method))
            {
                for (Type type = target.GetType(); type != null && method == null; type = type.BaseType)
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                }
                methods[key] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode
    {
        Single
    }

    public static class SceneManager
    {
        private static string pending;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>As in Unity, the scene loads at the start of the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            pending = sceneName;
        }

        /// <summary>
        /// Loading here only destroys the root objects not marked kept and raises sceneLoaded;
        /// unlike Unity, it creates none of the scene's objects, and the log line comes from this
        /// stub, not Unity.
        /// </summary>
        internal static void LoadPending()
        {
            if (pending == null)
            {
                return;
            }
            Scene scene = new Scene { name = pending };
            pending = null;
            foreach (GameObject go in GameObject.all.Where(g => g.transform.parent == null && !g.kept).ToArray())
            {
                Object.Destroy(go);
            }
            Debug.LogFormat("Loaded scene {0}", scene.name);
            if (sceneLoaded != null)
            {
                sceneLoaded(scene, LoadSceneMode.Single);
            }
        }
    }
}
