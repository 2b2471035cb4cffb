/*
 * Shows the entry message on the first Update in which the tutorial stage exists. After startTime
 * seconds, or on the first entry into the trigger, it switches to the middle hint. While the
 * player has stood idle inside for standingStillTimer seconds it shows the standing message
 * instead. Leaving the trigger turns messaging off for good and turns the collider off.
 */
using UnityEngine;

public class TutorialStartTrigger : TutorialBase
{
    public string m_entryMessageID;
    public ControlMessage m_middleMessageID;
    public string m_standingMessageID;
    private float startTimepiece;
    public float startTime;
    public bool endStartMessage;
    public bool standingStill;
    private bool turnOffMessaging;
    public float standingStillTimer;
    private float standingStillTimepiece;

    private bool showStartMessage = true;

	void Start ()
    {
        
	}

    void OnTriggerEnter(Collider other)
    {
        endStartMessage = true;
    }
	
    void Update()
    {
        // Retried each frame until the stage instance exists, then done once.
        if (showStartMessage && StageStateTutorial.Instance != null)
        {
            StageStateTutorial.Instance.SetMessage(m_entryMessageID, 0f, 0.5f);
            showStartMessage = false;
        }

		if ( !turnOffMessaging )
		{
	        // With startTime 5 and no entry, the hint starts after about 5 s. Setting
	        // endStartMessage keeps it reissued every frame until exit.
	        if (endStartMessage || startTimepiece >= startTime)
	        {
	            if (standingStill)
	            {
	                StageStateTutorial.Instance.SetMessage(m_standingMessageID, 0.0f, 1.0f);
	            }
	            else
	            {
	                StageStateTutorial.Instance.SetMessage(m_middleMessageID.LocId, 0.0f, 1.0f);
	            }
	
	            endStartMessage = true;
	        }
	        // The timer stops once the hint has started.
	        if (!endStartMessage)
	        {
	            startTimepiece += Time.deltaTime;
	        }
		}
    }

    void OnTriggerStay(Collider other)
    {
        // The player has to stay in the Idle state for standingStillTimer seconds; any other
        // state resets the count.
        if (PlayerController.activePlayer && PlayerController.activePlayer.CurrentState == PlayerBehaviour.eIdle)
        {
            // With standingStillTimer 1.5 the flag goes true after about 1.5 s of idle stay
            // callbacks.
            if (standingStillTimepiece >= standingStillTimer)
            {
                standingStill = true;
            }
            else
            {
                standingStillTimepiece += Time.deltaTime;
            }
        }
        else
        {
            standingStill = false;
            standingStillTimepiece = 0f;
        }
    }
    void OnTriggerExit(Collider other)
	{
      hasTriggeredOnced = true;

		StageStateTutorial.Instance.CancelMessage(false);
        collider.enabled = false;
        standingStill = false;
        // Nothing in this class clears turnOffMessaging, so Update shows no more hints.
        turnOffMessaging = true;
    }
}
