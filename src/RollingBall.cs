/*
 * Plays the rolling sound when motion starts and swaps it for a one-shot splash on entering a
 * Water-layer trigger.
 */
using UnityEngine;

public class RollingBall : MonoBehaviour 
{
	public AudioClip m_bounceSound;
	public AudioClip m_splashSound;
	
	public void StartMotion()
	{
		audio.Play();
	}

	public void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("Water"))
		{
			audio.Stop();
			audio.PlayOneShot(m_splashSound);
		}
	}
}
