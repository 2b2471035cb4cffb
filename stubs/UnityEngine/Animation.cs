// Stand-in for the engine's legacy animation (Animation, AnimationState, AnimationClip, AnimationEvent,
// WrapMode, PlayMode, QueueMode, AnimationBlendMode, AnimationCullingType). Real timing: states advance
// by deltaTime * speed each frame, stop at the clip's length unless they loop, cross-fade their
// weights, start queued clips, and fire clip events by SendMessage. Art is blank, so a clip poses
// only the bones its view gives it a place for (BonePose); nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2
    }

    public enum AnimationBlendMode
    {
        Blend = 0,
        Additive = 1
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
        BasedOnRenderers = 1,
        BasedOnClipBounds = 2,
        BasedOnUserBounds = 3
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; }
        public AnimationState animationState { get; internal set; }

        // A view may write "function" for functionName.
        string function
        {
            get { return functionName; }
            set { functionName = value; }
        }
    }

    /// Where a clip puts a bone: its local position and rotation, both ("path" from the Animation's
    /// object). A view writes "pose": [{"path": "joints01/bn_spA01", "position": [0, 0.6, 0], "rotation": [0, 0, -90]}].
    internal sealed class BonePose
    {
        public string path;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public sealed class AnimationClip : Object
    {
        static readonly AnimationEvent[] s_noEvents = new AnimationEvent[0];
        AnimationEvent[] m_events = s_noEvents;

        public AnimationClip()
        {
            frameRate = 30f;
        }

        /// <summary>
        /// Here length can be set and stays at whatever it is given, so a clip's end is just this
        /// number. In Unity length is read-only and comes from the clip's curves.
        /// </summary>
        public float length { get; set; }
        public float frameRate { get; set; }
        public WrapMode wrapMode { get; set; }

        // The array is replaced, never changed in place, so a copy made by Instantiate keeps its own.
        public AnimationEvent[] events
        {
            get { return (AnimationEvent[])m_events.Clone(); }
            set { m_events = value == null ? s_noEvents : value.Where(e => e != null).OrderBy(e => e.time).ToArray(); }
        }

        internal AnimationEvent[] EventList
        {
            get { return m_events; }
        }

        public void AddEvent(AnimationEvent evt)
        {
            events = m_events.Concat(new[] { evt }).ToArray();
        }

        internal BonePose[] pose = new BonePose[0];

        // A view may write "loop": true for wrapMode Loop.
        bool loop
        {
            get { return wrapMode == WrapMode.Loop; }
            set { wrapMode = value ? WrapMode.Loop : WrapMode.Default; }
        }
    }

    public sealed class AnimationState
    {
        readonly Animation m_owner;
        AnimationClip m_clip;
        float m_time;
        bool m_enabled;
        bool m_hasWrapMode;
        WrapMode m_wrapMode;
        internal bool m_fresh;
        internal int m_generation;
        internal float m_fadeTarget = -1f;
        internal float m_fadeRate;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            m_owner = owner;
            m_clip = clip;
            this.name = name;
            speed = 1f;
        }

        public string name { get; set; }
        public float speed { get; set; }
        public float weight { get; set; }
        public int layer { get; set; }
        /// <summary>
        /// Nothing here reads blendMode, so an Additive state moves bones the same way as a Blend
        /// state. In Unity an Additive state is added on top of the other states.
        /// </summary>
        public AnimationBlendMode blendMode { get; set; }

        public AnimationClip clip
        {
            get { return m_clip; }
            internal set { m_clip = value; }
        }

        public float length
        {
            get { return m_clip == null ? 0f : m_clip.length; }
        }

        public float time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        /// The speed in clip lengths per second.
        public float normalizedSpeed
        {
            get { return length > 0f ? speed / length : 0f; }
            set { speed = value * length; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? m_time / length : 0f; }
            set { m_time = value * length; }
        }

        /// The clip's own wrap mode unless it is Default, then the Animation's, unless set here.
        public WrapMode wrapMode
        {
            get
            {
                if (m_hasWrapMode)
                {
                    return m_wrapMode;
                }
                if (m_clip != null && m_clip.wrapMode != WrapMode.Default)
                {
                    return m_clip.wrapMode;
                }
                return m_owner.wrapMode;
            }
            set
            {
                m_hasWrapMode = true;
                m_wrapMode = value;
            }
        }

        /// Whether the state is playing; setting it true plays it without stopping the others.
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (value && !m_enabled)
                {
                    Begin();
                }
                m_enabled = value;
                m_generation++;
            }
        }

        bool Loops
        {
            get { WrapMode w = wrapMode; return w == WrapMode.Loop || w == WrapMode.PingPong; }
        }

        internal void Begin()
        {
            m_enabled = true;
            m_fresh = true;
            m_generation++;
            float len = length;
            if (speed < 0f && m_time <= 0f)
            {
                m_time = len;
            }
            else if (speed >= 0f && !Loops && len > 0f && m_time >= len)
            {
                m_time = 0f;
            }
        }

        internal void Halt()
        {
            m_enabled = false;
            m_time = 0f;
            weight = 0f;
            m_fadeTarget = -1f;
            m_generation++;
        }

        /// Advances the time; fires the clip's events passed on the way; stops at the end.
        internal void Advance(float dt, GameObject go)
        {
            float len = length;
            WrapMode mode = wrapMode;
            float prev = m_time;
            float next = prev + dt * speed;
            bool finished = false;
            bool looping = mode == WrapMode.Loop || mode == WrapMode.PingPong;
            if (!looping)
            {
                if (speed >= 0f && next >= len)
                {
                    next = len;
                    finished = mode != WrapMode.ClampForever;
                }
                else if (speed < 0f && next <= 0f)
                {
                    next = 0f;
                    finished = mode != WrapMode.ClampForever;
                }
            }
            else if (len <= 0f)
            {
                next = prev;
            }
            m_time = next;
            bool inclusive = m_fresh && speed >= 0f;
            m_fresh = false;
            int generation = m_generation;
            List<KeyValuePair<float, AnimationEvent>> due = DueEvents(prev, next, inclusive, looping && len > 0f, mode == WrapMode.PingPong, len);
            foreach (KeyValuePair<float, AnimationEvent> e in due)
            {
                if (!go || !m_owner)
                {
                    return;
                }
                e.Value.animationState = this;
                Animation.SendEvent(go, e.Value);
            }
            if (finished && generation == m_generation && m_enabled)
            {
                Halt();
            }
        }

        List<KeyValuePair<float, AnimationEvent>> DueEvents(float prev, float next, bool inclusive, bool cyclic, bool pingPong, float len)
        {
            List<KeyValuePair<float, AnimationEvent>> due = new List<KeyValuePair<float, AnimationEvent>>();
            AnimationEvent[] events = m_clip == null ? null : m_clip.EventList;
            if (events == null || events.Length == 0)
            {
                return due;
            }
            bool forward = next >= prev;
            int k0 = 0, k1 = 0;
            if (cyclic)
            {
                k0 = Mathf.FloorToInt(Mathf.Min(prev, next) / len);
                k1 = Mathf.FloorToInt(Mathf.Max(prev, next) / len);
                k0 = Math.Max(k0, k1 - 100);
            }
            for (int k = k0; k <= k1; k++)
            {
                foreach (AnimationEvent e in events)
                {
                    float u = pingPong && (k & 1) != 0 ? len - e.time : e.time;
                    if (cyclic)
                    {
                        u += k * len;
                    }
                    bool inside = forward
                        ? (inclusive ? u >= prev : u > prev) && u <= next
                        : u >= next && u < prev;
                    if (inside)
                    {
                        due.Add(new KeyValuePair<float, AnimationEvent>(u, e));
                    }
                }
            }
            return forward ? due.OrderBy(p => p.Key).ToList() : due.OrderByDescending(p => p.Key).ToList();
        }

        internal void Fade(float dt)
        {
            if (m_fadeTarget < 0f)
            {
                return;
            }
            weight = Mathf.MoveTowards(weight, m_fadeTarget, m_fadeRate * Mathf.Abs(dt));
            if (Mathf.Approximately(weight, m_fadeTarget))
            {
                weight = m_fadeTarget;
                bool stop = m_fadeTarget <= 0f;
                m_fadeTarget = -1f;
                if (stop)
                {
                    Halt();
                }
            }
        }
    }

    public class Animation : Behaviour, IEnumerable, IEngineComponent
    {
        /// The default clip (Play() plays it; playAutomatically plays it on Awake).
        public AnimationClip clip;
        /// The clips this component has, a state each (by the clip's name).
        public AnimationClip[] clips;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        /// <summary>
        /// animatePhysics is kept but never read. States always advance in the Engine.AnimationStep
        /// pass by Time.deltaTime, while Unity moves the animation into the physics loop when this
        /// is true.
        /// </summary>
        public bool animatePhysics;
        /// <summary>
        /// cullingType is kept but never read, so an enabled Animation on an active object always
        /// advances, fires its events and poses its bones. Unity stops or reduces animating for
        /// culled objects under the renderer- or bounds-based types.
        /// </summary>
        public AnimationCullingType cullingType;

        List<AnimationState> m_states;
        readonly List<AnimationState> m_queue = new List<AnimationState>();
        readonly Dictionary<Transform, Pose> m_rest = new Dictionary<Transform, Pose>();
        static readonly BonePose[] s_noPose = new BonePose[0];

        static Animation()
        {
            Engine.AnimationStep += StepAll;
        }

        static void StepAll()
        {
            float dt = Time.deltaTime;
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.m_active)
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    Animation a = c as Animation;
                    if (a != null && !a.m_destroyed && a.enabled && go.m_active)
                    {
                        a.Step(dt);
                    }
                }
            }
        }

        void IEngineComponent.OnAwake()
        {
            if (playAutomatically && clip != null)
            {
                Play();
            }
        }

        void IEngineComponent.OnDestroyed()
        {
        }

        List<AnimationState> States
        {
            get
            {
                // Built lazily from the serialized clips, so copies made by Instantiate get theirs.
                if (m_states == null)
                {
                    m_states = new List<AnimationState>();
                    if (clips != null)
                    {
                        foreach (AnimationClip c in clips)
                        {
                            if (c != null && Find(c.name) == null)
                            {
                                m_states.Add(new AnimationState(this, c, c.name));
                            }
                        }
                    }
                }
                if (clip != null && Find(clip.name) == null)
                {
                    m_states.Add(new AnimationState(this, clip, clip.name));
                }
                return m_states;
            }
        }

        AnimationState Find(string name)
        {
            foreach (AnimationState s in m_states)
            {
                if (s.name == name)
                {
                    return s;
                }
            }
            return null;
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in States)
                {
                    if (s.name == name)
                    {
                        return s;
                    }
                }
                return null;
            }
        }

        public bool isPlaying
        {
            get { return States.Exists(s => s.enabled); }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public IEnumerator GetEnumerator()
        {
            return States.ToArray().GetEnumerator();
        }

        public int GetClipCount()
        {
            return States.Count;
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s == null ? null : s.clip;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                return;
            }
            if (clip.name != newName)
            {
                clip = (AnimationClip)Instantiate(clip);
                clip.name = newName;
            }
            AnimationState s = this[newName];
            if (s != null)
            {
                s.clip = clip;
            }
            else
            {
                m_states.Add(new AnimationState(this, clip, newName));
            }
            List<AnimationClip> list = new List<AnimationClip>(clips ?? new AnimationClip[0]);
            list.RemoveAll(c => c == null || c.name == newName);
            list.Add(clip);
            clips = list.ToArray();
        }

        public void RemoveClip(string clipName)
        {
            States.RemoveAll(s => s.name == clipName);
            m_queue.RemoveAll(s => s.name == clipName);
            if (clips != null)
            {
                clips = clips.Where(c => c != null && c.name != clipName).ToArray();
            }
        }

        public void RemoveClip(AnimationClip clip)
        {
            foreach (AnimationState s in States.ToArray())
            {
                if (s.clip == clip)
                {
                    RemoveClip(s.name);
                }
            }
        }

        public bool Play()
        {
            return Play(PlayMode.StopSameLayer);
        }

        public bool Play(PlayMode mode)
        {
            return clip != null && Play(clip.name, mode);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = Lookup(animation);
            if (s == null)
            {
                return false;
            }
            StopOthers(s, mode);
            if (!s.enabled)
            {
                s.Begin();
            }
            s.weight = 1f;
            s.m_fadeTarget = -1f;
            return true;
        }

        public void CrossFade(string animation)
        {
            CrossFade(animation, 0.3f, PlayMode.StopSameLayer);
        }

        public void CrossFade(string animation, float fadeLength)
        {
            CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
        }

        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            if (fadeLength <= 0f)
            {
                Play(animation, mode);
                return;
            }
            AnimationState s = Lookup(animation);
            if (s == null)
            {
                return;
            }
            m_queue.RemoveAll(q => mode == PlayMode.StopAll || q.layer == s.layer);
            foreach (AnimationState other in States)
            {
                if (other != s && other.enabled && (mode == PlayMode.StopAll || other.layer == s.layer))
                {
                    other.m_fadeTarget = 0f;
                    other.m_fadeRate = 1f / fadeLength;
                }
            }
            if (!s.enabled)
            {
                s.Begin();
                s.weight = 0f;
            }
            s.m_fadeTarget = 1f;
            s.m_fadeRate = 1f / fadeLength;
        }

        public AnimationState PlayQueued(string animation)
        {
            return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
        }

        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            return PlayQueued(animation, queue, PlayMode.StopSameLayer);
        }

        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
        {
            AnimationState s = Lookup(animation);
            if (s == null)
            {
                return null;
            }
            if (queue == QueueMode.PlayNow || !States.Exists(o => o.enabled && o.layer == s.layer))
            {
                StartQueued(s);
            }
            else if (!m_queue.Contains(s))
            {
                m_queue.Add(s);
            }
            return s;
        }

        void StartQueued(AnimationState s)
        {
            m_queue.Remove(s);
            s.Halt();
            s.Begin();
            s.weight = 1f;
        }

        public void Stop()
        {
            m_queue.Clear();
            foreach (AnimationState s in States)
            {
                s.Halt();
            }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                m_queue.Remove(s);
                s.Halt();
            }
        }

        public void Rewind()
        {
            foreach (AnimationState s in States)
            {
                s.time = 0f;
            }
        }

        public void Rewind(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.time = 0f;
            }
        }

        /// <summary>
        /// Empty in this stub: it neither poses bones nor fires events, and bones move only during
        /// Step. Unity samples every enabled state at its current time and applies the result to
        /// the object at once.
        /// </summary>
        public void Sample()
        {
        }

        AnimationState Lookup(string name)
        {
            AnimationState s = this[name];
            if (s == null)
            {
                Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + name + "' to this animation.");
            }
            return s;
        }

        void StopOthers(AnimationState s, PlayMode mode)
        {
            m_queue.RemoveAll(q => mode == PlayMode.StopAll || q.layer == s.layer);
            foreach (AnimationState other in States)
            {
                if (other != s && other.enabled && (mode == PlayMode.StopAll || other.layer == s.layer))
                {
                    other.Halt();
                }
            }
        }

        internal void Step(float dt)
        {
            foreach (AnimationState s in States.ToArray())
            {
                if (s.enabled && !m_destroyed)
                {
                    s.Advance(dt, gameObject);
                }
            }
            foreach (AnimationState s in States.ToArray())
            {
                s.Fade(dt);
            }
            foreach (AnimationState q in m_queue.ToArray())
            {
                if (!States.Exists(o => o.enabled && o.layer == q.layer))
                {
                    StartQueued(q);
                }
            }
            PoseBones();
        }

        struct Pose
        {
            public Vector3 position;
            public Quaternion rotation;
        }

        /// A bone a clip poses moves from where it was toward the clip's place by its state's
        /// weight; it goes back once no playing state poses it.
        void PoseBones()
        {
            // States are blended in list order, each one pulling its bones toward its own pose by
            // its own weight. Layer and blendMode play no part, whereas Unity gives higher layers
            // their weight first and adds Additive states on top.
            Dictionary<Transform, Pose> at = null;
            foreach (AnimationState s in States)
            {
                foreach (BonePose p in s.clip == null ? s_noPose : s.clip.pose)
                {
                    Transform t = transform.Find(p.path);
                    if (t == null)
                    {
                        continue;
                    }
                    at = at ?? new Dictionary<Transform, Pose>();
                    if (!m_rest.ContainsKey(t))
                    {
                        m_rest[t] = new Pose { position = t.localPosition, rotation = t.localRotation };
                    }
                    Pose rest = m_rest[t];
                    Pose from = at.ContainsKey(t) ? at[t] : rest;
                    float w = s.enabled ? s.weight : 0f;
                    at[t] = new Pose { position = from.position + (p.position - rest.position) * w, rotation = Quaternion.Slerp(from.rotation, p.rotation, w) };
                }
            }
            if (at == null)
            {
                return;
            }
            foreach (KeyValuePair<Transform, Pose> bone in at)
            {
                bone.Key.localPosition = bone.Value.position;
                bone.Key.localRotation = bone.Value.rotation;
            }
        }

        /// Calls the event's function on the scripts of the object, passing the parameter its
        /// signature asks for (none, float, int, string, Object or the AnimationEvent).
        internal static void SendEvent(GameObject go, AnimationEvent e)
        {
            if (string.IsNullOrEmpty(e.functionName))
            {
                return;
            }
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed)
                {
                    continue;
                }
                MethodInfo m = EventMethod(mb.GetType(), e.functionName);
                if (m == null)
                {
                    continue;
                }
                received = true;
                object arg = null;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    if (pt == typeof(AnimationEvent)) arg = e;
                    else if (pt == typeof(float)) arg = e.floatParameter;
                    else if (pt == typeof(int)) arg = e.intParameter;
                    else if (pt == typeof(string)) arg = e.stringParameter;
                    else if (typeof(Object).IsAssignableFrom(pt)) arg = e.objectReferenceParameter;
                }
                IEnumerator routine = Messages.Call(mb, e.functionName, arg) as IEnumerator;
                if (routine != null)
                {
                    Engine.StartCoroutine(mb, routine, e.functionName);
                }
            }
            if (!received && e.messageOptions == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + (e.animationState == null ? string.Empty : e.animationState.name) + "' has no receiver! Are you missing a component?");
            }
        }

        static MethodInfo EventMethod(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                    {
                        return m;
                    }
                }
            }
            return null;
        }
    }
}
