/*
 * Moves the rigidbody back and forth along world x within distance of its start point. Each frame
 * it sets the velocity, scaled by the obstacle time scale; directionUp means moving right.
 */
using UnityEngine;

public class HorizontalMovement : MonoBehaviour
{
	public bool directionUp = true;
	public float distance = 5f;
	public float moveForce = 1000f;
	
	public AudioClip sfx;
	public AudioSource sfxSource;

	private Vector3 initialPos;
	/// <summary>
	/// False at first. The right edge sets it true and the left edge sets it false, so each edge
	/// plays its sound once per arrival, not on every frame spent past it.
	/// </summary>
	private bool playSfx;
	
	// Use this for initialization
	void Start()
	{
		initialPos = transform.position;
	}
	
	// Update is called once per frame
	void Update()
	{
		if(Replay.Playing)
			return;
		
		if(transform.position.x <= initialPos.x - distance)
		{
			directionUp = true;
			if(playSfx)
			{
				if(sfxSource)
					sfxSource.PlayOneShot(sfx);
				else if(audio)
					audio.PlayOneShot(sfx);
			
				playSfx = false;
			}
		}
		
		if(transform.position.x >= initialPos.x + distance)
		{
			directionUp = false;
			if(!playSfx)
			{
				if(sfxSource)
					sfxSource.PlayOneShot(sfx);
				else if(audio)
					audio.PlayOneShot(sfx);
			
				playSfx = true;
			}
		}
		
		if(directionUp)
		{
			transform.rigidbody.velocity = Vector3.right * moveForce * ObstacleTimeManager.TimeScale;
		}
		else
		{
			transform.rigidbody.velocity = Vector3.left * moveForce * ObstacleTimeManager.TimeScale;
		}
	}
}
