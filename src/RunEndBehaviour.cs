using UnityEngine;

/// <summary>
/// behaviour for the end of a run: without tap controls, "Down" while running comes here. The
/// character stops for its clip, then hands on to a jog, as the run's "RunEnd" transition does.
/// </summary>
public class RunEndBehaviour : StateBehaviour
{
	public override void EnterState()
	{
		// Ending the run stops horizontal motion at once, as crouching does.
		VelHandler.setSpeed(0f, false);
		base.EnterState();
		Invoke("FinishRunEnd", StableAnimation.length);
	}

	public override void ExitState()
	{
		base.ExitState();
		// Stops a pending handover if the state was left early.
		CancelInvoke("FinishRunEnd");
	}

	private void FinishRunEnd()
	{
		Controller.SetState(PlayerBehaviour.eJog);
	}
}
