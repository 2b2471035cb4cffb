using UnityEngine;

/// <summary>
/// Hinged bridge. While the player is in its trigger, the spring target swings between springAngle
/// and -springAngle. Once the player leaves, it springs back to 0.
/// </summary>
public class FandemoniumBridge : MonoBehaviour {
	
	public bool dirDown;
	public float springAngle;
	public float springForce;
	public float stopTimer;
	public float stopTime;
	private bool inTrigger = false;
	
	public AudioClip audioClip;
	
	void Update () {
		// Counts down in obstacle time. It is clamped to 0 below so that the exact stopTimer == 0
		// checks can fire.
		if(stopTimer > 0)
			stopTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
		if(stopTimer < 0) 
			stopTimer = 0;
		
		if(inTrigger)
		{
			// eulerAngles.z is always in [0, 360), so a tilt of -30 degrees reads as 330 and falls
			// in the 300..345 band checked below.
			if(transform.eulerAngles.z >= 15)
			{
				if(transform.eulerAngles.z <= 40)
				{
					if(stopTimer == 0)
					{
						dirDown = false;
						// A random pause between 0 and stopTime. While it runs, reaching either
						// band neither flips the direction nor replays the sound.
						stopTimer = Random.Range(0, stopTime);
						if(audio != null) 
							audio.PlayOneShot(audioClip);
					}
				}
			}
			if(transform.eulerAngles.z <= 345)
			{
				if(transform.eulerAngles.z >= 300)
				{
					if(stopTimer == 0)
					{
						dirDown = true;
						stopTimer = Random.Range(0, stopTime);
						if(audio != null) 
							audio.PlayOneShot(audioClip);
					}
				}
			}
			
			if(dirDown)
			{
				// create a new spring reference
	        	JointSpring spring = new JointSpring();
	        	// set the target position it should be trying to push towards
	        	spring.targetPosition = springAngle;
	        	// set how strong the spring is
	        	spring.spring = springForce;
	        	// and apply it to the hinge
	        	hingeJoint.spring = spring;
			}
			else
			{
				// create a new spring reference
	        	JointSpring spring = new JointSpring();
	        	// set the target position it should be trying to push towards
	        	spring.targetPosition = -springAngle;
	        	// set how strong the spring is
	        	spring.spring = springForce;
	        	// and apply it to the hinge
	        	hingeJoint.spring = spring;
			}
		}
		else
		{
			// create a new spring reference
	    	JointSpring spring = new JointSpring();
	    	// set the target position it should be trying to push towards
	    	spring.targetPosition = 0;
	    	// set how strong the spring is
	    	spring.spring = springForce;
	    	// and apply it to the hinge
	    	hingeJoint.spring = spring;
		}
	}
				
	void OnCharacterTriggerBoxEnter() { 
	    inTrigger = true; 
	}
	
	void OnCharacterTriggerBoxExit() { 
		inTrigger = false; 
	}
}
