// Stand-in for the Unity player's runtime: the frame loop, lifecycle messages, coroutines, Invoke,
// the main-thread SynchronizationContext, scenes by name and Instantiate's tree cloning.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using System.Threading;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal int resumeFrame;
        internal bool done;
    }

    /// <summary>The host's side of the engine: it registers scenes, runs frames and quits.</summary>
    public static class Engine
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(float at, Action action)> timers = new List<(float, Action)>();
        static readonly List<(MonoBehaviour mb, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(string name, bool additive, AsyncOperation op)> pendingLoads = new List<(string, bool, AsyncOperation)>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        static float fixedAccumulator;
        static int loading;
        static readonly List<MonoBehaviour> loaded = new List<MonoBehaviour>();
        public static readonly MainThreadContext Context = new MainThreadContext();
        /// <summary>Hooks that packages (tweens) run after Update each frame.</summary>
        public static event Action Updated;
        public static event Action FrameEnded;
        public static bool QuitRequested { get; internal set; }

        public sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            internal int mainThread;
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == mainThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
            internal void Clear() { while (queue.TryDequeue(out _)) { } }
            internal void Pump()
            {
                var n = queue.Count;
                while (n-- > 0 && queue.TryDequeue(out var item))
                    Guard(() => item.Item1(item.Item2));
            }
        }

        /// <summary>Ends every object of every scene (DontDestroyOnLoad too) and all that runs, for a fresh start.</summary>
        public static void Reset()
        {
            // OnDestroy may make new objects (a singleton asked for): those go too.
            for (var pass = 0; pass < 3; pass++) foreach (var r in Roots().ToList()) DestroyNow(r);
            roots.Clear(); coroutines.Clear(); timers.Clear(); invokes.Clear(); pendingDestroy.Clear(); pendingLoads.Clear(); loaded.Clear();
            Scene.loaded.Clear(); Scene.active = null;
            QuitRequested = false;
            Context.Clear();
        }

        /// <summary>Makes this thread the main thread: async continuations come back to it.</summary>
        public static void Install()
        {
            Context.mainThread = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static void RegisterScene(string name, Action builder) => sceneBuilders[name] = builder;

        /// <summary>Loads a scene at once, as the player does for the first scene.</summary>
        public static void StartScene(string name) { LoadNow(name, false); }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---------- registry ----------
        internal static void Register(GameObject go) => roots.Add(go);
        internal static void Root(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void Unroot(GameObject go) => roots.Remove(go);
        public static IEnumerable<GameObject> Roots() => roots.Where(r => r).ToList();
        internal static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (var r in Roots())
                foreach (var t in r.GetComponentsInChildren<Transform>(includeInactive))
                {
                    if (t.gameObject is T g) yield return g;
                    foreach (var c in t.gameObject.components.ToList())
                        if (c is T tc && c && (includeInactive || !(c is Behaviour b) || b.enabled)) yield return tc;
                }
        }
        internal static IEnumerable<MonoBehaviour> Behaviours() => FindAll<MonoBehaviour>(false).ToList();

        public static GameObject Find(string path)
        {
            var parts = path.TrimStart('/').Split('/');
            foreach (var r in Roots())
                foreach (var t in r.GetComponentsInChildren<Transform>(false))
                    if (t.name == parts[0] && (!path.StartsWith("/") || t.parent == null))
                    {
                        var found = parts.Length == 1 ? t : t.Find(string.Join("/", parts.Skip(1)));
                        if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    }
            return null;
        }

        // ---------- messages ----------
        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        internal static object CallMethod(object target, string name, object arg)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return null;
            var args = m.GetParameters().Length == 1 ? new[] { arg } : null;
            try
            {
                var result = m.Invoke(target, args);
                // Only Start and OnApplicationQuit are stepped as coroutines. Any other message
                // that returns IEnumerator, such as a collision message Unity would start as a
                // coroutine, is called, but its iterator never runs past creation.
                if (result is IEnumerator e && target is MonoBehaviour mb && m.ReturnType == typeof(IEnumerator) && IsMessage(name))
                    StartCoroutine(mb, e);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }
        static bool IsMessage(string name) => name == "Start" || name == "OnApplicationQuit";

        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken || !mb) return;
            mb.awoken = true;
            CallMethod(mb, "Awake", null);
        }
        static void Enable(MonoBehaviour mb)
        {
            if (mb.enabledCalled || !mb || !mb.enabled || !mb.gameObject.activeInHierarchy) return;
            mb.enabledCalled = true;
            CallMethod(mb, "OnEnable", null);
        }
        static void Disable(MonoBehaviour mb)
        {
            if (!mb.enabledCalled) return;
            mb.enabledCalled = false;
            CallMethod(mb, "OnDisable", null);
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy) return;
            if (loading > 0) { loaded.Add(mb); return; }
            Awake(mb);
            Enable(mb);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            var now = go.activeInHierarchy;
            if (now == wasActive) return;
            var all = go.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.gameObject.activeInHierarchy == now).ToList();
            if (now)
            {
                if (loading > 0) { loaded.AddRange(all); return; }
                foreach (var mb in all) { Awake(mb); Enable(mb); }
            }
            else
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    Disable(mb);
                    coroutines.RemoveAll(c => c.owner == mb);
                }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) { Awake(mb); Enable(mb); }
            else Disable(mb);
        }

        // ---------- destroy ----------
        internal static void Destroy(Object o) { if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o); }
        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Disable(mb);
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                    if (mb.awoken) CallMethod(mb, "OnDestroy", null);
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                {
                    foreach (var c in t.gameObject.components) { c.destroyed = true; coroutines.RemoveAll(x => x.owner == c); }
                    t.gameObject.destroyed = true;
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb) { Disable(mb); if (mb.awoken) CallMethod(mb, "OnDestroy", null); }
                coroutines.RemoveAll(x => x.owner == c);
                c.gameObject?.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            if (routine == null) { co.done = true; return co; }
            co.stack.Push(routine);
            // Started from another thread (a socket's callback): it begins on the loop, where coroutines run.
            if (Thread.CurrentThread.ManagedThreadId != Context.mainThread) { Context.Post(_ => { coroutines.Add(co); Step(co); }, null); return co; }
            coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && c.stack.Contains(routine)).ToList()) StopCoroutine(owner, co);
        }
        internal static void StopCoroutine(MonoBehaviour owner, string method)
        {
            // This matches any of the owner's coroutines whose iterator type's name holds the
            // method's name in angle brackets, however the coroutine was started. Unity's string
            // overload stops only coroutines that were started by name.
            foreach (var co in coroutines.Where(c => c.owner == owner && c.stack.Any(e => e.GetType().Name.Contains("<" + method + ">"))).ToList()) StopCoroutine(owner, co);
        }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner).ToList()) StopCoroutine(owner, co);
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (!more) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = y;
                co.resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime wr) co.resumeAt = Time.realtimeSinceStartup + wr.waitTime;
                return;
            }
        }
        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        static bool Ready(Coroutine co, bool endOfFrame, bool fixedStep)
        {
            switch (co.waitingOn)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForFixedUpdate _: return fixedStep;
                case WaitForSeconds _: return !endOfFrame && !fixedStep && Time.time >= co.resumeAt;
                case WaitForSecondsRealtime _: return !endOfFrame && !fixedStep && Time.realtimeSinceStartup >= co.resumeAt;
                case CustomYieldInstruction c: return !endOfFrame && !fixedStep && !c.keepWaiting;
                case Coroutine other: return !endOfFrame && !fixedStep && other.done;
                case AsyncOperation op: return !endOfFrame && !fixedStep && op.isDone;
                // Yielding a Task waits here until the task completes. A Unity coroutine does not
                // understand a Task and resumes after one frame.
                case System.Threading.Tasks.Task task: return !endOfFrame && !fixedStep && task.IsCompleted;
                default: return !endOfFrame && !fixedStep && Time.frameCount >= co.resumeFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame, bool fixedStep)
        {
            foreach (var co in coroutines.ToList())
                if (!co.done && co.owner && Ready(co, endOfFrame, fixedStep)) Step(co);
            coroutines.RemoveAll(c => c.done || !c.owner);
        }

        // ---------- Invoke and timers ----------
        internal static void Later(float delay, Action action) => timers.Add((Time.time + delay, action));
        internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat) => invokes.Add((mb, method, Time.time + time, repeat));
        internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.mb == mb && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => invokes.Any(i => i.mb == mb && i.method == method);

        static void RunTimers()
        {
            foreach (var t in timers.Where(t => t.at <= Time.time).ToList()) { timers.Remove(t); Guard(t.action); }
            foreach (var inv in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (!inv.mb) continue;
                if (inv.repeat > 0) invokes.Add((inv.mb, inv.method, inv.at + inv.repeat, inv.repeat));
                if (inv.mb.isActiveAndEnabled || inv.repeat <= 0) CallMethod(inv.mb, inv.method, null);
            }
        }

        // ---------- scenes ----------
        internal static void QueueLoad(string name, bool additive, AsyncOperation op) => pendingLoads.Add((name, additive, op));

        static void LoadNow(string name, bool additive, AsyncOperation op = null)
        {
            if (!sceneBuilders.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded."); return; }
            if (!additive)
                foreach (var r in Roots().Where(r => r.sceneValue != Scene.dontDestroy).ToList()) DestroyNow(r);
            var previous = Scene.active;
            var scene = new Scene(name);
            Scene.loaded.Add(scene);
            Scene.active = scene;
            loading++;
            try { build(); }
            finally { loading--; }
            if (additive) Scene.active = previous ?? scene;
            Scene.loaded.RemoveAll(s => !additive && s != scene);
            var awake = loaded.ToList(); loaded.Clear();
            foreach (var mb in awake.Where(m => m && m.gameObject.activeInHierarchy)) { Awake(mb); Enable(mb); }
            if (op != null) op.Complete();
        }

        internal static void Unload(string name, AsyncOperation op)
        {
            foreach (var r in Roots().Where(r => r.sceneValue?.name == name).ToList()) DestroyNow(r);
            Scene.loaded.RemoveAll(s => s.name == name);
            if (Scene.active?.name == name) Scene.active = Scene.loaded.LastOrDefault();
            op.Complete();
        }

        // ---------- the frame ----------
        static float lastRealtime;
        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds of game time.</summary>
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            // The host's deltaTime is used as given and is not capped by a maximum delta time as
            // in Unity. A 5-second frame with a 0.02 fixedDeltaTime therefore runs 250 FixedUpdate
            // steps in the loop below.
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;
            // Real time is kept at least the previous value plus this frame's delta. Frames run
            // faster than the wall clock still move WaitForSecondsRealtime on, unlike Unity, where
            // it follows the clock alone. Example: a 0.1-second frame run 1 ms after the last one
            // still adds 0.1 seconds.
            Time.realtimeSinceStartup = Math.Max((float)clock.Elapsed.TotalSeconds, lastRealtime + deltaTime);
            lastRealtime = Time.realtimeSinceStartup;

            Context.Pump();
            foreach (var mb in Behaviours())
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled) { mb.started = true; CallMethod(mb, "Start", null); }

            fixedAccumulator += Time.deltaTime;
            var updateTime = Time.time;
            Time.inFixedTimeStep = true;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                foreach (var mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) CallMethod(mb, "FixedUpdate", null);
                RunCoroutines(false, true);
                if (Physics.autoSimulation) Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.inFixedTimeStep = false;

            foreach (var mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) CallMethod(mb, "Update", null);
            RunTimers();
            RunCoroutines(false, false);
            Guard(() => Updated?.Invoke());
            foreach (var mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) CallMethod(mb, "LateUpdate", null);
            RunCoroutines(true, false);

            foreach (var o in pendingDestroy.ToList()) { pendingDestroy.Remove(o); DestroyNow(o); }
            foreach (var load in pendingLoads.ToList())
            {
                pendingLoads.Remove(load);
                if (load.name == null) Unload(load.op.sceneName, load.op);
                else LoadNow(load.name, load.additive, load.op);
            }
            Guard(() => FrameEnded?.Invoke());
            Input.EndFrame();
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, as the player does on exit.</summary>
        public static void Quit()
        {
            // Only OnApplicationQuit is sent, disabled behaviours included. Unity goes on to
            // disable and destroy every object, so OnDisable and OnDestroy would follow; here
            // nothing is destroyed unless the host calls Reset.
            foreach (var mb in FindAll<MonoBehaviour>(true).ToList()) CallMethod(mb, "OnApplicationQuit", null);
        }

        // ---------- Instantiate ----------
        internal static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original is GameObject go) return CloneTree(go, parent, worldStays);
            if (original is Component c)
            {
                CloneTree(c.gameObject, parent, worldStays, out var map);
                return map[c];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            foreach (var f in Fields(original.GetType())) f.SetValue(copy, CopyValue(f.GetValue(original), new Dictionary<Object, Object>()));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, bool worldStays) => CloneTree(original, parent, worldStays, out _);

        static GameObject CloneTree(GameObject original, Transform parent, bool worldStays, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            loading++;
            GameObject root;
            try
            {
                root = CopyObjects(original, map);
                root.name = original.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform))
                        foreach (var f in Fields(from.GetType())) f.SetValue(pair.Value, CopyValue(f.GetValue(from), map));
                if (parent != null) root.transform.SetParent(parent, worldStays);
                if (!worldStays || parent == null)
                {
                    root.transform.localPosition = original.transform.localPosition;
                    root.transform.localRotation = original.transform.localRotation;
                }
            }
            finally { loading--; }
            var awake = root.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.gameObject.activeInHierarchy).ToList();
            loaded.RemoveAll(awake.Contains);
            if (loading == 0) foreach (var mb in awake) { Awake(mb); Enable(mb); }
            else loaded.AddRange(awake);
            return root;
        }

        static GameObject CopyObjects(GameObject original, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name, original.transform is RectTransform) { tag = original.tag, layer = original.layer };
            go.activeSelfValue = original.activeSelfValue;
            map[original] = go;
            map[original.transform] = go.transform;
            var from = original.transform; var to = go.transform;
            to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
            if (from is RectTransform rf && to is RectTransform rt)
            {
                rt.sizeDelta = rf.sizeDelta; rt.anchorMin = rf.anchorMin; rt.anchorMax = rf.anchorMax; rt.pivot = rf.pivot;
                rt.offsetMin = rf.offsetMin; rt.offsetMax = rf.offsetMax;
            }
            foreach (var c in original.components.Where(c => !(c is Transform) && c).ToList())
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                map[c] = copy;
            }
            foreach (var child in from.children.ToList())
            {
                var cc = CopyObjects(child.gameObject, map);
                roots.Remove(cc);
                cc.transform.SetParentSilently(to);
            }
            return go;
        }

        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(object) };

        /// <summary>The fields that Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        static List<FieldInfo> Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            // For types declared in a namespace, every non-delegate instance field is copied,
            // including private, readonly and [NonSerialized] ones. That is more than Unity
            // serializes; the rules in the summary hold only for types with no namespace.
            for (var t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType) && (t.Namespace != null
                        || !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))))));
            return fieldCache[type] = list;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map));
                    return list;
                case Events.UnityEventBase ev: return ev.CloneFor(map);
            }
            var type = value.GetType();
            // Value types, types that are not [Serializable] and System types are shared, not
            // copied. A public Dictionary field, for example, ends up as the same instance in the
            // clone and the original, where Unity would not carry it over at all.
            if (type.IsValueType || !type.IsSerializable || type.Namespace?.StartsWith("System") == true) return value;
            var copy = Activator.CreateInstance(type, true);
            foreach (var f in Fields(type)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
            return copy;
        }
    }
}
