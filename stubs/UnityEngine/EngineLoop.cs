// Stands in for the Unity engine's player loop (no Unity counterpart as a class): the host and the tests
// drive frames through EngineLoop. It keeps the scene's objects, calls the MonoBehaviour messages
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit),
// resumes coroutines, fires Invoke timers and destroys objects at the end of the frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class PendingDestroy
        {
            public Object target;
            public float time;
        }

        sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeatRate;
            public bool cancelled;
        }

        internal static bool loadingAsset;
        static int? levelToLoad;

        // Stand-in only: the host sets it to build the scene's objects again when the code calls
        // Application.LoadLevel (after the objects not kept by DontDestroyOnLoad are destroyed).
        public static Action<int> SceneBuilder;

        // Stand-in only: set by Application.Quit; the host stops running frames.
        public static bool QuitRequested { get; private set; }

        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<IFrameUpdate> frameUpdates = new List<IFrameUpdate>();
        static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static int passSerial;

        // One frame: Start of new behaviours, FixedUpdate steps, the plug-ins' UnitySendMessage, Update, coroutines and Invoke timers,
        // LateUpdate, then the end of the frame (WaitForEndOfFrame, Destroy).
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            RunPendingStarts();
            while (Time.fixedTimeValue + Time.fixedDeltaTime <= Time.timeValue && Time.fixedDeltaTime > 0f)
            {
                Time.fixedTimeValue += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    CallOnAll(m => m.FixedUpdate);
                    ResumeCoroutines(c => c.waitingOn is WaitForFixedUpdate);
                }
                finally
                {
                    Time.inFixedStep = false;
                }
                RunPendingStarts();
            }
            UnityPlayer.Deliver();
            CallOnAll(m => m.Update);
            foreach (IFrameUpdate f in frameUpdates.ToArray())
            {
                if (!((Object)f).destroyed)
                    f.FrameUpdate();
            }
            ResumeCoroutines(UpdateWaitOver);
            RunInvokes();
            RunPendingStarts();
            CallOnAll(m => m.LateUpdate);
            RunDestroys();
            ResumeCoroutines(c => c.waitingOn is WaitForEndOfFrame);
            RunDestroys();
            if (levelToLoad.HasValue)
                RunLoadLevel();
            Input.EndFrame();
            Compact();
        }

        public static int RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++)
                Frame(deltaTime);
            return count;
        }

        // Runs frames until done() holds (checked before each frame); true when it did.
        // While a WWW is still loading in the background, each frame also waits a millisecond of real time.
        public static bool RunUntil(Func<bool> done, int maxFrames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                    return true;
                Frame(deltaTime);
                if (System.Threading.Volatile.Read(ref loadsInFlight) > 0)
                    System.Threading.Thread.Sleep(1);
            }
            return done();
        }

        internal static int loadsInFlight;

        // Stand-in only: a WWW is still loading in the background.
        public static bool Loading
        {
            get { return System.Threading.Volatile.Read(ref loadsInFlight) > 0; }
        }

        // Destroys every object and resets Time, Input, PlayerPrefs (in memory) and the other engine state.
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (!go.destroyed && (object)go.transform.parentTransform == null)
                    DestroyGameObject(go);
            }
            sceneObjects.Clear();
            behaviours.Clear();
            frameUpdates.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            destroys.Clear();
            invokes.Clear();
            loadingAsset = false;
            levelToLoad = null;
            QuitRequested = false;
            Time.Reset();
            ResetHooks.Run();
        }

        internal static void Quit()
        {
            if (QuitRequested)
                return;
            QuitRequested = true;
            // Only OnApplicationQuit is sent here and every object stays alive, whereas Unity goes
            // on to send OnDisable and OnDestroy as the player shuts down.
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed)
                    Call(mb, LifeMethods.Of(mb).OnApplicationQuit, null);
            }
        }

        // Like Unity, the level loads at the end of the frame.
        internal static void LoadLevel(int index)
        {
            levelToLoad = index;
        }

        static void RunLoadLevel()
        {
            int index = levelToLoad.Value;
            levelToLoad = null;
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (!go.destroyed && (object)go.transform.parentTransform == null && !go.dontDestroyOnLoad)
                    DestroyGameObject(go);
            }
            // The new scene is built without any OnLevelWasLoaded message, unlike Unity, which
            // sends it to the loaded objects after Application.LoadLevel.
            if (SceneBuilder != null)
                SceneBuilder(index);
        }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset)
                sceneObjects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (!go.destroyed)
                    yield return go;
            }
        }

        internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        yield return c;
                }
            }
        }

        // A component just added by AddComponent: Awake and OnEnable at once when its object is active.
        internal static void ComponentAdded(Component c)
        {
            Track(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null && !c.gameObject.isAsset && c.gameObject.activeInHierarchy)
                AwakeAndEnable(mb);
        }

        internal static void Track(Component c)
        {
            if (c.gameObject.isAsset)
                return;
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
                behaviours.Add(mb);
            IFrameUpdate f = c as IFrameUpdate;
            if (f != null)
                frameUpdates.Add(f);
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, LifeMethods.Of(mb).Awake, null);
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
                return;
            mb.onEnableCalled = true;
            if (!mb.started)
                pendingStart.Add(mb);
            Call(mb, LifeMethods.Of(mb).OnEnable, null);
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled)
                return;
            mb.onEnableCalled = false;
            Call(mb, LifeMethods.Of(mb).OnDisable, null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if ((object)mb == null || (object)mb.gameObject == null || mb.gameObject.isAsset || mb.destroyed)
                return;
            if (mb.enabled && mb.gameObject.activeInHierarchy)
                AwakeAndEnable(mb);
            else if (!mb.enabled)
                Disable(mb);
        }

        // The object's activeInHierarchy changed: OnEnable (and a first Awake) or OnDisable down its tree.
        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset)
                return;
            List<GameObject> tree = new List<GameObject>(go.transform.SelfAndDescendants());
            foreach (MonoBehaviour mb in LiveBehaviours(tree))
            {
                if (nowActive)
                {
                    if (mb.gameObject.activeInHierarchy)
                        AwakeAndEnable(mb);
                }
                else if (!mb.gameObject.activeInHierarchy)
                {
                    Disable(mb);
                    StopCoroutines(mb, co => true);
                }
            }
        }

        // The behaviours of a tree that are not destroyed, parents first.
        static IEnumerable<MonoBehaviour> LiveBehaviours(List<GameObject> tree)
        {
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null && !mb.destroyed)
                        yield return mb;
                }
            }
        }

        static void RunPendingStarts()
        {
            while (pendingStart.Count > 0)
            {
                List<MonoBehaviour> list = pendingStart;
                pendingStart = new List<MonoBehaviour>();
                foreach (MonoBehaviour mb in list)
                {
                    if (mb.started || mb.destroyed || !mb.onEnableCalled)
                        continue;
                    mb.started = true;
                    object result = Call(mb, LifeMethods.Of(mb).Start, null);
                    IEnumerator routine = result as IEnumerator;
                    if (routine != null && mb.gameObject.activeInHierarchy)
                        StartCoroutine(mb, routine);
                }
            }
        }

        static void CallOnAll(Func<LifeMethods, MethodInfo> which)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started || !mb.onEnableCalled || mb.destroyed)
                    continue;
                MethodInfo m = which(LifeMethods.Of(mb));
                if (m != null)
                    Call(mb, m, null);
            }
        }

        // Calls a message method; like Unity, an exception is logged and the loop goes on.
        internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null)
                return null;
            if (m.GetParameters().Length == 0)
                args = null;
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner) && which(c))
                    c.done = true;
            }
        }

        // Runs the coroutine up to its next yield; a yielded IEnumerator runs nested, in place.
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done)
                    return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        ResumeWaitersOf(c);
                    }
                    continue;
                }
                object yielded = top.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingOn = yielded;
                c.yieldFrame = Time.frameCount;
                c.yieldSerial = passSerial;
                WaitForSeconds wait = yielded as WaitForSeconds;
                if (wait != null)
                    c.resumeTime = Time.time + wait.seconds;
                return;
            }
        }

        // A coroutine that yielded another one goes on as soon as that one ends, like Unity.
        static void ResumeWaitersOf(Coroutine finished)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && ReferenceEquals(c.waitingOn, finished))
                    Step(c);
            }
        }

        static bool UpdateWaitOver(Coroutine c)
        {
            object w = c.waitingOn;
            if (w is WaitForEndOfFrame || w is WaitForFixedUpdate)
                return false;
            Coroutine other = w as Coroutine;
            if (other != null)
                return other.done;
            AsyncOperation op = w as AsyncOperation;
            if (op != null)
                return op.isDone;
            if (Time.frameCount <= c.yieldFrame)
                return false;
            return !(w is WaitForSeconds) || Time.time >= c.resumeTime;
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            int pass = ++passSerial;
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.yieldSerial >= pass)
                    continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                if (ready(c))
                    Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Invoke and InvokeRepeating

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeatRate)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeatRate = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            foreach (InvokeEntry e in invokes)
            {
                if (ReferenceEquals(e.target, target) && (method == null || e.method == method))
                    e.cancelled = true;
            }
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled || e.target.destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.time < e.time)
                    continue;
                if (e.repeatRate > 0f)
                    e.time += e.repeatRate;
                else
                    e.cancelled = true;
                MethodInfo m = MessageMethods.Find(e.target.GetType(), e.method, null);
                if (m == null)
                    Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
                else
                    Call(e.target, m, null);
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        // Destroying

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new PendingDestroy { target = obj, time = Time.time + delay });
        }

        static void RunDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (PendingDestroy d in destroys.ToArray())
                {
                    if (d.time > Time.time)
                        continue;
                    destroys.Remove(d);
                    if (!d.target.destroyed)
                        d.target.DestroyNow();
                    any = true;
                }
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed)
                return;
            List<GameObject> tree = new List<GameObject>(go.transform.SelfAndDescendants());
            foreach (MonoBehaviour mb in LiveBehaviours(tree))
                Disable(mb);
            foreach (MonoBehaviour mb in LiveBehaviours(tree))
            {
                if (mb.awoken)
                    Call(mb, LifeMethods.Of(mb).OnDestroy, null);
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components)
                    Forget(c);
                g.destroyed = true;
            }
            Transform parent = go.transform.parentTransform;
            if ((object)parent != null)
            {
                parent.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
        }

        internal static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                Disable(mb);
                if (mb.awoken)
                    Call(mb, LifeMethods.Of(mb).OnDestroy, null);
            }
            Forget(c);
            if ((object)c.gameObject != null)
                c.gameObject.components.Remove(c);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb == null)
                return;
            StopCoroutines(mb, co => true);
            CancelInvoke(mb, null);
        }

        static void Compact()
        {
            sceneObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            frameUpdates.RemoveAll(f => ((Object)f).destroyed);
        }
    }

    // A stand-in component that the frame loop moves on each frame (after Update), e.g. NavMeshAgent.
    internal interface IFrameUpdate
    {
        void FrameUpdate();
    }

    // The stand-in's other static state registers here to be cleared by EngineLoop.Reset.
    internal static class ResetHooks
    {
        static readonly List<Action> hooks = new List<Action>();

        internal static void Add(Action hook)
        {
            hooks.Add(hook);
        }

        internal static void Run()
        {
            foreach (Action hook in hooks.ToArray())
                hook();
        }
    }

    // The message methods of a MonoBehaviour type, found once by reflection (private ones too,
    // the most derived declaration winning, as Unity finds them).
    internal sealed class LifeMethods
    {
        static readonly ConcurrentDictionary<Type, LifeMethods> cache = new ConcurrentDictionary<Type, LifeMethods>();

        /// <summary>
        /// Only these messages are looked up, so the frame loop never sends others that Unity
        /// sends, such as OnGUI, OnApplicationPause, OnApplicationFocus or the physics collision
        /// and trigger messages.
        /// </summary>
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;

        public static LifeMethods Of(MonoBehaviour mb)
        {
            return cache.GetOrAdd(mb.GetType(), Build);
        }

        static LifeMethods Build(Type t)
        {
            return new LifeMethods
            {
                Awake = MessageMethods.Find(t, "Awake", null),
                OnEnable = MessageMethods.Find(t, "OnEnable", null),
                Start = MessageMethods.Find(t, "Start", null),
                Update = MessageMethods.Find(t, "Update", null),
                LateUpdate = MessageMethods.Find(t, "LateUpdate", null),
                FixedUpdate = MessageMethods.Find(t, "FixedUpdate", null),
                OnDisable = MessageMethods.Find(t, "OnDisable", null),
                OnDestroy = MessageMethods.Find(t, "OnDestroy", null),
                OnApplicationQuit = MessageMethods.Find(t, "OnApplicationQuit", null),
            };
        }
    }

    internal static class MessageMethods
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // A method with no parameter, or with one that takes the value; declared on the type or a base
        // below MonoBehaviour.
        public static MethodInfo Find(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo oneArg = null;
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && value == null)
                        return m;
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                        oneArg = m;
                    else if (ps.Length == 0)
                        oneArg = oneArg ?? m;
                }
                if (oneArg != null)
                    return oneArg;
            }
            return null;
        }
    }
}
