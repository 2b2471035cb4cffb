/*
 * Shows the duck hint while a collider stays inside and the player is not ragdolled. When the
 * player is ragdolled, it shows one random get-up message once a countdown has run out. Each
 * standing frame refills the countdown to timeBeforeGetupmessage, and Update runs it down. The
 * get-up message therefore needs the player ragdolled that long. Exit works as in the other
 * tutorial triggers.
 */
using UnityEngine;
using System;

public class TutorialDuck : TutorialBase
{
    public ControlMessage m_duckMessageID;
    public string[] m_getupMessageID;
    public GameObject respawnPoint;
    private bool getUpLock;
    private float timeBeforeGetupmessageTimer;
    public float timeBeforeGetupmessage;

    void OnTriggerStay(Collider other)
    {
        if (RagdollBlend.activePlayer && RagdollBlend.activePlayer.mRagdoll)
        {
            // Checking for exactly 0 works because Update clamps negatives to 0.
            if (!getUpLock && timeBeforeGetupmessageTimer == 0f)
            {
                StageStateTutorial.Instance.SetMessage(m_getupMessageID[UnityEngine.Random.Range(0, m_getupMessageID.Length)], 0.0f, 3.0f);
                getUpLock = true;
            }
        }
        else
        {
            StageStateTutorial.Instance.SetMessage(m_duckMessageID.LocId, 0.0f, 3.0f);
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
		Invoke("EnableCollision", 1.0f);
	}
	
	void EnableCollision()
	{
		collider.enabled = true;
	}
	
	void Update()
	{
		// With timeBeforeGetupmessage 1 and frames of 0.3 s it goes 1, 0.7, 0.4, 0.1, then -0.2,
		// which is clamped to 0.
		if(timeBeforeGetupmessageTimer > 0f)
		{
			timeBeforeGetupmessageTimer -= Time.deltaTime;
		}
		if(timeBeforeGetupmessageTimer < 0f)
		{
			timeBeforeGetupmessageTimer = 0f;
		}}
}
