/*
 * Sets the restart point to respawnPoint only when the active player is inside and not ragdolled,
 * checked on each stay callback. It then turns its collider off so it happens once.
 */
using UnityEngine;

public class TutorialRespawnBalls : MonoBehaviour
{
    public GameObject respawnPoint;

    void OnTriggerStay(Collider other)
    {
        if (RagdollBlend.activePlayer && !RagdollBlend.activePlayer.mRagdoll)
        {
            StageStateTutorial.Instance.SetRestartPoint(respawnPoint);
            collider.enabled = false;
        }
    }
}
