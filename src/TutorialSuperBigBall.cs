/*
 * Shows the super-big-ball message while a collider stays inside, the player is standing and the
 * player is outside noMessageTrigger. After that first showing it turns off that zone's collider.
 * When the player has been ragdolled for getUpMessageTimer seconds it shows one random get-up
 * message. Exit marks the step, cancels the message and turns the collider off for one second.
 */
using UnityEngine;
using System;

public class TutorialSuperBigBall : TutorialBase
{
    public string m_superBigBallMessageID;
    public string[] m_getupMessageID;
    private bool getUpLock;
    public float getUpMessageTimer;
    private float getUpMessageTimepiece;
    public GameObject noMessageTrigger;

    void OnTriggerStay(Collider other)
    {
        if (RagdollBlend.activePlayer && RagdollBlend.activePlayer.mRagdoll)
        {
            // The wait grows on stay callbacks only while ragdolled. With getUpMessageTimer 3,
            // about 3 s are needed.
            if (getUpMessageTimepiece >= getUpMessageTimer)
            {
                if (!getUpLock)
                {
                    StageStateTutorial.Instance.SetMessage(m_getupMessageID[UnityEngine.Random.Range(0, m_getupMessageID.Length)], 0.0f, 3.0f);
                    getUpLock = true;
                }
            }
            else
            {
                getUpMessageTimepiece += Time.deltaTime;
            }
        }
        else
        {
            if (!noMessageTrigger.GetComponent<TutorialContains>().containsPlayer)
            {
                StageStateTutorial.Instance.SetMessage(m_superBigBallMessageID, 0.0f, 3.0f);
                // Turning the zone's collider off means that zone takes no new entries after the
                // message has first been shown.
                noMessageTrigger.collider.enabled = false;
            }
            else
            {
                StageStateTutorial.Instance.CancelMessage(false);
            }

            // Standing resets the lock and the wait for the next fall.
            getUpLock = false;
            getUpMessageTimepiece = 0.0f;
        }
    }

    void OnTriggerExit(Collider other)
	{
      hasTriggeredOnced = true;

		StageStateTutorial.Instance.CancelMessage(false);
		collider.enabled = false;
		Invoke("EnableCollision", 1.0f);
	}

	void EnableCollision()
	{
		collider.enabled = true;
	}
}
