/*
 * Plays m_splashSound from this object's AudioSource when its rigidbody enters a collider on the
 * Water layer faster than m_impactSpeedThreshold.
 */
using UnityEngine;

public class ToppleTowerPad : MonoBehaviour
{
	public AudioClip m_splashSound;
	public float m_impactSpeedThreshold = 1.0f;

	public void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("Water") && rigidbody)
		{
			// Squared values are compared to avoid a square root. A threshold of 1 needs a speed
			// above 1 unit per second.
			if (rigidbody.velocity.sqrMagnitude > m_impactSpeedThreshold * m_impactSpeedThreshold)
			{
				if (audio)
				{
					// A clip that is already playing is left alone, so repeated entries do not cut
					// it off.
					if (!audio.isPlaying)
					{
						audio.Stop();
						audio.clip = m_splashSound;
						audio.Play();
					}
				}
				else
				{
					Debug.LogWarning("ToppleTower has no audio source, cannot make splash sfx");
				}
			}
		}
	}

}
