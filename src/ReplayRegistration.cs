/*
 * Adds this transform to the replay's obstacle list on start and removes it when destroyed.
 */
using UnityEngine;

public class ReplayRegistration : MonoBehaviour
{
    void Start()
    {
        Replay.RegisterObstacleTransform(transform);
    }

    void OnDestroy()
    {
        Replay.UnregisterObstacleTransform(transform);
    }
}
