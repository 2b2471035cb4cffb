using UnityEngine;

/// <summary>
/// A wrapper class which contains all the information required by the end platform object (EP).
/// </summary>
public class EndPlatform : MonoBehaviour
{    
    #region private vars
    /// <summary>
    /// Serialized references stay null until assigned in the inspector; the getters return them as
    /// they are.
    /// </summary>
    [SerializeField]
    Transform m_SpawnPosition = null;
    [SerializeField]
    Transform m_CameraPosition = null;
    [SerializeField]
    float m_length = 0f;    
    #endregion

    #region public vars
    /// <summary>
    /// Gets the transform of the spawn position for the end platform. (SHORTNAME: sSP)
    /// </summary>
    /// <value>
    /// The spawn position transform.
    /// </value>
    public Transform SpawnPosition
    {
        get { return m_SpawnPosition; }
    }
    
    /// <summary>
    /// Gets the transform used to ensure that the players camera looks at the object correctly. (SHORTNAME: camP)
    /// </summary>
    /// <value>
    /// The camera position.
    /// </value>
    public Transform CameraPosition
    {
        get { return m_CameraPosition; }
    }
    
    /// <summary>
    /// Gets the length value that determines how far along the Z axis the end platform object is. (SHORTNAME: ePL)
    /// </summary>
    /// <value>
    /// The length of this end platform instance.
    /// </value>
    public float Length
    {
        get { return m_length; }
    }
    #endregion
}
