/*
 * Drives a hinged flipper that a joint spring pushes toward either +angle or -angle. When no
 * ragdolled player is inside the trigger, it flips side on a random timer and plays a sound. While
 * a ragdolled player is inside, it picks its side from where the player's stomach bone lies
 * relative to the pivot. Two countdowns, each restarted by the opposite branch, move the child
 * colliders to the Environment layer and back to layer 16. Nothing runs during replay playback.
 */
using UnityEngine;

public class Flipsticks : MonoBehaviour {
	public bool direction_left = false;
	public float angle = 100f;
	public float springForce = 1000f;
	
	public float maxChangeDirectionTimer = 2.5f;
	/// <summary>
	/// The flip interval is drawn from between these two values, so with the defaults it lies
	/// between 2.5 and 3.5 seconds.
	/// </summary>
	public float minChangeDirectionTimer = 3.5f;
	
	public float timeBeforeNoCollsion = 2.5f;
	public float timeBeforeCollsion = 1f;
	private float changeDirectionTimer;
	private bool inTrigger = false;
	
	private float timeBeforeNoCollisionTimer;
	
	private float timeBeforeCollisionTimer;
	
	public AudioClip audioFlipstick;
	
	/// <summary>
	/// Starts at 0, so the first UpdateSpring call always writes a spring unless angle is 0. After
	/// that, the hinge spring is rebuilt only when the side changes.
	/// </summary>
	private float currentSpringTarget;
	
	void Update () 
	{
		if(Replay.Playing)
			return;

		UpdateSpring();
		if(timeBeforeNoCollisionTimer > 0)
		{
			timeBeforeNoCollisionTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
			if(timeBeforeNoCollisionTimer <= 0)
			{
				timeBeforeNoCollisionTimer = 0;
				// Reached only after a ragdolled player has stayed inside for timeBeforeNoCollsion
				// seconds, because the else branch restarts this timer on every frame without one.
				foreach(Transform cog in transform)
				{
					cog.gameObject.layer = LayerMask.NameToLayer("Environment");
				}
			}
		}
		
		if(timeBeforeCollisionTimer > 0)
		{
			timeBeforeCollisionTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
			if(timeBeforeCollisionTimer <= 0)
			{
				timeBeforeCollisionTimer = 0;
				foreach(Transform cog in transform)
				{
					// The layer is written as a number here, unlike the named layer above.
					cog.gameObject.layer = 16;
				}
			}
		}
		
		
		// The stomach bone is on the left of the pivot, so the flipper targets -angle; on the
		// right it targets +angle. At equal x the current side is kept.
		if(RagdollBlend.activePlayer && RagdollBlend.activePlayer.mRagdoll && inTrigger)
		{
			BoneBlendData data = RagdollBlend.activePlayer.GetBoneFromLCType(LimbColliderType.LCStomach);
			
			// Restarted every frame while the ragdoll is inside, so the countdown above reaches
			// zero only after the player has left for timeBeforeCollsion seconds.
			timeBeforeCollisionTimer = timeBeforeCollsion;
			if(data != null)
			{
				if(data.finalBone.position.x < transform.position.x)
				{
					direction_left = false;
				}
				else if(data.finalBone.position.x > transform.position.x)
				{
					direction_left = true;
				}	
			}		
		}
		else
		{
			timeBeforeNoCollisionTimer = timeBeforeNoCollsion;
			changeDirectionTimer-= Time.deltaTime * ObstacleTimeManager.TimeScale;
			if(changeDirectionTimer <= 0)
			{
				if(direction_left)
				{
					direction_left = false;
					if(audio != null) 
						audio.PlayOneShot(audioFlipstick);
				}
				else
				{
					direction_left = true;
					if(audio != null) 
						audio.PlayOneShot(audioFlipstick);
				}
				
				// The next flip is scheduled only after a flip happens. While a ragdoll is inside,
				// the stored interval stops counting down.
				changeDirectionTimer = Random.Range(minChangeDirectionTimer, maxChangeDirectionTimer);
			}
		}
	}
	
	void UpdateSpring()
	{
	    float target = direction_left ? angle : -angle;
		if(target != currentSpringTarget)
		{
			// create a new spring reference
	    	JointSpring spring = new JointSpring();
	    	// set the target position it should be trying to push towards
	    	spring.targetPosition = currentSpringTarget = target;
	    	// set how strong the spring is
	    	spring.spring = springForce;
	    	// and apply it to the hinge
	    	hingeJoint.spring = spring;
		}
	}  
	
	public void OnTriggerEnter(Collider other)
	{ 
		if(other.tag == "Player") 
		{
			
			inTrigger = true;
		}
	}
	
	public void OnTriggerExit(Collider other)
	{
		if(other.tag == "Player") 
		{
			inTrigger = false;

		}
	}
}
