/*
 * Swings a blade on a hinge motor, reversing direction when the X angle reaches the swing limit.
 * It registers itself with ObstacleTimeManager so the manager leaves its motor alone, and it
 * applies the time scale to the motor speed itself each frame. A sound plays half a second after
 * each reversal.
 */
using UnityEngine;

public class SwingingMovement : MonoBehaviour 
{
    public float force = 5.0f;			// target force
	public bool randomSpeed;
	public float maxRandomSpeed;
	public float minRandomSpeed;
	public float speed = 50.0f;		// target speed	
	public bool dir_right;
    public float angle = 25.0f;
	
	void Awake()
	{
		ObstacleTimeManager.Register(gameObject, ObstacleTimeManager.Flags.NoHingeUpdate);
	}
	
	void OnDestroy()
	{
		ObstacleTimeManager.Unregister(gameObject);
	}
	
	void Start () 
    {
		rigidbody.useGravity = false;

		if(randomSpeed)
		{
			// Picks a random speed once, at Start.
			speed = Random.Range(minRandomSpeed, maxRandomSpeed);
		}
	}
	
    void Update() 
    {
		bool oldDirRight = dir_right;

		// The angle's always relative to the path
		if(transform.eulerAngles.x >= 0 + angle)
		{
			// eulerAngles.x lies in [0, 360), so with angle 25 this band is 25 to 55 degrees on
			// one side; the block below covers 305 to 335 on the other. Gravity stays off until
			// the first reversal.
			if(transform.eulerAngles.x < 0 + angle + 30) 
			{
				dir_right = false;	
				rigidbody.useGravity = true;
			}	
		}
			
		if(transform.eulerAngles.x <= 360 - angle)
		{
			if(transform.eulerAngles.x > 360 - angle - 30) 
			{
				dir_right = true;
				rigidbody.useGravity = true;
			}		
		}

        // move blade
		if(!dir_right)
		{
        	JointMotor motor;
        	motor = new JointMotor();
        	motor.force = force;
        	motor.targetVelocity = -speed * ObstacleTimeManager.TimeScale;
			// With freeSpin set, the motor only drives and does not brake the hinge.
			motor.freeSpin = true;
			hingeJoint.motor = motor;
		}
		else
		{
        	JointMotor motor;
        	motor = new JointMotor();
        	motor.force = force;
        	motor.targetVelocity = speed * ObstacleTimeManager.TimeScale;
			motor.freeSpin = true;
        	hingeJoint.motor = motor;
		}

		if(oldDirRight != dir_right)
			Invoke("PlaySwingSound",0.5f);
    }

	void PlaySwingSound()
	{
		if(audio != null)
			audio.Play();
	}
}
