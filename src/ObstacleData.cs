/*
 * Holds an obstacle's inspector-set name, size class, height and end transform, exposed read-only,
 * plus a public flag other code can set.
 */
using UnityEngine;


public enum EObstacleSize
{
    Invalid = -1,
    XS = 0,
    S,
    M,
    L,
    XL,
    /// <summary>
    /// Count equals the number of real sizes (five), because XS starts at zero and Invalid sits at
    /// -1 outside that range.
    /// </summary>
    Count
}

public class ObstacleData : MonoBehaviour
{
    [SerializeField]
    string m_name;
    [SerializeField]
    EObstacleSize m_size;
    [SerializeField]
    int m_height;
    [SerializeField]
    Transform m_endObstaclePosition;

    public EObstacleSize Size { get { return m_size; } }
    public Transform EndObstacleTransform { get { return m_endObstaclePosition; } }
    public int Height { get { return m_height; } }

    public string ObstacleName { get { return m_name; } }

	[HideInInspector]
	public bool m_playedWipedOut;
}
