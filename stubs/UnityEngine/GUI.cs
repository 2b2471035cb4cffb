// Stand-in for the engine's immediate-mode GUI (UnityEngine): GUI and GUILayout record what each
// frame draws (textures, labels, buttons, fields and their rects); a button returns true in the
// frame the host or a test presses it by its label, and a text field takes the text they type
// (the field last tapped, or the first drawn when none was).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }

    /// One thing drawn by OnGUI in a frame.
    public sealed class GUIDrawn
    {
        public string kind;
        public Rect rect;
        public string text;
        public Texture texture;

        public override string ToString()
        {
            return kind + " " + rect + (text != null ? " \"" + text + "\"" : string.Empty) + (texture != null ? " " + texture.width + "x" + texture.height : string.Empty);
        }
    }

    public class GUIStyle
    {
        public int fontSize;
        public float fixedWidth;
        public float fixedHeight;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText;
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle box = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
        public GUIStyle toggle = new GUIStyle();
        public GUIStyle horizontalSlider = new GUIStyle();
        public GUIStyle horizontalSliderThumb = new GUIStyle();
        public GUIStyle verticalScrollbar = new GUIStyle();
        public GUIStyle verticalScrollbarThumb = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        static List<GUIDrawn> s_frame = new List<GUIDrawn>();
        static List<GUIDrawn> s_last = new List<GUIDrawn>();
        static readonly List<string> s_pressed = new List<string>();
        static string s_typed;
        static Rect? s_focus;

        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static int depth;
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        /// What OnGUI drew in the last finished frame.
        public static List<GUIDrawn> Drawn
        {
            get { return new List<GUIDrawn>(s_last); }
        }

        /// Presses the button with this label the next time it is drawn.
        public static void Press(string label)
        {
            s_pressed.Add(label);
        }

        /// Types this text into the text field last tapped (the next one drawn when none was).
        public static void Type(string text)
        {
            s_typed = text;
        }

        internal static void Reset()
        {
            s_frame.Clear();
            s_last.Clear();
            s_pressed.Clear();
            s_typed = null;
            s_focus = null;
            skin = new GUISkin();
            color = Color.white;
            enabled = true;
        }

        internal static void BeginFrame()
        {
            s_frame = new List<GUIDrawn>();
            GUILayout.ResetAreas();
        }

        internal static void EndFrame()
        {
            s_last = s_frame;
        }

        internal static void Record(string kind, Rect rect, string text, Texture texture)
        {
            s_frame.Add(new GUIDrawn { kind = kind, rect = rect, text = text, texture = texture });
        }

        internal static bool TakePress(string label)
        {
            return s_pressed.Remove(label);
        }

        internal static string TakeTyped(string current)
        {
            string typed = s_typed;
            s_typed = null;
            return typed ?? current;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            DrawTexture(position, image, ScaleMode.StretchToFill, true, 0f);
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            DrawTexture(position, image, scaleMode, true, 0f);
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            DrawTexture(position, image, scaleMode, alphaBlend, 0f);
        }

        /// <summary>
        /// Only the rect and texture are used in this stub; Unity scales the image by scaleMode and
        /// imageAspect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
        {
            Record("texture", position, null, image);
        }

        public static void Label(Rect position, string text)
        {
            Record("label", position, text, null);
        }

        /// <summary>
        /// The style is ignored here; Unity draws the text with it.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Label(position, text);
        }

        public static void Box(Rect position, string text)
        {
            Record("box", position, text, null);
        }

        public static bool Button(Rect position, string text)
        {
            Record("button", position, text, null);
            return enabled && TakePress(text);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Button(position, text);
        }

        public static string TextField(Rect position, string text)
        {
            if (Input.GetMouseButtonDown(0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
            {
                s_focus = position;
            }
            string result = s_focus == null || s_focus == position ? TakeTyped(text) : text;
            Record("textfield", position, result, null);
            return result;
        }

        /// <summary>
        /// A press flips the value here even when GUI.enabled is false, unlike Unity, where a
        /// disabled toggle does not change.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text)
        {
            Record("toggle", position, text, null);
            return TakePress(text) ? !value : value;
        }

        public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
        {
            return Toggle(position, value, text);
        }

        /// <summary>
        /// The value comes back unchanged in this stub, since nothing drags the thumb; in Unity
        /// dragging moves it between leftValue and rightValue.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Record("slider", position, value.ToString(), null);
            return value;
        }

        /// <summary>
        /// The scroll position comes back unchanged and nothing is clipped, and EndScrollView does
        /// nothing; Unity clips the view to position and scrolls it.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            Record("scrollview", position, null, null);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }
    }

    public static class GUILayout
    {
        const float LineHeight = 30f;
        static readonly Stack<Rect> s_areas = new Stack<Rect>();
        static float s_y;

        internal static void ResetAreas()
        {
            s_areas.Clear();
            s_y = 0f;
        }

        static Rect Next()
        {
            Rect area = s_areas.Count > 0 ? s_areas.Peek() : new Rect(0f, 0f, Screen.width, Screen.height);
            Rect r = new Rect(area.x, area.y + s_y, area.width, LineHeight);
            s_y += LineHeight;
            return r;
        }

        /// <summary>
        /// Each option is a blank object that layout ignores, unlike Unity, where it sets the
        /// control's size.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption MinWidth(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }

        public static void BeginArea(Rect screenRect)
        {
            s_areas.Push(screenRect);
            s_y = 0f;
        }

        public static void EndArea()
        {
            if (s_areas.Count > 0)
            {
                s_areas.Pop();
            }
        }

        /// <summary>
        /// Groups do nothing here, so every layout control goes in a full-width 30-pixel line below
        /// the last; Unity sets horizontal groups side by side.
        /// </summary>
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { s_y += pixels; }
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUI.Label(Next(), text);
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Label(Next(), text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUI.Button(Next(), text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return GUI.TextField(Next(), text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Toggle(Next(), value, text);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return GUI.HorizontalSlider(Next(), value, leftValue, rightValue);
        }
    }
}
