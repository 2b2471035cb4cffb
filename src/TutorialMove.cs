/*
 * Shows the move hint while a collider stays inside and the player is standing. Once the player
 * has been ragdolled for timeBeforeGetupmessage seconds, it shows one random get-up message. The
 * countdown is refilled on every standing frame and run down in Update. Exit marks the step,
 * cancels the message and turns the collider off for one second.
 */
using UnityEngine;
using System;

public class TutorialMove : TutorialBase
{
    public ControlMessage m_moveMessageID;
    public string[] m_getupMessageID;
    private bool getUpLock;
    private float timeBeforeGetupmessageTimer;
    public float timeBeforeGetupmessage;

    void OnTriggerStay(Collider other)
    {
        if (RagdollBlend.activePlayer && RagdollBlend.activePlayer.mRagdoll)
        {
            // getUpLock limits each ragdoll spell to one message. The == 0 check relies on Update
            // clamping to 0.
            if (!getUpLock && timeBeforeGetupmessageTimer == 0f)
            {
                // m_getupMessageID must be non-empty; the upper bound is excluded.
                StageStateTutorial.Instance.SetMessage(m_getupMessageID[UnityEngine.Random.Range(0, m_getupMessageID.Length)], 0.0f, 3.0f);
                getUpLock = true;
            }
        }
        else
        {
            StageStateTutorial.Instance.SetMessage(m_moveMessageID.LocId, 0.0f, 3.0f);
            getUpLock = false;
            // While ragdolled the countdown is not refilled, so it runs down.
            timeBeforeGetupmessageTimer = timeBeforeGetupmessage;
        }
    }
	
	void OnTriggerExit(Collider other)
	{
        hasTriggeredOnced = true;

		StageStateTutorial.Instance.CancelMessage(false);
		collider.enabled = false;
		// Re-enabled after one second by the method named in the string.
		Invoke("EnableCollision", 1.0f);
	}
	
	void EnableCollision()
	{
		collider.enabled = true;
	}
	
	
	////////////////////////////////////////////////////
	//	Update
	//////////////////////////////////////////////////
	void Update()
	{
		// With a start of 2 and 0.5 s frames the values are 2, 1.5, 1, 0.5, 0, and any overshoot
		// below zero is clamped.
		if(timeBeforeGetupmessageTimer > 0f)
		{
			timeBeforeGetupmessageTimer -= Time.deltaTime;
		}
		if(timeBeforeGetupmessageTimer < 0f)
		{
			timeBeforeGetupmessageTimer = 0f;
		}}
}
