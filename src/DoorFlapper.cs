/*
 * Drives a hinged door through a timed cycle: closed, opening, open, then closed again. Each frame
 * the hinge spring is first set from the current state, then a time-scaled countdown advances the
 * state when it reaches zero, playing a sound on entering opening and open.
 */
using UnityEngine;

public class DoorFlapper : MonoBehaviour 
{
	public float positionClosed;
	public float positionOpening;
	public float positionOpen;
	public float springForce;

	//0 = closed, 1 = opening, 2 = open;
	public int position = 0;

	float countdownTimer;
	public float closedTime;
	public float openingTime;
	public float openTime;

	public AudioClip audioDoorOpening;
	public AudioClip audioDoorSwingOpen;
	
	void Update()
	{
		UpdateSpring();

		if(countdownTimer > 0.0f)
			countdownTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;

		if(countdownTimer < 0.0f)
			countdownTimer = 0.0f; 

		// The timer starts at zero, so the first frame goes straight to opening; closedTime only
		// applies after one full cycle.
		if(countdownTimer == 0.0f && position == 0)
		{
			position = 1;
			countdownTimer = openingTime;
			if(audio != null)
			{
				audio.PlayOneShot(audioDoorOpening);
			}
		}
		else if(countdownTimer == 0.0f && position == 1)
		{
			position = 2;
			countdownTimer = openTime;
			if(audio != null)
			{
				audio.PlayOneShot(audioDoorSwingOpen);
			}
		}
		else if(countdownTimer == 0.0f && position == 2)
		{
			position = 0;
			countdownTimer = closedTime;
		}
	}

	void UpdateSpring()
	{
		if(position == 0)
		{
			JointSpring js = new JointSpring();
			js.targetPosition = positionClosed;
			// Closed pulls back with half the spring force.
			js.spring = springForce / 2;
			hingeJoint.spring = js;
		}
		else if(position == 1)
		{
			JointSpring js = new JointSpring();
			js.targetPosition = positionOpening;
			js.spring = springForce;
			hingeJoint.spring = js;
		}
		else if (position == 2)
		{
			JointSpring js = new JointSpring();
			js.targetPosition = positionOpen;
			js.spring = springForce;
			hingeJoint.spring = js;
		}
	}
}
