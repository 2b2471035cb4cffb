/*
 * While the trigger's TutorialContains reports the player inside, counts down countdown seconds.
 * It then drives the hinge motor at -activateSpeed on layer 0 for as long as the player stays. All
 * other frames drive it at deactivateSpeed on layer 13, and leaving the trigger restarts the
 * countdown. Registers with ObstacleTimeManager using NoHingeUpdate.
 */
using UnityEngine;

public class MotivatorTrigger : MonoBehaviour
{
	public float countdown = 3f;
	public GameObject trigger;
	public float force = 1000f;
	public bool activate;
	/// <summary>
	/// Starts at 0, so a player already inside on the first frame triggers the motor at once,
	/// without waiting for the countdown.
	/// </summary>
	private float timer;
	public float activateSpeed;
	public float deactivateSpeed;
	
	public AudioClip audioClip;
	/// <summary>
	/// Set on every inactive frame and cleared on the first active frame, so the sound plays once
	/// per activation. It starts false, so an activation on the very first frame is silent.
	/// </summary>
	private bool audioPlay;
	
	void Awake()
	{
		Debug.Log("WTF");
		ObstacleTimeManager.Register(gameObject, ObstacleTimeManager.Flags.NoHingeUpdate);
	}
	
	void OnDestroy()
	{
		ObstacleTimeManager.Unregister(gameObject);
	}
	
	void Start()
	{
		activate = false;
		gameObject.layer = 13;
	}
	
	void Update () 
	{
		// The flag is read back from the trigger each frame, which overwrites the false set after
		// activation.
		if(trigger.GetComponent<TutorialContains>().containsPlayer)
			activate = true;
		else
		{
			activate = false;
			timer = countdown;
		}
		
		if(activate && timer > 0)
			timer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
		
		if(timer <= 0)
			timer = 0;
		
		if(activate && timer == 0)
		{
			gameObject.layer =0;
			JointMotor motor = new JointMotor();
			motor.force = force;
			motor.targetVelocity = -activateSpeed * ObstacleTimeManager.TimeScale;
			hingeJoint.motor = motor;
			activate = false;
			if(audio != null && audioPlay)
			{
				audio.PlayOneShot(audioClip);
				audioPlay = false;
			}
		}
		else
		{
			gameObject.layer = 13;
			JointMotor motor = new JointMotor();
			motor.force = force;
			motor.targetVelocity = deactivateSpeed * ObstacleTimeManager.TimeScale;
			hingeJoint.motor = motor;
			audioPlay = true;
		}
	}
}
