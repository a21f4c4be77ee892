// Stand-in for Unity (not the engine): objects, components, coroutines and a player loop that runs
// the game's scripts as Unity does, with only the members that src/ calls plus what a host needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        internal virtual bool Alive => !destroyed;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.doomed.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Any object is marked here, child or root, and LoadScene checks the mark only on
            // roots, so a kept child still goes with its root; Unity accepts only root objects, or
            // components on them, and warns otherwise.
            if (go != null) go.kept = true;
        }

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.Alive, bNull = b is null || !b.Alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here: a component on a newly activated object wakes at the next
        /// frame's wake pass, whereas Unity runs Awake and OnEnable inside SetActive itself.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.requiredComponent) == null) AddComponent(required.requiredComponent);
            }
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Во время сборки сцены Awake ждёт, пока сцена не будет готова целиком
            if (!Engine.building && activeInHierarchy) component.WakeOnce();
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Alive => !destroyed && gameObject.Alive;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal void WakeOnce()
        {
            if (awake) return;
            awake = true;
            Wake();
        }

        internal virtual void Wake() { }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        readonly Action awakeCall, startCall;
        internal readonly Action updateCall, lateUpdateCall;

        public MonoBehaviour()
        {
            // Only Awake, Start, Update and LateUpdate are bound; messages Unity also sends, such
            // as OnEnable, OnDisable, OnDestroy and FixedUpdate, are never called here.
            awakeCall = Bind("Awake");
            startCall = Bind("Start");
            updateCall = Bind("Update");
            lateUpdateCall = Bind("LateUpdate");
        }

        // Unity находит эти методы по имени, какой бы ни была их видимость
        Action Bind(string method)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null) return (Action)Delegate.CreateDelegate(typeof(Action), this, info);
            }
            return null;
        }

        internal override void Wake() => awakeCall?.Invoke();

        internal void Begin()
        {
            started = true;
            startCall?.Invoke();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in Engine.coroutines)
            {
                if (coroutine.owner == this) coroutine.done = true;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float resumeAt;
        internal int steppedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready => waiting switch
        {
            WaitForSeconds _ => Time.time >= resumeAt,
            WaitForSecondsRealtime _ => Time.unscaledTime >= resumeAt,
            Coroutine other => other.done,
            _ => true
        };

        /// <summary>Runs to the next yield; a yielded IEnumerator runs nested in its place.</summary>
        internal void Advance()
        {
            steppedFrame = Time.frameCount;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                waiting = top.Current;
                if (waiting is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (waiting is WaitForSeconds scaled) resumeAt = Time.time + scaled.seconds;
                if (waiting is WaitForSecondsRealtime real) resumeAt = Time.unscaledTime + real.seconds;
                return;
            }
            done = true;
        }
    }

    /// <summary>
    /// The stand-in's player loop: scenes registered by name (the build's scene list), loaded and
    /// run one frame at a time in Unity's order.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static bool building;
        internal static string pendingScene;

        public static string sceneName { get; private set; }
        public static IReadOnlyList<GameObject> Objects => objects;
        public static Action<string> sceneLoaded;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        internal static void RequireScene(string name)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException($"Scene '{name}' couldn't be loaded: it is not in the build's scene list");
        }

        /// <summary>Destroys every object that DontDestroyOnLoad did not keep, builds the scene, then wakes it.</summary>
        public static void LoadScene(string name)
        {
            RequireScene(name);
            pendingScene = null;
            foreach (GameObject go in objects.ToArray())
            {
                // Корни, не оставленные DontDestroyOnLoad, уходят вместе с детьми
                if (go.transform.parent == null && !go.kept) Kill(go);
            }
            sceneName = name;
            building = true;
            try { scenes[name](); }
            finally { building = false; }
            ForActive(c => c.WakeOnce());
            Sweep();
            sceneLoaded?.Invoke(name);
        }

        /// <summary>
        /// One frame: Start where due, the host's UI events (as the EventSystem's Update), Update,
        /// coroutines, LateUpdate, then destroys and a scene load.
        /// </summary>
        public static void Frame(float seconds, Action uiEvents = null)
        {
            Time.Advance(seconds);
            ForActive(c => c.WakeOnce());
            ForActive(c => { if (c is MonoBehaviour b && b.enabled && !b.started) b.Begin(); });
            uiEvents?.Invoke();
            ForActive(c => { if (c is MonoBehaviour b && b.enabled && b.started) b.updateCall?.Invoke(); });
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                // Корутина, только что дошедшая до yield, продолжается не раньше следующего кадра
                if (!coroutine.done && Running(coroutine) && coroutine.steppedFrame != Time.frameCount && coroutine.Ready) coroutine.Advance();
            }
            coroutines.RemoveAll(c => c.done || !Running(c));
            ForActive(c => { if (c is MonoBehaviour b && b.enabled && b.started) b.lateUpdateCall?.Invoke(); });
            Sweep();
            if (pendingScene != null) LoadScene(pendingScene);
            Input.EndFrame();
        }

        /// <summary>Clears every object, coroutine and engine setting, for a fresh start in tests.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) Kill(go);
            coroutines.Clear();
            doomed.Clear();
            pendingScene = null;
            Time.timeScale = 1f;
            AudioListener.volume = 1f;
            AudioListener.pause = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Application.quitRequested = false;
            Input.EndFrame();
        }

        static bool Running(Coroutine coroutine) => coroutine.owner.Alive && coroutine.owner.gameObject.activeInHierarchy;

        static void ForActive(Action<Component> call)
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component component in go.components.ToArray())
                {
                    if (component.Alive && go.activeInHierarchy) call(component);
                }
            }
        }

        static void Sweep()
        {
            foreach (Object obj in doomed.ToArray())
            {
                if (obj is GameObject go) Kill(go);
                else if (obj is Component component)
                {
                    component.destroyed = true;
                    component.gameObject.components.Remove(component);
                }
            }
            doomed.Clear();
        }

        static void Kill(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            go.transform.parent?.children.Remove(go.transform);
            foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame; a name outside the build's list is an error.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.RequireScene(sceneName);
            Engine.pendingScene = sceneName;
        }
    }
}
