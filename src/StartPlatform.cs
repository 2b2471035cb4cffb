/*
 * Exposes an inspector-set spawn transform and platform length read-only.
 */
using UnityEngine;

public class StartPlatform : MonoBehaviour
{
    [SerializeField]
    Transform m_SpawnPosition;
    [SerializeField]
    float m_length;

    public Transform SpawnPosition { get { return m_SpawnPosition; } }

    public float Length { get { return m_length; } }
}
