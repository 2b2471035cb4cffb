/*
 * Shows the big-ball hint when any collider enters. On exit it marks the step as triggered and
 * cancels the message.
 */
using UnityEngine;

public class TutorialBigBalls : TutorialBase
{
	public ControlMessage m_bigBallMessageID;

	void OnTriggerEnter(Collider other)
	{
		StageStateTutorial.Instance.SetMessage(m_bigBallMessageID.LocId, 0.0f, 3.0f);
	}

	void OnTriggerExit(Collider other)
	{
      hasTriggeredOnced = true;

		StageStateTutorial.Instance.CancelMessage(false);
	}
}
