/*
 * Idle state: swipe inputs are mapped to jump, backtrack, walk and crouch states, and each frame
 * the slope animation is kept current unless the sprint-to-stop clip is still playing.
 */
using UnityEngine;

/// <summary>
/// default idle behaviour.
/// </summary>
public class IdleBehaviour : StateBehaviour {
	public void Awake()
	{
		AddTransition("Up", PlayerBehaviour.eIdleJumpStart);
		AddTransition("LeftUp", PlayerBehaviour.eIdleJumpStart);
		AddTransition("Left", PlayerBehaviour.eBacktrack);
		AddTransition("Right", PlayerBehaviour.eWalk);
		AddTransition("RightUp", PlayerBehaviour.eIdleJumpForward);
		AddTransition("Down", PlayerBehaviour.eCrouch);
	}

	public override void EnterState()
	{
		if (!m_Animator.IsPlaying("Jog_Sprint_To_Stop"))
		{
			PlayStateAnimation(false);
		}
	}
	
	public override void NotifyInput(string inputName)
	{
		DoTransition(inputName);
	}

	public void Update()
	{
		if (!m_Animator.IsPlaying("Jog_Sprint_To_Stop"))
		{
			UpdateSlopeAnimation();
		}
		else
		{
			// Near the end of the stop clip (within its last 0.3 s), if the character is on ground
			// whose normal has |x| of at least 0.1, the slope animation takes over early.
			AnimationState state = m_Animator["Jog_Sprint_To_Stop"];

			// we're about to stop
			if (state.time >= state.length - 0.3f && m_Platformer.onGround && Mathf.Abs(m_Platformer.standingOn.normal.x) >= 0.1f)
			{
				UpdateSlopeAnimation();
			}
		}

		// Zeroing the shared offset makes a later walk, jog or run start its cycle from the
		// beginning.
		Controller.RunAnimOffset = 0f;

		// Once a non-stable clip has finished, the state is re-entered as stable.
		if (Controller.CurrentStability != BalanceState.eStable && !m_Animator.isPlaying)
		{
			Controller.SetState(this, BalanceState.eStable);
		}

        CheckForFalling();
    }
}
