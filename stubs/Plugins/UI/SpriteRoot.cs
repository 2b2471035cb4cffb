// Stand-in for the UI kit's sprites (SpriteRoot, PackedSprite): they keep their size, colour,
// hidden state and the animation asked for; nothing is drawn.
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
    public float width;
    public float height;
    public Color color = Color.white;
    public Camera renderCamera;
    [SerializeField] bool m_hidden;

    protected virtual void Start()
    {
        if (renderCamera == null)
        {
            renderCamera = UIManager.DefaultCamera();
        }
    }

    public Camera RenderCamera
    {
        get { return renderCamera; }
        set { renderCamera = value; }
    }

    public virtual void SetSize(float w, float h)
    {
        width = w;
        height = h;
    }

    public virtual void SetColor(Color c)
    {
        color = c;
    }

    /// <summary>
    /// This stub only sets the flag, where the kit's Hide also turns the sprite's renderer off or
    /// on.
    /// </summary>
    public virtual void Hide(bool tf)
    {
        m_hidden = tf;
    }

    public bool IsHidden()
    {
        return m_hidden;
    }
}

public class PackedSprite : SpriteRoot
{
    public int defaultAnim;
    int m_animIndex = -1;
    string m_animName;

    public void PlayAnim(int index)
    {
        m_animIndex = index;
        m_animName = null;
    }

    public void PlayAnim(string name)
    {
        m_animName = name;
        m_animIndex = -1;
    }

    public void StopAnim()
    {
        m_animIndex = -1;
        m_animName = null;
    }
}
