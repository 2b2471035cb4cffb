/*
 * Crouch state. Entry sets the VelHandler speed to 0 and plays the crouch clip. With
 * StayDuckingOnRelease false, Update returns to idle once the Down gesture and the down arrow are
 * both released; with it true, any finger down does so. Left or Right moves to the state
 * VelHandler picks from speed, and other inputs go through the transition table.
 */
using UnityEngine;

public class CrouchBehaviour : StateBehaviour
{
	public static bool StayDuckingOnRelease = false;
		
	public void Awake() {
		if(StayDuckingOnRelease) {
			AddTransition("Up", PlayerBehaviour.eIdle);
		}else {
			AddTransition("Up", PlayerBehaviour.eIdleJumpStart);
		}
		AddTransition("RightUp", PlayerBehaviour.eIdle);
	}
	
	public override void EnterState() {
		VelHandler.setSpeed(0f, false);
		PlayStateAnimation(0.1f);
		
		m_Animator[StableAnimation.name].normalizedSpeed = 1;
		Controller.RunAnimOffset = 0f;
		// Unsubscribed in ExitState, so the handler only fires while crouching.
		FingerGestures.OnFingerDown += OnFingerDown;
	}
	
	public override void ExitState() {
		FingerGestures.OnFingerDown -= OnFingerDown;
	}
	
	public void Update () {
		if(!StayDuckingOnRelease && !FingerWatcher.Instance.IsGestureInProgress("Down") && !Input.GetKey(KeyCode.DownArrow)) {
			Controller.SetState(PlayerBehaviour.eIdle);
		}
	}
	
	public override void NotifyInput(string inputName) {
		if(inputName == "Left" || inputName == "Right"
                || inputName == "LeftKey" || inputName == "RightKey") {
			Controller.SetState(VelHandler.BehaviourFromX());
		}else {
			DoTransition(inputName);
		}
	}
	
	void OnFingerDown (int fingerIndex, Vector2 fingerPos)
	{
		if(StayDuckingOnRelease) {
			Controller.SetState(PlayerBehaviour.eIdle);
		}
	}
}
