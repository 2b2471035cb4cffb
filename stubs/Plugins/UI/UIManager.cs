// Stand-in for the UI kit's manager (UIManager, EZCameraSettings): the singleton whose `enabled`
// and input lock gate every button tap, the focused control, and the UI cameras list.
using System;
using UnityEngine;

[Serializable]
public class EZCameraSettings
{
    public Camera camera;
    public LayerMask mask = -1;
    public float rayDepth = float.PositiveInfinity;
}

public class UIManager : MonoBehaviour
{
    static UIManager s_instance;
    static bool s_creating;

    public EZCameraSettings[] uiCameras;
    int m_inputLocks;
    MonoBehaviour m_focusObject;
    Transform m_focusTransform;
    bool m_onDemand;

    /// The scene's manager; one is made (and kept across scenes) when the scene has none.
    public static UIManager instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = (UIManager)FindObjectOfType(typeof(UIManager));
            }
            if (s_instance == null)
            {
                GameObject go = new GameObject("UIManager");
                s_creating = true;
                s_instance = go.AddComponent<UIManager>();
                s_creating = false;
                s_instance.m_onDemand = true;
                DontDestroyOnLoad(go);
            }
            return s_instance;
        }
    }

    void Awake()
    {
        if (s_creating)
        {
            return;
        }
        // A manager the scene brings replaces one made on demand.
        if (s_instance != null && s_instance != this && s_instance.m_onDemand)
        {
            Destroy(s_instance.gameObject);
        }
        s_instance = this;
    }

    void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    /// True while LockInput calls outnumber UnlockInput calls.
    public bool blockInput
    {
        get { return m_inputLocks > 0; }
    }

    public void LockInput()
    {
        m_inputLocks++;
    }

    public void UnlockInput()
    {
        m_inputLocks = Mathf.Max(0, m_inputLocks - 1);
    }

    public MonoBehaviour FocusObject
    {
        get { return m_focusObject; }
        set
        {
            m_focusObject = value;
            m_focusTransform = value == null ? null : value.transform;
        }
    }

    public Transform FocusTransform
    {
        get { return m_focusTransform; }
        set
        {
            m_focusTransform = value;
            if (m_focusObject != null && (value == null || m_focusObject.transform != value))
            {
                m_focusObject = null;
            }
        }
    }

    public void ReplaceCamera(int index, Camera cam)
    {
        if (index >= uiCameras.Length)
        {
            EZCameraSettings[] grown = new EZCameraSettings[index + 1];
            Array.Copy(uiCameras, grown, uiCameras.Length);
            for (int i = uiCameras.Length; i < grown.Length; i++)
            {
                grown[i] = new EZCameraSettings();
            }
            uiCameras = grown;
        }
        uiCameras[index].camera = cam;
    }

    /// The camera a sprite renders with when none is set: the first UI camera, else the main one.
    internal static Camera DefaultCamera()
    {
        UIManager manager = instance;
        if (manager.uiCameras.Length > 0 && manager.uiCameras[0].camera != null)
        {
            return manager.uiCameras[0].camera;
        }
        GameObject main = GameObject.FindWithTag("MainCamera");
        return main == null ? null : main.GetComponent<Camera>();
    }
}
