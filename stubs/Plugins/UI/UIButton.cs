// Stand-in for the UI kit's buttons (UIButton, UIActionBtn, POINTER_INFO): a tap (from the host or a
// test by object name, or OnInput) invokes the target script's method when input is enabled.
using UnityEngine;

public struct POINTER_INFO
{
    public enum INPUT_EVENT
    {
        NO_CHANGE,
        PRESS,
        RELEASE,
        TAP,
        MOVE,
        MOVE_OFF,
        RELEASE_OFF,
        DRAG
    }

    public INPUT_EVENT evt;
    public Vector3 devicePos;
    public Camera camera;
}

public class UIButton : SpriteRoot, IPressable
{
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = string.Empty;
    public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
    public float delay;
    public string text = string.Empty;
    [SerializeField] bool m_controlIsEnabled = true;

    public bool controlIsEnabled
    {
        get { return m_controlIsEnabled; }
        set { m_controlIsEnabled = value; }
    }

    /// The label: the SpriteText on the button or below it when there is one.
    public string Text
    {
        get
        {
            SpriteText label = GetComponentInChildren<SpriteText>();
            return label != null ? label.Text : text;
        }
        set
        {
            text = value ?? string.Empty;
            SpriteText label = GetComponentInChildren<SpriteText>();
            if (label != null)
            {
                label.Text = text;
            }
        }
    }

    public void OnInput(POINTER_INFO ptr)
    {
        OnInput(ref ptr);
    }

    public virtual void OnInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE || !AcceptsInput())
        {
            return;
        }
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            UIManager.instance.FocusObject = this;
        }
        bool release = whenToInvoke == POINTER_INFO.INPUT_EVENT.TAP && ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE;
        if (ptr.evt == whenToInvoke || release)
        {
            UIManager.instance.FocusObject = this;
            if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
            {
                scriptWithMethodToInvoke.Invoke(methodToInvoke, delay);
            }
        }
    }

    void IPressable.Press()
    {
        POINTER_INFO ptr = new POINTER_INFO();
        ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        ptr.camera = renderCamera;
        OnInput(ref ptr);
    }

    /// Taps count when the UI manager takes input, the control is enabled and shown, and its
    /// object and all its parents are active.
    bool AcceptsInput()
    {
        UIManager manager = UIManager.instance;
        if (!manager.enabled || manager.blockInput || !m_controlIsEnabled || IsHidden())
        {
            return false;
        }
        for (Transform t = transform; t != null; t = t.parent)
        {
            if (!t.gameObject.active)
            {
                return false;
            }
        }
        return true;
    }
}

public class UIActionBtn : UIButton
{
}

public class UISlider : SpriteRoot
{
    public float defaultValue;
    float m_value;
    bool m_set;

    public float Value
    {
        get { return m_set ? m_value : Mathf.Clamp01(defaultValue); }
        set
        {
            m_value = Mathf.Clamp01(value);
            m_set = true;
        }
    }
}
