/*
 * Moves a rigidbody up and down between its start height minus distance and plus distance by
 * setting its velocity each frame. It reverses at either bound and plays sfx once per reversal.
 * Nothing moves during replay playback.
 */
using UnityEngine;

public class VerticalMovement : MonoBehaviour 
{
	public bool directionUp = true;
	public float distance =  5;
	public float moveForce = 1000.0f;
	private Vector3 initialPos;
	
	public AudioClip sfx;
	public AudioSource sfxSource;
	/// <summary>
	/// Alternates the sound: it goes true at the top and false at the bottom. Because it starts
	/// false, the first sound is at the top.
	/// </summary>
	private bool playSfx;

	void Start()
	{
		initialPos = transform.position;
	}
	void Update()
	{
		if (Replay.Playing)
        {
            return;
        }
        // The bounds are relative to the Start position. With start y 10 and distance 5, the
        // object turns up at 5 or below and down at 15 or above.
        if(transform.position.y <= initialPos.y - distance)
		{
			directionUp = true;
			
            if (playSfx)
            {
                // sfxSource is preferred; the object's own AudioSource is the fallback.
                if (sfxSource)
                {
                    sfxSource.PlayOneShot(sfx);
                }
                else if (audio)
                {
                    audio.PlayOneShot(sfx);
                }
                playSfx = false;
            }
		}
		if(transform.position.y >= initialPos.y + distance)
		{
			directionUp = false;
            if (!playSfx)
            {
                if (sfxSource)
                {
                    sfxSource.PlayOneShot(sfx);
                }
                else if (audio)
                {
                    audio.PlayOneShot(sfx);
                }
                playSfx = true;
            }
		}

        if (directionUp)
        {
			// Sets velocity directly rather than applying a force. The speed is moveForce times
			// ObstacleTimeManager.TimeScale, so a TimeScale of 0.5 halves it.
			transform.rigidbody.velocity = Vector3.up * (moveForce*ObstacleTimeManager.TimeScale);
        }
        else
        {
			transform.rigidbody.velocity = Vector3.down * (moveForce*ObstacleTimeManager.TimeScale);
        }
    }
	
	
}
