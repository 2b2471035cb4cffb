using UnityEngine;

/// <summary>
/// Hinge spring rocking between angle and -angle. The first rocksBeforeConstant rocks wait
/// stopDuration, the next rocksDuringConstant wait constantRockDir, and then the count resets.
/// </summary>
public class Logjam : MonoBehaviour
{
	public bool position;
	public float springForce = 5000f;
	public float angle = 100f;
	public int numberCount;
	public float stopDuration = 2f;
	public int rocksBeforeConstant = 2;
	public int rocksDuringConstant = 2;
	public float constantRockDir = 0.5f;
    private bool prevPosition;
  	private float timer;
	public AudioClip audioLogJam;
	
	void Update () 
	{
		if(Replay.Playing)
			return;

      	// Counts each false-to-true change of position. The flip happens later in Update, so the
      	// increment lands on the next frame.
      	if(prevPosition != position && position)
        	numberCount++;
    	prevPosition = position;
		if(timer > 0)
		{
			timer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
		}
  
		// Clamped so the exact == 0 tests below can fire.
		if(timer < 0)
		{
			timer = 0;
		}
	
		if(timer == 0 && position)
		{
			position = false;
			UpdateSpring();
			
			// With the defaults 2 and 2, counts 0 and 1 wait 2 s and counts 2 to 4 wait 0.5 s. A
			// count of 4 then resets to 0.
			if(numberCount >= rocksBeforeConstant)
				timer = constantRockDir;
			else
				timer = stopDuration;
				
			if(numberCount >= (rocksBeforeConstant + rocksDuringConstant))
				numberCount = 0;
		}
		else if(timer == 0 && !position)
		{
			position = true;
			UpdateSpring();
			
			if(numberCount >= rocksBeforeConstant)
				timer = constantRockDir;
			else
				timer = stopDuration;
				
			if(numberCount >= (rocksBeforeConstant + rocksDuringConstant))
				numberCount = 0;
		}
	}
	
	void UpdateSpring()
	{
		if(position)
		{
			// create a new spring reference
	    	JointSpring spring = new JointSpring();
	    	// set the target position it should be trying to push towards
	    	spring.targetPosition = angle;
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
	    	spring.targetPosition = -angle;
	    	// set how strong the spring is
	    	spring.spring = springForce;
	    	// and apply it to the hinge
	    	hingeJoint.spring = spring;
		}
		// The sound plays on every spring change, in both directions.
		if(audio != null) 
			audio.PlayOneShot(audioLogJam);
	}
}
