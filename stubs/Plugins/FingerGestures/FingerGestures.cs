// Stand-in for the gesture library (FingerGestures): a working replacement that turns the engine's
// touches (Input.touches) into the finger down / move begin / move / move end / up events each frame.
using System;
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
    public delegate void FingerDownEventHandler(int fingerIndex, Vector2 fingerPos);
    public delegate void FingerMoveEventHandler(int fingerIndex, Vector2 fingerPos);
    public delegate void FingerUpEventHandler(int fingerIndex, Vector2 fingerPos, float timeHeldDown);

    /// Pixels a finger must travel from where it went down before it counts as moving.
    public float moveThreshold = 5f;

    static FingerGestures s_instance;
    static FingerDownEventHandler s_down;
    static FingerMoveEventHandler s_moveBegin, s_move, s_moveEnd;
    static FingerUpEventHandler s_up;

    Finger[] m_fingers;

    class Finger
    {
        public bool down, moving;
        public Vector2 start, pos;
        public float downTime;
    }

    // A subscription brings the library into the scene, so its events are raised from then on.
    public static event FingerDownEventHandler OnFingerDown { add { s_down += value; Ensure(); } remove { s_down -= value; } }
    public static event FingerMoveEventHandler OnFingerMoveBegin { add { s_moveBegin += value; Ensure(); } remove { s_moveBegin -= value; } }
    public static event FingerMoveEventHandler OnFingerMove { add { s_move += value; Ensure(); } remove { s_move -= value; } }
    public static event FingerMoveEventHandler OnFingerMoveEnd { add { s_moveEnd += value; Ensure(); } remove { s_moveEnd -= value; } }
    public static event FingerUpEventHandler OnFingerUp { add { s_up += value; Ensure(); } remove { s_up -= value; } }

    /// The library's object, created on first use and kept across scene loads.
    public static FingerGestures Instance
    {
        get
        {
            if (!s_instance)
            {
                new GameObject("FingerGestures").AddComponent<FingerGestures>();
            }
            return s_instance;
        }
    }

    public int MaxFingers
    {
        get { return 5; }
    }

    static void Ensure()
    {
        FingerGestures unused = Instance;
    }

    void Awake()
    {
        if (s_instance && s_instance != this)
        {
            Destroy(this);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        m_fingers = new Finger[MaxFingers];
        for (int i = 0; i < m_fingers.Length; i++)
        {
            m_fingers[i] = new Finger();
        }
    }

    void Update()
    {
        bool[] seen = new bool[m_fingers.Length];
        foreach (Touch t in Input.touches)
        {
            int i = t.fingerId;
            if (i < 0 || i >= m_fingers.Length)
            {
                continue;
            }
            seen[i] = true;
            Finger f = m_fingers[i];
            if (t.phase == TouchPhase.Began)
            {
                if (f.down)
                {
                    Lift(i, f.pos);
                }
                f.down = true;
                f.moving = false;
                f.start = f.pos = t.position;
                f.downTime = Time.time;
                Raise(s_down, h => h(i, t.position));
            }
            else if (f.down)
            {
                Track(i, t.position);
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    Lift(i, t.position);
                }
            }
        }
        for (int i = 0; i < m_fingers.Length; i++)
        {
            if (m_fingers[i].down && !seen[i])
            {
                Lift(i, m_fingers[i].pos);
            }
        }
    }

    void Track(int i, Vector2 p)
    {
        Finger f = m_fingers[i];
        if (p == f.pos)
        {
            return;
        }
        f.pos = p;
        if (!f.moving)
        {
            if ((p - f.start).magnitude < moveThreshold)
            {
                return;
            }
            f.moving = true;
            Raise(s_moveBegin, h => h(i, p));
        }
        Raise(s_move, h => h(i, p));
    }

    void Lift(int i, Vector2 p)
    {
        Finger f = m_fingers[i];
        f.down = false;
        if (f.moving)
        {
            f.moving = false;
            Raise(s_moveEnd, h => h(i, p));
        }
        float held = Time.time - f.downTime;
        Raise(s_up, h => h(i, p, held));
    }

    // Handlers left by objects that are gone (a reset scene that never disabled them) are skipped.
    static void Raise<T>(T handlers, Action<T> call) where T : class
    {
        Delegate all = handlers as Delegate;
        if (all == null)
        {
            return;
        }
        foreach (Delegate d in all.GetInvocationList())
        {
            UnityEngine.Object target = d.Target as UnityEngine.Object;
            if (!ReferenceEquals(target, null) && !target)
            {
                continue;
            }
            call((T)(object)d);
        }
    }
}
