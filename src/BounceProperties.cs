using UnityEngine;

/// <summary>
/// Helper class that provides the BounceProperties of objects in our game. (SHORTNAME: BP)
/// </summary>
public class BounceProperties : MonoBehaviour
{    
    #region private vars
    /// <summary>
    /// Serialized so designers set these per object in the inspector; read-only to other code.
    /// </summary>
    [SerializeField]
    float m_minBounce = 0f;
    [SerializeField]
    float m_maxBounce = 0f;
    [SerializeField]
    float m_bounceFudge = 0f;
    [SerializeField]
    AudioClip m_sfx = null;
    #endregion

    /// <summary>
    /// Gets the minimum bounce of this object.
    /// </summary>
    /// <value>
    /// The minimum bounce of this object.
    /// </value>
    public float MinBounce
    {
        get { return m_minBounce; }
    }
    
    /// <summary>
    /// Gets the maximum bounce of this object.
    /// </summary>
    /// <value>
    /// The maximum bounce of this object.
    /// </value>
    public float MaxBounce
    {
        get { return m_maxBounce; }
    }
    
    /// <summary>
    /// Gets the bounce fudge of this object. This is used to fudge the players distance from the ground whilst they hang from the platform.
    /// </summary>
    /// <value>
    /// The bounce fudge of this object.
    /// </value>
    public float BounceFudge
    {
        get { return m_bounceFudge; }
    }
    
    /// <summary>
    /// Base effect plays the surface sound only when both an AudioSource and a clip exist.
    /// Overrides call it to keep that sound.
    /// </summary>
    public virtual void BounceEffect()
    {
        if (audio != null && m_sfx != null)
        {
            audio.PlayOneShot(m_sfx);
        }   
    }
}
