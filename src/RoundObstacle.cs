/*
 * Finds the start platform among the children once, in Awake, and exposes its spawn point, or null
 * if none was found.
 */
using UnityEngine;

public class RoundObstacle : MonoBehaviour
{
    StartPlatform m_startPlatform;

    public Transform StartPosition { get { return m_startPlatform ? m_startPlatform.SpawnPosition : null; } }

    void Awake()
    {
        m_startPlatform = GetComponentInChildren<StartPlatform>();
    }
}
