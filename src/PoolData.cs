/*
 * Exposes an inspector-set pool size read-only.
 */
using UnityEngine;

public class PoolData : MonoBehaviour
{
    [SerializeField]
    float m_size;

    public float Size { get { return m_size; } }
}
