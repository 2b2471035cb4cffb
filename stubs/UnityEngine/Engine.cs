// Part of the engine stand-in, not an engine type: the frame loop the host and the tests drive.
// It keeps the scene's objects, calls the scripts' messages in the engine's order, runs
// coroutines and Invokes, applies Destroy at the end of the frame and loads scenes; a reset (Init)
// destroys the objects left, as the engine does when it quits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Engine
    {
        /// Simulated seconds per frame (unscaled); FixedUpdate runs at Time.fixedDeltaTime.
        public const float FrameTime = 0.02f;

        /// Whether Debug output is written to the console (the host: yes; tests may turn it off).
        public static bool EchoLog = true;

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<PendingLevel> s_pendingLevels = new List<PendingLevel>();
        static float s_fixedAccumulator;

        /// Every scene the game asked for, in order (a missing scene is logged as an error too).
        public static readonly List<string> LevelRequests = new List<string>();

        /// Raised after each frame (the host prints what changed on screen).
        public static event Action FrameEnded;

        internal static event Action PhysicsStep;
        internal static event Action AnimationStep;

        class PendingLevel
        {
            public string name;
            public bool additive;
            public AsyncOperation op;
        }

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        /// Resets the stand-in: no objects (the old ones destroyed), time zero, the Resources root and
        /// the save folder given; the script assemblies are where views find their component types.
        public static void Init(string resourcesRoot, string persistentDataPath, params System.Reflection.Assembly[] scriptAssemblies)
        {
            Serializer.ScriptAssemblies.Clear();
            Serializer.ScriptAssemblies.AddRange(scriptAssemblies);
            // The old objects go as they do when the engine quits (OnDisable, OnDestroy), so what
            // the scripts keep of them in static lists goes with them.
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && go.transform.parent == null)
                {
                    DestroyGameObject(go);
                }
            }
            foreach (GameObject go in s_objects.ToArray())
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components)
                {
                    c.m_destroyed = true;
                }
            }
            s_objects.Clear();
            s_invokes.Clear();
            s_coroutines.Clear();
            s_destroys.Clear();
            LevelRequests.Clear();
            s_pendingLevels.Clear();
            s_fixedAccumulator = 0f;
            Resources.Root = resourcesRoot;
            Resources.ClearCache();
            Directory.CreateDirectory(persistentDataPath);
            Application.Reset(persistentDataPath);
            PlayerPrefs.Reload();
            Time.Reset();
            Input.Reset();
            GUI.Reset();
            // The seed is fixed at zero on each reset so that runs repeat; the engine seeds its
            // generator differently at each start.
            Random.seed = 0;
            Physics.Reset();
        }

        /// Loads the first scene at once, as the engine does at start-up.
        public static void Start(string firstScene)
        {
            Application.LoadLevel(firstScene);
            LoadPendingLevel();
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// Runs frames for the given seconds of unscaled time.
        public static void Run(float seconds)
        {
            RunFrames(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)));
        }

        static readonly List<System.Threading.Tasks.Task> s_requests = new List<System.Threading.Tasks.Task>();

        /// A web request in flight. Time is simulated, so the network is taken to answer within a
        /// frame: the next frame begins once the request has finished (or after 30 s of real time).
        internal static void TrackRequest(System.Threading.Tasks.Task request)
        {
            lock (s_requests)
            {
                s_requests.Add(request);
            }
        }

        static void WaitForRequests()
        {
            System.Threading.Tasks.Task[] pending;
            lock (s_requests)
            {
                pending = s_requests.ToArray();
                s_requests.Clear();
            }
            if (pending.Length > 0)
            {
                System.Threading.Tasks.Task.WaitAll(pending, 30000);
            }
        }

        /// One frame in the engine's order.
        public static void Frame()
        {
            WaitForRequests();
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            StartPending();

            s_fixedAccumulator += Time.deltaTime;
            float delta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                CallAll("FixedUpdate");
                if (PhysicsStep != null)
                {
                    PhysicsStep();
                }
            }
            Time.EndFixedSteps(delta);

            StartPending();
            CallAll("Update");
            StepCoroutines(false);
            RunInvokes();
            if (AnimationStep != null)
            {
                AnimationStep();
            }
            CallAll("LateUpdate");
            GUI.BeginFrame();
            CallAll("OnGUI");
            GUI.EndFrame();
            StepCoroutines(true);
            RunDestroys();
            LoadPendingLevel();
            Input.EndFrame();
            if (FrameEnded != null)
            {
                FrameEnded();
            }
        }

        /// The end of the game: the engine saves the preferences and sends OnApplicationQuit.
        public static void Quit()
        {
            foreach (GameObject go in SceneObjects())
            {
                Messages.Send(go, "OnApplicationQuit", null);
            }
            PlayerPrefs.Save();
        }

        /// A tap on the UI control on the active object of that name (a button of the UI kit); a
        /// name with slashes ("Slot2/TV/HitBox") is the end of the object's path.
        public static bool PressButton(string name)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!go.m_active || !HasPath(go.transform, name))
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c is IPressable && !c.m_destroyed)
                    {
                        ((IPressable)c).Press();
                        return true;
                    }
                }
            }
            return false;
        }

        static bool HasPath(Transform t, string path)
        {
            string[] names = path.Split('/');
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || t.name != names[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// Sends a message to every script in the scene (OnApplicationPause, OnApplicationFocus ...).
        public static void SendToAll(string message, object arg)
        {
            foreach (GameObject go in SceneObjects())
            {
                Messages.Send(go, message, arg);
            }
        }

        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> list = new List<GameObject>(s_objects.Count);
            foreach (GameObject go in s_objects)
            {
                if (!go.m_destroyed)
                {
                    list.Add(go);
                }
            }
            return list;
        }

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        static bool Runs(Behaviour b)
        {
            return !b.m_destroyed && b.m_awoken && b.enabled && b.gameObject.m_active && !b.gameObject.m_isAsset;
        }

        static void CallAll(string message)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!go.m_active)
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_started && Runs(mb) && Messages.Has(mb.GetType(), message))
                    {
                        Messages.Call(mb, message, null);
                    }
                }
            }
        }

        static void StartPending()
        {
            bool again = true;
            while (again)
            {
                again = false;
                List<MonoBehaviour> pending = new List<MonoBehaviour>();
                foreach (GameObject go in SceneObjects())
                {
                    if (go.m_active)
                    {
                        foreach (Component c in go.m_components)
                        {
                            MonoBehaviour mb = c as MonoBehaviour;
                            if (mb != null && !mb.m_started && Runs(mb))
                            {
                                pending.Add(mb);
                            }
                        }
                    }
                }
                pending.Sort((a, b) => a.m_awakeOrder.CompareTo(b.m_awakeOrder));
                foreach (MonoBehaviour mb in pending)
                {
                    if (!mb.m_started && Runs(mb))
                    {
                        mb.m_started = true;
                        again = true;
                        IEnumerator routine = Messages.Call(mb, "Start", null) as IEnumerator;
                        if (routine != null)
                        {
                            StartCoroutine(mb, routine, "Start");
                        }
                    }
                }
            }
        }

        internal static Component AddComponent(GameObject go, Type type, Component unused)
        {
            foreach (object attr in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent rc = (RequireComponent)attr;
                foreach (Type required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (required != null && go.GetComponent(required) == null)
                    {
                        AddComponent(go, required, null);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(go);
            go.m_components.Add(c);
            Serializer.FillEmptyFields(c);
            if (!go.m_isAsset && go.m_active)
            {
                Awaken(c);
            }
            return c;
        }

        static int s_awakeCount;

        static void Awaken(Component c)
        {
            if (c.m_awoken || c.m_destroyed)
            {
                return;
            }
            c.m_awoken = true;
            c.m_awakeOrder = ++s_awakeCount;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Messages.Call(mb, "Awake", null);
                if (mb.enabled && !mb.m_destroyed && mb.gameObject.m_active)
                {
                    Messages.Call(mb, "OnEnable", null);
                }
            }
            else if (c is IEngineComponent)
            {
                ((IEngineComponent)c).OnAwake();
            }
        }

        /// Brings a built hierarchy (a copy or a scene root) into the scene: Awake and OnEnable
        /// for each active object, in hierarchy order.
        internal static void Activate(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(root.transform, all);
            foreach (GameObject go in all)
            {
                go.m_isAsset = false;
                Register(go);
            }
            foreach (GameObject go in all)
            {
                if (go.m_active && !go.m_destroyed)
                {
                    foreach (Component c in go.m_components.ToArray())
                    {
                        Awaken(c);
                    }
                }
            }
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform child in t.ChildList())
            {
                Collect(child, list);
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_active == value)
            {
                return;
            }
            go.m_active = value;
            if (go.m_isAsset || go.m_destroyed)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (value)
                {
                    if (!c.m_awoken)
                    {
                        Awaken(c);
                    }
                    else if (c is MonoBehaviour && ((MonoBehaviour)c).enabled)
                    {
                        Messages.Call((MonoBehaviour)c, "OnEnable", null);
                    }
                }
                else if (c is MonoBehaviour && c.m_awoken)
                {
                    MonoBehaviour mb = (MonoBehaviour)c;
                    StopCoroutines(mb, null);
                    if (mb.enabled)
                    {
                        Messages.Call(mb, "OnDisable", null);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb != null && mb.m_awoken && !mb.m_destroyed && mb.gameObject.m_active && !mb.gameObject.m_isAsset)
            {
                Messages.Call(mb, mb.enabled ? "OnEnable" : "OnDisable", null);
            }
        }

        // ---- Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            obj.m_leaving |= delay <= 0f;
        }

        static void RunDestroys()
        {
            if (s_destroys.Count == 0)
            {
                return;
            }
            List<KeyValuePair<Object, float>> due = s_destroys.FindAll(d => d.Value <= Time.time + 1e-5f);
            s_destroys.RemoveAll(d => d.Value <= Time.time + 1e-5f);
            foreach (KeyValuePair<Object, float> d in due)
            {
                DestroyNow(d.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                DestroyGameObject(go);
                go.transform.SetParentKeepLocal(null);
            }
            else if (comp is Transform)
            {
                // Destroying a Transform takes its whole object here, while the engine refuses to
                // destroy a Transform and logs an error.
                DestroyNow(comp.gameObject);
            }
            else if (comp != null)
            {
                DestroyComponent(comp);
                comp.gameObject.m_components.Remove(comp);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            foreach (Transform child in go.transform.ChildList())
            {
                DestroyGameObject(child.gameObject);
            }
            foreach (Component c in go.m_components.ToArray())
            {
                DestroyComponent(c);
            }
            go.m_destroyed = true;
            s_objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.m_awoken && !mb.gameObject.m_isAsset)
            {
                if (mb.enabled && mb.gameObject.m_active)
                {
                    Messages.Call(mb, "OnDisable", null);
                }
                Messages.Call(mb, "OnDestroy", null);
            }
            else if (c is IEngineComponent)
            {
                ((IEngineComponent)c).OnDestroyed();
            }
            if (mb != null)
            {
                StopCoroutines(mb, null);
                CancelInvoke(mb, null);
            }
            c.m_destroyed = true;
        }

        // ---- Invoke

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return s_invokes.Exists(i => i.target == (object)target && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            while (true)
            {
                InvokeEntry next = null;
                foreach (InvokeEntry i in s_invokes)
                {
                    if (i.time <= Time.time + 1e-5f && (next == null || i.time < next.time))
                    {
                        next = i;
                    }
                }
                if (next == null)
                {
                    return;
                }
                if (next.repeat > 0f)
                {
                    next.time += next.repeat;
                }
                else
                {
                    s_invokes.Remove(next);
                }
                if (next.target.m_destroyed)
                {
                    s_invokes.Remove(next);
                    continue;
                }
                Messages.Call(next.target, next.method, null);
            }
        }

        // ---- Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine(owner, routine, methodName);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_owner == (object)owner && (methodName == null || co.m_method == methodName))
                {
                    co.m_done = true;
                    s_coroutines.Remove(co);
                }
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                object wait = co.m_wait;
                if (co.m_done || co.m_owner.m_destroyed || (co.m_stepFrame == Time.frameCount && !(wait is WaitForEndOfFrame)))
                {
                    continue;
                }
                if (wait is WaitForEndOfFrame)
                {
                    if (!endOfFrame)
                    {
                        continue;
                    }
                }
                else if (endOfFrame)
                {
                    continue;
                }
                else if (wait is WaitForSeconds)
                {
                    if (Time.time + 1e-5f < ((WaitForSeconds)wait).m_until)
                    {
                        continue;
                    }
                }
                else if (wait is Coroutine)
                {
                    if (!((Coroutine)wait).m_done)
                    {
                        continue;
                    }
                }
                else if (wait is IAsyncWait)
                {
                    if (!((IAsyncWait)wait).isDone)
                    {
                        continue;
                    }
                }
                // Anything yielded that no branch above handles lands here, including a
                // WaitForFixedUpdate, and resumes in the pass after Update; the engine resumes a
                // WaitForFixedUpdate after the next FixedUpdate instead.
                Step(co);
            }
            s_coroutines.RemoveAll(c => c.m_done || c.m_owner.m_destroyed);
        }

        static void Step(Coroutine co)
        {
            co.m_stepFrame = Time.frameCount;
            while (co.m_stack.Count > 0)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    co.m_stack.Clear();
                    break;
                }
                if (co.m_done)
                {
                    return;
                }
                if (!more)
                {
                    co.m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    co.m_stack.Push((IEnumerator)current);
                    continue;
                }
                if (current is WaitForSeconds)
                {
                    WaitForSeconds w = (WaitForSeconds)current;
                    w.m_until = Time.time + w.m_seconds;
                }
                co.m_wait = current;
                return;
            }
            co.m_done = true;
        }

        // ---- Scenes

        internal static AsyncOperation RequestLevel(string name, bool additive)
        {
            LevelRequests.Add(name);
            Debug.Log("[scene] load " + name + (additive ? " (additive)" : string.Empty));
            AsyncOperation op = new AsyncOperation();
            s_pendingLevels.Add(new PendingLevel { name = name, additive = additive, op = op });
            return op;
        }

        static void LoadPendingLevel()
        {
            while (s_pendingLevels.Count > 0)
            {
                PendingLevel next = s_pendingLevels[0];
                s_pendingLevels.RemoveAt(0);
                LoadLevel(next.name, next.additive);
                // Every requested scene, additive or not, is fully loaded by the end of the frame
                // that asked for it, and its operation reports done at once; the engine loads an
                // asynchronous scene over several frames.
                next.op.Finish();
            }
        }

        static void LoadLevel(string name, bool additive)
        {
            GameObject scene = Resources.LoadScene(name);
            if (scene == null)
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in SceneObjects())
                {
                    if (go.transform.parent == null && !go.m_keepOnLoad)
                    {
                        DestroyNow(go);
                    }
                }
                s_invokes.RemoveAll(i => i.target.m_destroyed);
                Application.SetLoadedLevel(name);
            }
            foreach (Transform root in scene.transform.ChildList())
            {
                Object.Instantiate(root.gameObject).name = root.name;
            }
            if (!additive)
            {
                SendToAll("OnLevelWasLoaded", Application.loadedLevel);
            }
        }
    }

    /// Engine components that react to their own creation and destruction (Animation, colliders ...).
    internal interface IEngineComponent
    {
        void OnAwake();
        void OnDestroyed();
    }

    /// A UI control the host or a test can tap by its object's name.
    internal interface IPressable
    {
        void Press();
    }

    /// Something a coroutine can wait on until it is done (WWW, AsyncOperation).
    internal interface IAsyncWait
    {
        bool isDone { get; }
    }
}
