/*
 * Shows the jump hint while a collider stays inside and the player is standing outside
 * noMessageTrigger, and cancels it inside that zone. When the player is ragdolled, one random
 * get-up message follows a countdown, as in TutorialMove. If either jiggle zone has held the
 * player since the player last stood, the jiggle message is shown every ragdolled frame instead.
 * Exit marks the step, cancels the message and turns the collider off for one second.
 */
using UnityEngine;
using System;

public class TutorialJumpScript : TutorialBase
{
    public ControlMessage m_jumpMessageID;
    public string m_jumpMessageTwoID;
    public string[] m_getupMessageID;
    private bool getUpLock;
    public float messageSwitchTime;
    private float timeBeforeGetupmessageTimer;
    public float timeBeforeGetupmessage;
    public GameObject noMessageTrigger;
    public GameObject jiggleMessage;
    public GameObject jiggleMessage2;
    public string m_jiggleMessageID;
    private bool jiggleMessageActivate;

	void OnTriggerStay(Collider other)
	{
        // The single | evaluates both sides, and the result is the same as ||. The flag latches
        // until the player is next seen standing.
        if (jiggleMessage.GetComponent<TutorialContains>().containsPlayer | jiggleMessage2.GetComponent<TutorialContains>().containsPlayer)
        {
            jiggleMessageActivate = true;
        }

        if (RagdollBlend.activePlayer && RagdollBlend.activePlayer.mRagdoll)
        {
			// The jiggle flag takes priority: a latched jiggle flag blocks the get-up message and
			// sends the jiggle message on each ragdolled frame.
			if (!getUpLock && timeBeforeGetupmessageTimer == 0f && !jiggleMessageActivate)
            {
                StageStateTutorial.Instance.SetMessage(m_getupMessageID[UnityEngine.Random.Range(0, m_getupMessageID.Length)], 0f, 3f);
                getUpLock = true;
            }
            else if (jiggleMessageActivate)
            {
                StageStateTutorial.Instance.SetMessage(m_jiggleMessageID, 0f, 3f);
            }
        }
        else
        {
            // Refilled each standing frame, so the countdown only runs down while the player is
            // ragdolled.
            timeBeforeGetupmessageTimer = timeBeforeGetupmessage;
            if (!noMessageTrigger.GetComponent<TutorialContains>().containsPlayer)
            {
                StageStateTutorial.Instance.SetMessage(m_jumpMessageID.LocId, 0f, 3f);
            }
            else
            {
                StageStateTutorial.Instance.CancelMessage(false);
            }
            getUpLock = false;
            // Standing clears both latches for the next fall.
            jiggleMessageActivate = false;
        }
	}
	
	void Update()
	{ 
		// Counts down to exactly 0, which is the value the == check in OnTriggerStay waits for.
		if(timeBeforeGetupmessageTimer > 0f)
		{
			timeBeforeGetupmessageTimer -= Time.deltaTime;
		}
		if(timeBeforeGetupmessageTimer < 0f)
		{
			timeBeforeGetupmessageTimer = 0f;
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
