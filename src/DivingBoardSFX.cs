/*
 * Plays the clip when a Player-tagged collider enters the trigger and again when it leaves; the
 * flag makes enter and exit sounds alternate.
 */
using UnityEngine;

public class DivingBoardSFX : MonoBehaviour 
{
	public AudioClip audioClip;

	bool audioPlay = true;

	public void OnTriggerEnter(Collider other)
	{
		if(other.tag == "Player" && audio != null && audioPlay)
		{
			audio.PlayOneShot(audioClip);
			audioPlay = false;
		}
	}

	public void OnTriggerExit(Collider other)
	{
		if(other.tag == "Player" && audio != null && !audioPlay)
		{
			audio.PlayOneShot(audioClip);
			audioPlay = true;
		}
	}

}
