/*
 * Pushes this rigidbody out along -z while the trigger object sits more than yy below it, and
 * pulls it back otherwise. Velocity is set only at the travel limits, so it carries through
 * between them: with startPos 5 and distance 2, the body travels between z 5 and 3.
 */
using UnityEngine;

public class Puncher : MonoBehaviour
{
	public bool activate;
	public float forceOut;
	public float forceIn;
	private float startPos;
	public float distance;
	public GameObject trigger;
	public float yy;

	public AudioClip audioClip;
	private bool audioPlay;

	// Use this for initialization
	void Start ()
	{
		startPos = transform.position.z;
	}

	// Update is called once per frame
	void Update ()
	{
		if (trigger.transform.position.y + yy < transform.position.y)
		{
			activate = true;

			// audioPlay is re-armed only while inactive, so the clip plays once per activation.
			if (audio != null && audioPlay)
			{
				audio.PlayOneShot(audioClip);
				audioPlay = false;
			}
		}
		else
		{
			activate = false;
			audioPlay = true;
		}
			
		if(transform.position.z >= startPos)
		{
			if(activate)
			{
				transform.rigidbody.velocity = Vector3.forward * (-forceOut * ObstacleTimeManager.TimeScale);
			}
			else
			{
				transform.rigidbody.velocity = Vector3.zero;
			}

		}

		if (transform.position.z <= startPos - distance)
		{
			if(!activate)
			{
				transform.rigidbody.velocity = Vector3.forward * (forceIn * ObstacleTimeManager.TimeScale);
			}
			else
			{
				transform.rigidbody.velocity = Vector3.zero;
			}

		}
	}
}
