using UnityEngine;

/// <summary>
/// The side-on race camera: keeps the character's core at a fixed offset, inside the level
/// bounds. SetZoom brings it nearer (slow time); SetBlendFrom eases it in from another pose, as
/// when the replay hands back to the race.
/// </summary>
public class PlatformerCamera : MonoBehaviour
{
    /// <summary>
    /// Limits for the camera's x and y; an axis whose size is 0 is not limited.
    /// </summary>
    public Rect m_levelBounds;

    [SerializeField]
    Vector3 m_offset = new Vector3(0.0f, 1.5f, -10.0f);

    [SerializeField]
    float m_blendTime = 1.0f;

    PlatformCharacter m_target;
    float m_zoom = 1.0f;
    Quaternion m_rotation;

    // 1 once the blend from m_blendPosition and m_blendRotation is over.
    float m_blend = 1.0f;
    Vector3 m_blendPosition;
    Quaternion m_blendRotation;

    void Awake()
    {
        m_rotation = transform.rotation;
    }

    public void SetTarget(PlatformCharacter target)
    {
        m_target = target;
    }

    public void SetBlendFrom(Vector3 position, Quaternion rotation)
    {
        m_blendPosition = position;
        m_blendRotation = rotation;
        m_blend = 0.0f;
    }

    /// <summary>
    /// Scales the offset to the character: 1 is the normal distance, less is nearer.
    /// </summary>
    public void SetZoom(float zoom)
    {
        m_zoom = zoom;
    }

    void LateUpdate()
    {
        if (m_target == null)
        {
            return;
        }

        Vector3 position = CameraController.ClampToBounds(m_target.coreControlPoint.position + m_offset * m_zoom, m_levelBounds);
        Quaternion rotation = m_rotation;
        if (m_blend < 1.0f)
        {
            m_blend = Mathf.Min(1.0f, m_blend + Time.deltaTime / m_blendTime);
            position = Vector3.Lerp(m_blendPosition, position, m_blend);
            rotation = Quaternion.Slerp(m_blendRotation, rotation, m_blend);
        }
        transform.position = position;
        transform.rotation = rotation;
    }
}
