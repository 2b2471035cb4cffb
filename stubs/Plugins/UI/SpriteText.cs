// Stand-in for the UI kit's text label (SpriteText): it keeps its text, colour, anchor and sizes
// and measures the text plainly (fixed glyph width); nothing is drawn.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    public enum Anchor_Pos
    {
        Upper_Left,
        Upper_Center,
        Upper_Right,
        Middle_Left,
        Middle_Center,
        Middle_Right,
        Lower_Left,
        Lower_Center,
        Lower_Right
    }

    public enum Alignment_Type
    {
        Left,
        Center,
        Right
    }

    // Width of one glyph as a share of characterSize.
    const float GlyphWidth = 0.5f;

    public string text = string.Empty;
    public Color color = Color.white;
    public float characterSize = 1f;
    public float maxWidth;
    public Anchor_Pos anchor = Anchor_Pos.Upper_Left;
    public Alignment_Type alignment = Alignment_Type.Left;
    public Camera renderCamera;
    public string userData = string.Empty;

    public string Text
    {
        get { return text; }
        set { text = value ?? string.Empty; }
    }

    public Color Color
    {
        get { return color; }
        set { SetColor(value); }
    }

    public void SetColor(Color c)
    {
        color = c;
    }

    public Camera RenderCamera
    {
        get { return renderCamera; }
        set { renderCamera = value; }
    }

    /// Width of the widest line: glyph count times half the character size, wrapped at maxWidth.
    public float TotalWidth
    {
        get
        {
            int longest = 0;
            foreach (string line in Lines())
            {
                longest = Mathf.Max(longest, line.Length);
            }
            float width = longest * characterSize * GlyphWidth;
            return maxWidth > 0f ? Mathf.Min(width, maxWidth) : width;
        }
    }

    /// Height of all lines (wrapped at maxWidth), one characterSize each; the scroll list uses it.
    internal float TotalHeight
    {
        get
        {
            int lines = 0;
            float glyph = characterSize * GlyphWidth;
            int perLine = maxWidth > 0f && glyph > 0f ? Mathf.Max(1, (int)(maxWidth / glyph)) : int.MaxValue;
            foreach (string line in Lines())
            {
                lines += line.Length == 0 ? 1 : (line.Length + perLine - 1) / perLine;
            }
            return lines * characterSize;
        }
    }

    string[] Lines()
    {
        return (text ?? string.Empty).Split('\n');
    }
}
