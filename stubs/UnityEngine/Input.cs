// Stand-in for the engine's Input (UnityEngine): mouse, keys and touches that the host or a test
// queues (a tap, a drag, a key press); each queued step is what the device reports in one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly Queue<Touch[]> s_touchSteps = new Queue<Touch[]>();
        static readonly Queue<KeyValuePair<KeyCode, bool>> s_keySteps = new Queue<KeyValuePair<KeyCode, bool>>();
        static Touch[] s_touches = new Touch[0];
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static bool s_mouseHeld, s_mouseDown, s_mouseUp;

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Both are fixed in this stub, unlike Unity, which reads them from the device.
        /// </summary>
        public static Vector3 acceleration { get { return new Vector3(0f, 0f, -1f); } }
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.LandscapeLeft; } }

        public static Touch[] touches
        {
            get { return (Touch[])s_touches.Clone(); }
        }

        public static int touchCount
        {
            get { return s_touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        /// <summary>
        /// Only button 0 is tracked, driven by finger 0 of the queued touches; Unity also reports
        /// the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button)
        {
            return button == 0 && s_mouseHeld;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_mouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && s_mouseUp;
        }

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_up.Contains(key);
        }

        public static bool GetKey(string name)
        {
            return GetKey(KeyCodes.Parse(name));
        }

        public static bool GetKeyDown(string name)
        {
            return GetKeyDown(KeyCodes.Parse(name));
        }

        public static bool GetKeyUp(string name)
        {
            return GetKeyUp(KeyCodes.Parse(name));
        }

        public static bool anyKey
        {
            get { return s_held.Count > 0 || s_mouseHeld; }
        }

        public static bool anyKeyDown
        {
            get { return s_down.Count > 0 || s_mouseDown; }
        }

        /// <summary>
        /// Always 0 in this stub; Unity reads the named axis from its input settings.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        /// Queues a tap: the finger goes down at (x, y) (pixels from the bottom left) in one frame
        /// and up in the next.
        public static void QueueTap(float x, float y)
        {
            QueueDrag(new Vector2(x, y), new Vector2(x, y), 0);
        }

        /// Queues a drag from one point to another over the given number of moving frames.
        public static void QueueDrag(Vector2 from, Vector2 to, int moveFrames)
        {
            QueueDrag(new[] { from, to }, moveFrames);
        }

        /// Queues a drag through the points in turn, over the given number of moving frames each.
        public static void QueueDrag(Vector2[] points, int moveFrames)
        {
            Vector2 last = points[0];
            s_touchSteps.Enqueue(new[] { new Touch { fingerId = 0, position = last, phase = TouchPhase.Began, tapCount = 1 } });
            for (int k = 1; k < points.Length; k++)
            {
                for (int i = 1; i <= moveFrames; i++)
                {
                    Vector2 p = Vector2.Lerp(points[k - 1], points[k], (float)i / moveFrames);
                    s_touchSteps.Enqueue(new[] { new Touch { fingerId = 0, position = p, deltaPosition = p - last, phase = TouchPhase.Moved, tapCount = 1 } });
                    last = p;
                }
            }
            Vector2 to = points[points.Length - 1];
            s_touchSteps.Enqueue(new[] { new Touch { fingerId = 0, position = to, deltaPosition = to - last, phase = TouchPhase.Ended, tapCount = 1 } });
        }

        /// Queues a key press: down in one frame, up in the next.
        public static void QueueKey(KeyCode key)
        {
            s_keySteps.Enqueue(new KeyValuePair<KeyCode, bool>(key, true));
            s_keySteps.Enqueue(new KeyValuePair<KeyCode, bool>(key, false));
        }

        /// Holds a key down (or lets it go) from the next frame on.
        public static void HoldKey(KeyCode key, bool held)
        {
            s_keySteps.Enqueue(new KeyValuePair<KeyCode, bool>(key, held));
        }

        internal static void Reset()
        {
            s_touchSteps.Clear();
            s_keySteps.Clear();
            s_touches = new Touch[0];
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_mouseHeld = s_mouseDown = s_mouseUp = false;
            mousePosition = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            if (s_touchSteps.Count > 0)
            {
                s_touches = s_touchSteps.Dequeue();
                foreach (Touch t in s_touches)
                {
                    if (t.fingerId != 0)
                    {
                        continue;
                    }
                    mousePosition = new Vector3(t.position.x, t.position.y, 0f);
                    s_mouseDown = t.phase == TouchPhase.Began;
                    s_mouseUp = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                    s_mouseHeld = !s_mouseUp;
                }
            }
            if (s_keySteps.Count > 0)
            {
                KeyValuePair<KeyCode, bool> step = s_keySteps.Dequeue();
                if (step.Value && s_held.Add(step.Key))
                {
                    s_down.Add(step.Key);
                }
                else if (!step.Value && s_held.Remove(step.Key))
                {
                    s_up.Add(step.Key);
                }
            }
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            s_mouseDown = s_mouseUp = false;
            List<Touch> still = new List<Touch>();
            foreach (Touch t in s_touches)
            {
                if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                {
                    Touch s = t;
                    s.phase = TouchPhase.Stationary;
                    s.deltaPosition = Vector2.zero;
                    still.Add(s);
                }
            }
            s_touches = still.ToArray();
            s_mouseHeld = s_touches.Length > 0;
        }
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }
}
