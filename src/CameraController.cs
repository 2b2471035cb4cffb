using UnityEngine;

/// <summary>
/// Follows a target from a fixed offset, inside the level bounds. The stage points it at the
/// character's camera root; the replay camera takes over its bounds and target.
/// </summary>
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Limits for the camera's x and y; an axis whose size is 0 is not limited.
    /// </summary>
    public Rect m_levelBounds;

    [SerializeField]
    Vector3 m_offset = new Vector3(0.0f, 1.0f, -8.0f);

    Transform m_target;

    public void SetTarget(GameObject target)
    {
        m_target = target != null ? target.transform : null;
    }

    public Transform GetTarget()
    {
        return m_target;
    }

    void LateUpdate()
    {
        if (m_target != null)
        {
            transform.position = ClampToBounds(m_target.position + m_offset, m_levelBounds);
        }
    }

    internal static Vector3 ClampToBounds(Vector3 position, Rect bounds)
    {
        if (bounds.width > 0.0f)
        {
            position.x = Mathf.Clamp(position.x, bounds.xMin, bounds.xMax);
        }
        if (bounds.height > 0.0f)
        {
            position.y = Mathf.Clamp(position.y, bounds.yMin, bounds.yMax);
        }
        return position;
    }
}
