using UnityEngine;

/// <summary>
/// A text shown for a while: OnStart shows it and, when it has a lifetime, OnStop hides it again
/// once that time is up. A lifetime of 0 keeps it up until OnStop or a new lifetime.
/// </summary>
public class TextTimer : MonoBehaviour
{
    [SerializeField]
    float m_lifeTime;

    protected SpriteText m_TextField;

    public float LifeTime
    {
        get { return m_lifeTime; }
    }

    void Awake()
    {
        m_TextField = GetComponent<SpriteText>();
    }

    /// <summary>
    /// Counts again from now while the text is shown.
    /// </summary>
    public virtual void SetLifetime(float t)
    {
        m_lifeTime = t;
        if (renderer.enabled)
        {
            StartLifetime();
        }
    }

    public virtual void OnStart()
    {
        renderer.enabled = true;
        StartLifetime();
    }

    public virtual void OnStop()
    {
        CancelInvoke("OnStop");
        renderer.enabled = false;
    }

    void StartLifetime()
    {
        CancelInvoke("OnStop");
        if (m_lifeTime > 0.0f)
        {
            Invoke("OnStop", m_lifeTime);
        }
    }
}
