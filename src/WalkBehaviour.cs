/*
 * Walk state: swipes are mapped to jump, backtrack, crouch and jog, and the walk cycle resumes
 * from the position shared with jog and run.
 */
using UnityEngine;

/// <summary>
/// behaviour for walking state
/// </summary>
public class WalkBehaviour : StateBehaviour 
{
	public void Awake()
	{
		AddTransition("Up", PlayerBehaviour.eIdleJumpForward);
		AddTransition("Left", PlayerBehaviour.eBacktrack);
		AddTransition("RightUp", PlayerBehaviour.eIdleJumpForward);
		AddTransition("LeftUp", PlayerBehaviour.eIdleJumpForward);
		AddTransition("Down", PlayerBehaviour.eCrouch);
		AddTransition("Right", PlayerBehaviour.eJog);
	}

	public void Update()
	{
		UpdateSlopeAnimation();
		CheckForFalling();
	}

	public override void EnterState()
	{
		// A 0.1 s blend is started first, and then the cycle is moved to the stored offset.
		PlayStateAnimation(0.1f);
		SetAnimPositionNormalised(Controller.RunAnimOffset);
	}

	public override void ExitState()
	{
		Controller.RunAnimOffset = GetAnimPositionNormalised();
		base.ExitState();
	}

	public override void OnWeakPhysicsHit(int direction, int height)
	{
		if (direction < 0 && height < 0)
		{
			OnStrongPhysicsHit();
		}
		else
		{
			base.OnWeakPhysicsHit(direction, height);
		}
	}

	public override void NotifyInput(string inputName)
	{
		// A "Left" input while decelerating or stopped goes straight to idle instead of following
		// the backtrack transition.
		if (inputName == "Left" && VelHandler.IsDeceleratingOrStopped)
		{
			Controller.SetState(PlayerBehaviour.eIdle);
		}
		else
		{
			DoTransition(inputName);
		}
	}
}
