using UnityEngine;

public class BacktrackBehaviour : StateBehaviour
{	
	public void Awake() {
		AddTransition("Down", PlayerBehaviour.eCrouch);
		AddTransition("Right", PlayerBehaviour.eWalk);
	}
	
	public override void EnterState()
	{
		PlayStateAnimation(0.1f);
		// The run phase is mirrored, since backtracking plays the walk cycle backwards; ExitState
		// mirrors it again.
		SetAnimPositionNormalised(1f - Controller.RunAnimOffset);
	}

	public override void ExitState() {
		Controller.RunAnimOffset = 1f - GetAnimPositionNormalised();
		
		base.ExitState();
	}
	
	// direction:  -1 left,  1 right
	// height:  	-1 under,  1 over
	public override void OnWeakPhysicsHit(int direction, int height)
	{
		// If you're backtracking and you are getting hit forwards and from below (such is the case with the rotating door in level 3) you will ragdoll.
		// If you are backtracking and hit backwards in any way, or you are hit forwards from the top you will not.
		if(direction > 0 && height < 0) {
			OnStrongPhysicsHit();
		} else {
			base.OnWeakPhysicsHit(direction, height);
		}
	}
	
	public override void NotifyInput(string inputName) {
		// Pressing right while slowing or stopped goes to idle instead of the walk transition.
		if(inputName == "Right" && VelHandler.IsDeceleratingOrStopped) {
			//If you are backtracking and you stop backtracking you will go into the idle stance.
			Controller.SetState(PlayerBehaviour.eIdle);
		}else if (inputName == "Up" || inputName == "RightUp" || inputName == "LeftUp") {
			Controller.SetState(PlayerBehaviour.eIdleJumpStart);
		}else {
			DoTransition(inputName);
		}
	}
	
	public void Update()
	{
		UpdateSlopeAnimation();

		CheckForFalling();
	}
}
