using UnityEngine;

/// <summary>
/// Gravity in one place. The character applies its own gravity, PlayerGravity: the world's
/// gravity times GlobalMultiplier (a stage setting) and EnvMultiplier. Slow time sets
/// EnvMultiplier, which scales the world's gravity too, so falling things keep their arcs.
/// </summary>
public class GravityHack : MonoBehaviour
{
    static GravityHack s_instance;

    [SerializeField]
    float m_globalMultiplier = 1.0f;

    float m_envMultiplier = 1.0f;
    Vector3 m_gravity;

    /// <summary>
    /// The stage's own, else one made on first use with the default setting.
    /// </summary>
    public static GravityHack Instance
    {
        get
        {
            if (s_instance == null)
            {
                new GameObject("GravityHack").AddComponent<GravityHack>();
            }
            return s_instance;
        }
    }

    public float GlobalMultiplier
    {
        get { return m_globalMultiplier; }
    }

    public float EnvMultiplier
    {
        get { return m_envMultiplier; }
        set
        {
            m_envMultiplier = value;
            Physics.gravity = m_gravity * value;
        }
    }

    public Vector3 PlayerGravity
    {
        get { return m_gravity * (m_globalMultiplier * m_envMultiplier); }
    }

    void Awake()
    {
        s_instance = this;
        m_gravity = Physics.gravity;
    }
}
