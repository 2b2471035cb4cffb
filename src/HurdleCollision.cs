/*
 * Moves the child colliders between the Environment layer and layer 16 depending on whether the
 * active player is ragdolled, with a separate delay for each switch.
 */
using UnityEngine;

public class HurdleCollision : MonoBehaviour {
	private float timeBeforeCollisionTimer;
	public float timeBeforeCollision;
	private float timeBeforeNoCollisionTimer;
	public float timeBeforeNoCollision;
	// Update is called once per frame
	void Update () 
	{
		if(RagdollBlend.activePlayer && RagdollBlend.activePlayer.mRagdoll)
		{
			if(timeBeforeNoCollisionTimer > 0)
			{
				timeBeforeNoCollisionTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
			}
			if(timeBeforeNoCollisionTimer < 0)
			{
				timeBeforeNoCollisionTimer = 0;
			}
			
			if(timeBeforeNoCollisionTimer == 0)
			{
				foreach(Transform cog in transform)
				{
					cog.gameObject.layer = LayerMask.NameToLayer("Environment");
				}
			}
			
			// Re-armed on every ragdolled frame, so each delay counts from the last frame of the
			// other state. For example, with timeBeforeCollision 1, layer 16 returns one second
			// after the ragdoll ends. Both timers start at 0, so the first frame switches at once.
			timeBeforeCollisionTimer = timeBeforeCollision;
		}
		else
		{
			if(timeBeforeCollisionTimer > 0)
			{
				timeBeforeCollisionTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
			}
			if(timeBeforeCollisionTimer < 0)
			{
				timeBeforeCollisionTimer = 0;
			}
			
			if(timeBeforeCollisionTimer == 0)
			{
				foreach(Transform cog in transform)
				{
					cog.gameObject.layer = 16;
				}
			}
			
			timeBeforeNoCollisionTimer = timeBeforeNoCollision;
		}
	}
}
