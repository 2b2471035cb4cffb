/*
 * Plays one clip from the assigned RandomSound, and logs a warning instead when the object or its
 * AudioSource is disabled.
 */
using UnityEngine;

public class SplashSound : MonoBehaviour
{
	public RandomSound Sound;

    public void Play()
    {
        if (audio)
        {
            if (gameObject.active && audio.enabled)
            {
                audio.PlayOneShot(Sound.Sound);
            }
            else
            {
				Debug.LogWarning("SplashSound audio is disabled", this);
            }
        }
    }
}
