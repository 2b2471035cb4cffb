/*
 * While a collider stays in the trigger, shows a dive hint, or a random get-up message if the
 * active player has been ragdolled for getUpMessageTimer seconds. Two TutorialContains zones steer
 * the hint. Inside noMessageTrigger the message is cancelled. Once secondMessageTrigger has held
 * the player, messageLock latches and the second dive hint replaces the first. Leaving marks the
 * step, cancels the message and turns the collider off for one second.
 */
using UnityEngine;
using System;

public class TutorialDive : TutorialBase
{
    public ControlMessage m_diveMessageID;
    public ControlMessage m_secondDiveMessageID;
    public string[] m_getupMessageID;
    private bool getUpLock;
    public float getUpMessageTimer;
    private float getUpMessageTimepiece;
    public GameObject noMessageTrigger;
    public GameObject secondMessageTrigger;

    public bool messageLock;

	void OnTriggerStay(Collider other) 
    {
		if (RagdollBlend.activePlayer && RagdollBlend.activePlayer.mRagdoll)
		{
			// The wait grows only on stay callbacks while ragdolled. Inside a physics callback
			// Time.deltaTime gives the fixed timestep. With getUpMessageTimer 2, about 2 s of
			// ragdoll inside the trigger is needed.
			if (getUpMessageTimepiece >= getUpMessageTimer)
			{
				// getUpLock limits each ragdoll spell to one get-up message.
				if (!getUpLock)
                {
                    // The array must be non-empty; the integer Random.Range excludes its upper
                    // bound.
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
            if(!noMessageTrigger.GetComponent<TutorialContains>().containsPlayer)
            {
                // Once set, messageLock is never cleared by this class, so the second hint stays.
                if (secondMessageTrigger.GetComponent<TutorialContains>().containsPlayer || messageLock)
                {
                    messageLock = true;
                }
                if (!messageLock)
                {
                    StageStateTutorial.Instance.SetMessage(m_diveMessageID.LocId, 0.0f, 3.0f);
                }
                else
                {
                    StageStateTutorial.Instance.SetMessage(m_secondDiveMessageID.LocId, 0.0f, 3.0f);
                }
            }
            else
            {
                StageStateTutorial.Instance.CancelMessage(false);
            }

            // Standing resets the lock and the wait, so the next ragdoll waits the full time
            // again.
            getUpLock = false;
            getUpMessageTimepiece = 0.0f;
        }
	}

    void OnTriggerExit(Collider other)
	{
      hasTriggeredOnced = true;
      
		StageStateTutorial.Instance.CancelMessage(false);
		collider.enabled = false;
		// The string must match the EnableCollision method name.
		Invoke("EnableCollision", 1.0f);
	}

	void EnableCollision()
	{
		collider.enabled = true;
	}
}
