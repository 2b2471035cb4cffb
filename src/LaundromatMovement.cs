/*
 * Drives a hinge motor through a cycle of random-length stops and runs in a random direction,
 * playing a sound when each run starts. While the z angle lies in either side band, that band
 * overrides the cycle: the motor holds still until sideStopTimer runs out, then runs in direction
 * 1 in the upper band or direction 2 in the lower band. Registers with ObstacleTimeManager using
 * NoHingeUpdate and unregisters when destroyed.
 */
using UnityEngine;

public class LaundromatMovement : MonoBehaviour {
	public int direction;// 0 - stopped, 1 - backward, 2 - forward
	public float angle;
	public float force;
	public float speed;
	private float directionTimer;
	public float minDirectionTimer;
	public float maxDirectionTimer;
	public float stopDuration;
	private float sideStopTimer;
	public AudioClip audioClip;
	
	void Awake()
	{
		ObstacleTimeManager.Register(gameObject, ObstacleTimeManager.Flags.NoHingeUpdate);
	}
	
	void OnDestroy()
	{
		ObstacleTimeManager.Unregister(gameObject);
	}
	
	void Update () 
	{
		// The clamp runs before the decrement, so a timer that went below zero last frame becomes
		// exactly 0 here and matches the equality test below one frame later.
		if(directionTimer < 0) 
			directionTimer = 0;
		
		if(directionTimer > 0)
			directionTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
		
		if(directionTimer == 0)
		{
			if(direction == 1 || direction == 2)
			{
				direction = 0;
				// The timer is drawn from 0 to stopDuration. A draw of 0 starts the next run on
				// the following frame.
				directionTimer = Random.Range(0, stopDuration);
			}	
			else
			{
				// The integer overload excludes its maximum, so this picks 1 or 2.
				direction = Random.Range(1,3);
				directionTimer = Random.Range(minDirectionTimer, maxDirectionTimer);
				if(audio != null) 
					audio.PlayOneShot(audioClip);
			}
		}
		
		// The upper band runs from angle to angle+90 degrees. The mirror band below starts at
		// 360-angle and goes 90 degrees lower. For example, with angle 30 the bands are 30 to 120
		// and 240 to 330.
		if(transform.eulerAngles.z >= angle && transform.eulerAngles.z <= angle + 90)
		{
			if(sideStopTimer < 0)
				sideStopTimer = 0;
				
			if(sideStopTimer > 0)
				sideStopTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
				
			if(sideStopTimer == 0)
				direction = 1;
			else
				direction = 0;
		}
		else if(transform.eulerAngles.z <= 360 - angle && transform.eulerAngles.z >= 360 - angle - 90)
		{
			if(sideStopTimer < 0)
				sideStopTimer = 0;
				
			if(sideStopTimer > 0)
				sideStopTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
				
			if(sideStopTimer == 0)
				direction = 2;
			else
				direction = 0;
		}
		else
			sideStopTimer = stopDuration;
			
		if(direction == 1)
		{
			JointMotor motor = new JointMotor();
			motor.force = force;
			// Direction 1 gives a negative target velocity and direction 2 a positive one. Both
			// are scaled by the obstacle time scale.
			motor.targetVelocity = -speed * ObstacleTimeManager.TimeScale;
			hingeJoint.motor = motor;
		}
		else if(direction == 2)
		{
			JointMotor motor = new JointMotor();
			motor.force = force;
			motor.targetVelocity = +speed * ObstacleTimeManager.TimeScale;
			hingeJoint.motor = motor;
		}
		else
		{
			JointMotor motor = new JointMotor();
			motor.force = force;
			motor.targetVelocity = 0;
			hingeJoint.motor = motor;
		}
	}
}
