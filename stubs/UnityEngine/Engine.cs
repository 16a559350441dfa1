// Stand-in for the Unity engine (UnityEngine): the player loop that Unity runs for a loaded scene.
// The host (example/) builds the scene, then calls Engine.Frame() once a frame. Messages are found
// by name on the most derived class, at any access level, as Unity does; an exception thrown by a
// message is logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Time here is counted, not measured, unlike Unity: every Frame() counts as exactly 1/60
    /// second of unscaled time, however much real time passes. Within a frame the order is
    /// Time.BeginFrame, Start, the fixed steps with a physics step each, Invoke calls, a second
    /// round of Start, Update, coroutines and LateUpdate. After that come one Layout pass and one
    /// event pass of OnGUI, Input.EndFrame, the delayed destroys and then FrameEnded. Nothing is
    /// rendered.
    /// </summary>
    public static class Engine
    {
        /// <summary>While true, new GameObjects are assets (prefabs): outside the scene, never sent messages.</summary>
        public static bool assetMode;
        static bool loading;
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<Type, MethodInfo[]> noMethods = new Dictionary<Type, MethodInfo[]>();
        static float fixedAccumulator;

        /// <summary>Raised after each frame, for input devices that tell pressed from held.</summary>
        public static event Action FrameEnded;

        class InvokeCall
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        internal static IEnumerable<GameObject> Roots() { return roots.ToArray(); }
        internal static IEnumerable<MonoBehaviour> Behaviours() { return behaviours.ToArray(); }

        /// <summary>The scene's root objects, for the host to show.</summary>
        public static GameObject[] SceneRoots() { return roots.ToArray(); }

        /// <summary>Builds the scene as Unity loads it: objects and fields first, then Awake and OnEnable.</summary>
        public static void LoadScene(Action build)
        {
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (GameObject root in roots.ToArray()) Wake(root);
        }

        internal static void AddRoot(GameObject g) { if (!roots.Contains(g)) roots.Add(g); }
        internal static void RemoveRoot(GameObject g) { roots.Remove(g); }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            behaviours.Add(b);
            if (!loading && c.gameObject.activeInHierarchy) WakeBehaviour(b);
        }

        /// <summary>Registers a freshly copied hierarchy and wakes what is active in it.</summary>
        internal static void Register(GameObject g)
        {
            RegisterTree(g);
            if (!loading) Wake(g);
        }
        static void RegisterTree(GameObject g)
        {
            foreach (Component c in g.components) if (c is MonoBehaviour b) behaviours.Add(b);
            foreach (Transform t in g.transform.children) RegisterTree(t.gameObject);
        }

        static void Wake(GameObject g)
        {
            if (!g.activeInHierarchy || !g.inScene) return;
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour b) WakeBehaviour(b);
            foreach (Transform t in g.transform.children.ToArray()) Wake(t.gameObject);
        }

        static void WakeBehaviour(MonoBehaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.isEnabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject g, bool nowActive)
        {
            if (!g.inScene || loading) return;
            if (nowActive) Wake(g);
            else Sleep(g);
        }

        static void Sleep(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour b)) continue;
                if (b.awoken && b.isEnabled) Send(b, "OnDisable");
                b.StopAllCoroutines();
            }
            foreach (Transform t in g.transform.children.ToArray())
                if (t.gameObject.activeSelf) Sleep(t.gameObject);
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && mi.GetParameters().Length == args) { m = mi; break; }
                }
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        /// <summary>Calls a message on a behaviour if its class has it; logs what it throws.</summary>
        internal static void Send(Behaviour b, string name, params object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), name, args.Length);
            if (m == null) return;
            try { m.Invoke(b, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        /// <summary>A message to every running behaviour of the scene, as Photon sends its callbacks.</summary>
        internal static void SendToAll(string name)
        {
            foreach (MonoBehaviour b in behaviours.ToArray()) if (Runs(b)) Send(b, name);
        }

        /// <summary>Calls the [RPC] method of that name, if the behaviour's class has one.</summary>
        internal static void SendRPC(MonoBehaviour b, string name, object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), name, args.Length);
            if (m == null || !m.IsDefined(typeof(RPC), true)) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.isEnabled && b.awoken && b.gameObject.inScene && b.gameObject.activeInHierarchy;
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started || !Runs(b)) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        static void Broadcast(string name)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && Runs(b)) Send(b, name);
        }

        // ---- the frame ----

        /// <summary>One frame of the player loop, at a fixed 60 frames a second.</summary>
        public static void Frame()
        {
            Time.BeginFrame();
            RunStarts();
            // Unlike Unity, the number of fixed steps in a frame depends only on timeScale and
            // never on fixedDeltaTime. At a timeScale of 1 there is one step each frame. At 0.5
            // the sum runs 0.5, then 1.0, so a step comes every other frame. At 2 there are two
            // steps each frame. Changing fixedDeltaTime only changes how far fixedTime moves in
            // each step.
            fixedAccumulator += Time.timeScale;
            while (fixedAccumulator >= 0.9999f)
            {
                fixedAccumulator -= 1f;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics.Step();
                Time.inFixedStep = false;
            }
            RunInvokes();
            RunStarts();
            Broadcast("Update");
            RunCoroutines();
            Broadcast("LateUpdate");
            GUI.BeginFrame();
            foreach (EventType pass in new[] { EventType.Layout, GUI.EventPassType() })
            {
                GUI.BeginPass(pass);
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.started && Runs(b)) Send(b, "OnGUI");
            }
            GUI.EndFrame();
            Input.EndFrame();
            RunDestroys();
            if (FrameEnded != null) FrameEnded();
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour b, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeCall { target = b, method = method, time = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour b, string method)
        {
            invokes.RemoveAll(i => i.target == (object)b && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour b, string method)
        {
            return invokes.Exists(i => i.target == (object)b && i.method == method);
        }
        static void RunInvokes()
        {
            foreach (InvokeCall i in invokes.ToArray())
            {
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.time) continue;
                if (i.repeat > 0f) i.time += i.repeat;
                else invokes.Remove(i);
                if (i.target.gameObject.activeInHierarchy || i.repeat <= 0f) Send(i.target, i.method);
            }
        }

        // ---- coroutines ----

        static void RunCoroutines()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.destroyed || b.coroutines.Count == 0) continue;
                foreach (Coroutine c in b.coroutines.ToArray())
                {
                    if (c.done) { b.coroutines.Remove(c); continue; }
                    if (c.Ready()) c.Step();
                    if (c.done) b.coroutines.Remove(c);
                }
            }
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> p in destroyQueue.ToArray())
            {
                if (p.Value > Time.time) continue;
                destroyQueue.Remove(p);
                DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject g)
            {
                if (g.inScene && g.activeInHierarchy) Sleep(g);
                Kill(g);
                g.transform.SetParentRaw(null);
                roots.Remove(g);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.awoken && b.isEnabled && c.gameObject.activeInHierarchy) Send(b, "OnDisable");
                    if (b.awoken) Send(b, "OnDestroy");
                    b.StopAllCoroutines();
                    behaviours.Remove(b);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Kill(GameObject g)
        {
            foreach (Transform t in g.transform.children.ToArray()) Kill(t.gameObject);
            foreach (Component c in g.components.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    if (b.awoken) Send(b, "OnDestroy");
                    b.StopAllCoroutines();
                    behaviours.Remove(b);
                }
                c.destroyed = true;
            }
            g.destroyed = true;
        }

        /// <summary>Forgets the whole scene and the engine's state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            roots.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            fixedAccumulator = 0f;
            assetMode = false;
            Time.Reset();
            Random.Reset();
            Input.Reset();
            GUI.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Physics.Reset();
            Application.openedURLs.Clear();
            AudioSource.played.Clear();
            PhotonNetwork.Reset();
            Rewired.ReInput.Reset();
            UnityEngine.Purchasing.TestStore.Reset();
            UnityEngine.Advertisements.Advertisement.Reset();
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        /// <summary>
        /// Unity's default fixed step is 0.02 seconds, but here it is 1/60, matching the one fixed
        /// step each frame at a timeScale of 1.
        /// </summary>
        public static float fixedDeltaTime = 1f / 60f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }
        internal static bool inFixedStep;
        /// <summary>
        /// deltaTime is never measured: outside a fixed step it is always 1/60 times timeScale, so
        /// a timeScale of 0.5 gives about 0.00833.
        /// </summary>
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : (1f / 60f) * timeScale; } }

        internal static void BeginFrame()
        {
            frameCount++;
            time += (1f / 60f) * timeScale;
            unscaledTime += 1f / 60f;
        }
        internal static void Reset()
        {
            timeScale = 1f;
            time = unscaledTime = fixedTime = 0f;
            frameCount = 0;
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator root;
        internal string methodName;
        internal bool done;
        object waitFor;
        float waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
            methodName = routine.GetType().Name.Split('>')[0].TrimStart('<');
        }

        internal bool Ready()
        {
            if (waitFor is WaitForSeconds) return Time.time >= waitUntil;
            if (waitFor is WWW w) return w.isDone;
            if (waitFor is Coroutine c) return c.done;
            // WaitForEndOfFrame, WaitForFixedUpdate, null and any other yielded value count as
            // ready at once. The routine therefore resumes in the next frame's coroutine pass
            // after Update. Unity instead resumes these at the end of the current frame or after a
            // fixed step.
            return true;
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object y = top.Current;
                waitFor = y;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is WaitForSeconds ws) waitUntil = Time.time + ws.seconds;
                return;
            }
        }
    }
}
