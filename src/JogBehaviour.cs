/*
 * Jog state: on entry it resumes the run-cycle position stored on the controller, and on exit it
 * saves that position back, so walk, jog and run cycles stay in step. The "Down" transition is not
 * added in Awake; it is set only when the input handler reports a control-scheme change.
 */
using UnityEngine;

/// <summary>
/// the behaviour for the jogging state.
/// </summary>
public class JogBehaviour : StateBehaviour {
	public void Awake()
	{
		AddTransition("Up", PlayerBehaviour.eJogJumpStart);
		AddTransition("LeftUp", PlayerBehaviour.eJogJumpStart);
		AddTransition("Left", PlayerBehaviour.eWalk);
		AddTransition("RightUp", PlayerBehaviour.eJogJumpStart);
		AddTransition("RunStart", PlayerBehaviour.eRun);
		AddTransition("Right", PlayerBehaviour.eRun);
		
        transform.parent.GetComponent<InputHandler>().OnControlChanged += new InputHandler.ControlChangeEvent(OnControlChanged);
	}

	public void Update()
	{
		UpdateSlopeAnimation();
        CheckForFalling();
    }

	public override void EnterState()
	{
		base.EnterState();
		SetAnimPositionNormalised(Controller.RunAnimOffset);
	}

	public override void ExitState()
	{
		Controller.RunAnimOffset = GetAnimPositionNormalised();
		base.ExitState();
	}

	public override void OnWeakPhysicsHit(int direction, int height)
	{
		// Only a hit with both a negative direction and a negative height is escalated to a strong
		// hit; every other hit gets the base handling.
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
		DoTransition(inputName);
	}

    private void OnControlChanged(string id)
    {
        // Tap controls send "Down" to the HUD slide; any other scheme sends it to crouch.
        SetTransition("Down", id == "TapControls" ? PlayerBehaviour.eHudSlide : PlayerBehaviour.eCrouch);
    }
}
