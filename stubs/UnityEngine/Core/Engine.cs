// Stand-in for the Unity player loop: the host's entry points (scenes, frames, reset) and the hooks
// through which the stand-in's other parts (physics, input, UI, tweens, GUI) take their turn in a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        // One frame, in this order:
        //   time advances; Start of behaviours enabled since the last frame; as many fixed steps as are due
        //   (each: FixedUpdate on behaviours, then FixedStep hooks: physics moves bodies and sends trigger
        //   messages, fixed-update tweens);
        //   BeforeUpdate hooks (input devices advance, PlayerInput sends its messages); Start of behaviours
        //   enabled meanwhile; Update; coroutines; AfterUpdate hooks (tweens); LateUpdate; AfterLateUpdate
        //   hooks (UI panels: layout, pointer events, repaint); BeforeGui hooks (GUI records cleared,
        //   Event.current = Repaint); OnGUI; deferred destroys; a scene load asked for during the frame.
        // Behaviours run in [DefaultExecutionOrder] order, then in creation order.
        internal static event Action FixedStep;
        internal static event Action BeforeUpdate;
        internal static event Action AfterUpdate;
        internal static event Action AfterLateUpdate;
        internal static event Action BeforeGui;
        // Engine.Reset (tests start from nothing): each part clears its static state.
        internal static event Action Resetting;

        public static bool QuitRequested { get; internal set; }
        // While a scene's builder runs, Awake/OnEnable of what it creates wait until it ends.
        public static bool IsBuildingScene { get; private set; }

        internal const int DontDestroyHandle = -1;
        internal static GameObject creatingFor;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly Dictionary<int, string> scenes = new Dictionary<int, string>();
        internal static (string name, AsyncOperation operation)? pendingLoad;
        internal static int activeHandle;
        static readonly List<Component> behaviours = new List<Component>();
        static readonly List<(Object obj, double at)> doomed = new List<(Object, double)>();
        static readonly Dictionary<Type, Messages> messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int lastHandle;
        static long lastSeq;
        static bool dirty;

        // The other parts hook into the frame from their static constructors: all of them run here.
        static Engine()
        {
            Init();
            foreach (var type in typeof(Engine).Assembly.GetTypes())
                if (type != typeof(Engine) && !type.ContainsGenericParameters && type.TypeInitializer != null)
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        internal static int TargetScene => IsBuildingScene ? lastHandle : activeHandle;
        internal static string SceneName(string nameOrPath) => Path.GetFileNameWithoutExtension(nameOrPath);

        // ---- host API ----

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        // Scene GameObjects (prefab assets excluded), in creation order.
        public static GameObject[] Objects => objects.FindAll(go => !go.destroyed && go.sceneHandle != 0).ToArray();

        // A prefab asset: outside every scene, never updated, found or awoken; only copied by Instantiate.
        public static GameObject CreatePrefab(string name, Transform parent = null)
        {
            var go = new GameObject(name, 0, true);
            if (parent is not null) go.transform.SetParent(parent, false);
            return go;
        }

        public static void Start(params Assembly[] gameAssemblies)
        {
            var found = new List<(int rank, MethodInfo method)>();
            var rank = new[] { 4, 3, 1, 2, 0 };
            foreach (var assembly in gameAssemblies)
                foreach (var type in assembly.GetTypes())
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } a) found.Add((rank[(int)a.loadType], m));
            found.Sort((x, y) => x.rank.CompareTo(y.rank));
            foreach (var (_, m) in found) Call(null, m, null);
        }

        // Single mode, at once: every object of the loaded scenes but DontDestroyOnLoad ones is destroyed,
        // then the new scene is built.
        public static void LoadScene(string nameOrPath)
        {
            var name = SceneName(nameOrPath);
            var build = builders[name];
            // OnDestroy may create objects: they go too.
            for (bool left = true; left;)
            {
                left = false;
                foreach (var go in objects.ToArray())
                    if (!go.destroyed && go.sceneHandle > 0) { DestroyNow(go.transform.root.gameObject); left = true; }
            }
            foreach (var handle in new List<int>(scenes.Keys)) if (handle > 0) scenes.Remove(handle);
            Purge();
            scenes[++lastHandle] = name;
            activeHandle = lastHandle;
            IsBuildingScene = true;
            try { build(); }
            finally { IsBuildingScene = false; }
            var all = new List<Component>();
            foreach (var go in objects.ToArray()) all.AddRange(go.components);
            all.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.seq.CompareTo(b.seq));
            foreach (var c in all) Sync(c);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDelta = deltaTime;
            Time.unscaledNow += deltaTime;
            Time.delta = deltaTime * Time.timeScale;
            Time.now += Time.delta;
            StartPass();
            while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-7)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try { Run(m => m.FixedUpdate); Hook(FixedStep); }
                finally { Time.inFixedStep = false; }
            }
            Hook(BeforeUpdate);
            StartPass();
            Run(m => m.Update);
            RunCoroutines();
            Hook(AfterUpdate);
            Run(m => m.LateUpdate);
            Hook(AfterLateUpdate);
            Hook(BeforeGui);
            Run(m => m.OnGUI);
            for (int i = 0; i < doomed.Count; i++)
                if (doomed[i].at <= Time.now)
                {
                    var obj = doomed[i].obj;
                    doomed.RemoveAt(i--);
                    DestroyNow(obj);
                }
            Purge();
            if (pendingLoad is var (name, operation))
            {
                pendingLoad = null;
                LoadScene(name);
                operation.Complete();
            }
        }

        // Destroys everything and clears all state, so a test can start from nothing.
        public static void Reset()
        {
            DestroyAll();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            doomed.Clear();
            builders.Clear();
            scenes.Clear();
            pendingLoad = null;
            QuitRequested = false;
            IsBuildingScene = false;
            creatingFor = null;
            Time.Reset();
            Resetting?.Invoke();
            Init();
        }

        // What Unity does when the player quits: every object is disabled and destroyed, then PlayerPrefs are saved.
        public static void Shutdown()
        {
            DestroyAll();
            PlayerPrefs.Save();
        }

        static void DestroyAll()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent is null) DestroyNow(go);
        }

        static void Init()
        {
            scenes[DontDestroyHandle] = "DontDestroyOnLoad";
            scenes[++lastHandle] = "Untitled";
            activeHandle = lastHandle;
        }

        // ---- life cycle ----

        internal sealed class Messages
        {
            internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, Focus, Pause;
            internal int order;
            internal bool frame;
        }

        internal static void Register(Component c)
        {
            var type = c.GetType();
            if (!messages.TryGetValue(type, out var m))
            {
                messages[type] = m = new Messages
                {
                    Awake = Method(type, "Awake", 0), OnEnable = Method(type, "OnEnable", 0), Start = Method(type, "Start", 0),
                    FixedUpdate = Method(type, "FixedUpdate", 0), Update = Method(type, "Update", 0),
                    LateUpdate = Method(type, "LateUpdate", 0), OnGUI = Method(type, "OnGUI", 0),
                    OnDisable = Method(type, "OnDisable", 0), OnDestroy = Method(type, "OnDestroy", 0),
                    Focus = Method(type, "OnApplicationFocus", 1), Pause = Method(type, "OnApplicationPause", 1),
                    order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0,
                };
                m.frame = (m.Start ?? m.FixedUpdate ?? m.Update ?? m.LateUpdate ?? m.OnGUI ?? m.Focus ?? m.Pause) != null;
            }
            c.msgs = m;
            c.order = m.order;
            c.seq = ++lastSeq;
            if (!m.frame) return;
            int i = behaviours.Count;
            while (i > 0 && behaviours[i - 1].order > c.order) i--;
            behaviours.Insert(i, c);
        }

        // Most derived method of that name, private included; args: 0 or 1 parameters, -1 either.
        internal static MethodInfo Method(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var found)) return found;
            for (var t = type; found == null && t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && (args < 0 ? n <= 1 : n == args)) { found = m; break; }
                }
            return methods[(type, name, args)] = found;
        }

        // A game message that throws is logged; the frame goes on.
        internal static object Call(object target, MethodInfo method, object[] args)
        {
            if (method == null) return null;
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // Brings a component's Awake/OnEnable/OnDisable up to date with its object's activity and its enabled flag.
        internal static void Sync(Component c)
        {
            if (IsBuildingScene || c.destroyed || c.go.sceneHandle == 0) return;
            if (!c.awoken && c.go.activeInHierarchy)
            {
                c.awoken = true;
                Call(c, c.msgs.Awake, null);
            }
            bool live = c.awoken && !c.destroyed && c.go.activeInHierarchy && c.Enabled;
            if (live != c.enabledState)
            {
                c.enabledState = live;
                Call(c, live ? c.msgs.OnEnable : c.msgs.OnDisable, null);
            }
            if (c is MonoBehaviour mb && !c.go.activeInHierarchy) StopCoroutines(mb);
        }

        internal static void Refresh(GameObject go)
        {
            if (IsBuildingScene || go.sceneHandle == 0) return;
            var all = new List<Component>();
            foreach (var g in go.Subtree()) all.AddRange(g.components);
            foreach (var c in all) Sync(c);
        }

        internal static void SetScene(GameObject go, int handle)
        {
            foreach (var g in go.Subtree()) g.sceneHandle = handle;
            Refresh(go);
        }

        // A game callback that throws inside a part's hook (a UI click, a tween's callback) must not stop the frame.
        static void Hook(Action hook)
        {
            if (hook == null) return;
            foreach (Action part in hook.GetInvocationList())
                try { part(); }
                catch (Exception e) { Debug.LogException(e); }
        }

        static void StartPass()
        {
            foreach (var c in behaviours.ToArray())
            {
                if (c.started || !c.enabledState || c.destroyed) continue;
                c.started = true;
                Call(c, c.msgs.Focus, new object[] { true });
                Call(c, c.msgs.Pause, new object[] { false });
                if (Call(c, c.msgs.Start, null) is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
        }

        static void Run(Func<Messages, MethodInfo> pick)
        {
            foreach (var c in behaviours.ToArray())
            {
                var m = pick(c.msgs);
                if (m != null && c.started && c.enabledState && !c.destroyed) Call(c, m, null);
            }
        }

        // ---- coroutines ----

        static void RunCoroutines()
        {
            for (int i = 0; i < coroutines.Count; i++)
            {
                var co = coroutines[i];
                try { if (!co.done && Ready(co)) Advance(co); }
                catch (Exception e) { Debug.LogException(e); co.done = true; }
            }
            coroutines.RemoveAll(co => co.done);
        }

        static bool Ready(Coroutine co) => co.wait switch
        {
            WaitUntil u => u.predicate(),
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            WaitForSeconds _ => Time.frameCount > co.waitFrame && Time.now >= co.until,
            _ => Time.frameCount > co.waitFrame,
        };

        // Runs the coroutine to its next wait; a yielded IEnumerator runs nested, at once.
        internal static void Advance(Coroutine co)
        {
            try
            {
                while (!co.done)
                {
                    var top = co.stack.Peek();
                    if (!top.MoveNext())
                    {
                        co.stack.Pop();
                        if (co.stack.Count > 0) continue;
                        co.done = true;
                        // Coroutines waiting for this one go on at once.
                        foreach (var waiting in coroutines.ToArray()) if (waiting.wait == co && !waiting.done) Advance(waiting);
                        return;
                    }
                    if (co.done) return;
                    var y = top.Current;
                    if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                    co.wait = y;
                    co.waitFrame = Time.frameCount;
                    if (y is WaitForSeconds w) co.until = Time.now + w.seconds;
                    if (y is WaitUntil u && u.predicate() || y is Coroutine c && c.done) continue;
                    return;
                }
            }
            catch (Exception e) { Debug.LogException(e); co.done = true; }
        }

        static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines) if (co.owner == (object)mb) co.done = true;
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay) => doomed.Add((obj, delay > 0 ? Time.now + delay : double.MinValue));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            dirty = true;
            if (obj is GameObject go)
            {
                var tree = go.Subtree();
                foreach (var g in tree) foreach (var c in g.components.ToArray()) Kill(c);
                foreach (var g in tree) g.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                Kill(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c.destroyed) return;
            if (c.enabledState)
            {
                c.enabledState = false;
                Call(c, c.msgs.OnDisable, null);
            }
            if (c.awoken) Call(c, c.msgs.OnDestroy, null);
            c.destroyed = true;
            if (c is MonoBehaviour mb) StopCoroutines(mb);
        }

        static void Purge()
        {
            if (!dirty) return;
            dirty = false;
            behaviours.RemoveAll(c => c.destroyed);
            objects.RemoveAll(g => g.destroyed);
        }
    }
}
