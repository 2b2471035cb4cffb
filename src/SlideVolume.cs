using UnityEngine;

/// <summary>
/// On top of the bounce flag, pushes a falling non-ragdoll player into the airborne state while
/// inside.
/// </summary>
public class SlideVolume : RagdollVolume
{

    void OnTriggerStay(Collider collider)
    {
		if(Replay.Playing == false)
		{
        	PlatformCharacter pc = RagdollBlend.activePlayer.GetComponent<PlatformCharacter>();
        	PlayerController controller = RagdollBlend.activePlayer.GetComponent<PlayerController>();

	        if (false == RagdollBlend.activePlayer.mRagdoll) // And in the air?
        	   if (collider.tag == "Player"
				&& (pc.onGround == false || (controller.IsInAir))
                && pc.mainVelocity.y < -0.8f)
			{
				Powerup powerup = controller.CheckPowerup(PowerupType.eFloat);
				if(powerup && powerup.IsActive)
				{
					// ignore this volume since we're floating
				}
				else
				{
            		controller.SetState(PlayerBehaviour.eAirborne);
				}
			}

			// hack! (current state that is thrown is not as desired if player is running when they hit the felled tree trunk)
			if(collider.tag == "Player" && controller.CurrentState == PlayerBehaviour.eRun)
			{
				controller.SetState(PlayerBehaviour.eAirborne);
			}
		}
    }
}
