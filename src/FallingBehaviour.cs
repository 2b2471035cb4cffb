/*
 * Falling state entered from CheckForFalling, which records the previous state. Once grounded, it
 * returns to the matching ground state, with jump starts mapping to their run, jog or idle states.
 */
using UnityEngine;

public class FallingBehaviour : StateBehaviour
{
	// Remember this so you can return to it on landing.
	[HideInInspector]
	public PlayerBehaviour m_prevState;
	
	// direction:  -1 left,  1 right
	// height:  	-1 under,  1 over
	public override void OnWeakPhysicsHit(int direction, int height)
	{
		// Any weak hit is treated as a strong one.
		OnStrongPhysicsHit();
	}
	
	public void Update() {
		if(m_Platformer.onGround) {
			switch(m_prevState) {
			case PlayerBehaviour.eWalk: 
				Controller.SetState(PlayerBehaviour.eWalk);
				break;
			case PlayerBehaviour.eBacktrack:
				Controller.SetState(PlayerBehaviour.eBacktrack);
				break;
			case PlayerBehaviour.eRunningJumpStart:
			case PlayerBehaviour.eRun:
				Controller.SetState(PlayerBehaviour.eRun);
				break;
			case PlayerBehaviour.eJogJumpStart:
			case PlayerBehaviour.eJog:
				Controller.SetState(PlayerBehaviour.eJog);
				break;
			case PlayerBehaviour.eIdleJumpForward:
			case PlayerBehaviour.eIdleJumpStart:
			case PlayerBehaviour.eIdle:
				Controller.SetState(PlayerBehaviour.eIdle);
				break;
			default: 
				// Unlisted states pick by x velocity: 3.5 gives run, 2.5 gives jog, and anything
				// below 2, including backwards, gives idle.
				if(Controller.Velocity.x >= 3) {
					Controller.SetState(PlayerBehaviour.eRun);
				}else if (Controller.Velocity.x >= 2){
					Controller.SetState(PlayerBehaviour.eJog);
				}else {
					Controller.SetState(PlayerBehaviour.eIdle);
				}
				break;
			}
		}
		
		CheckForOutOfWorldWipeout();
	}
}
