/*
 * Plays the attached audio over and over, waiting the clip length plus a random 1 to 4 second gap
 * each time, until Stop cancels the pending call.
 */
using UnityEngine;

public class FireworkSFX : MonoBehaviour {
	
	float m_min = 1f, m_max = 4f;
	void Start () {
		Invoke("PlaySfx", RndTime);
	}
	
	public void Stop()
	{
		CancelInvoke("PlaySfx");
		if(audio)
			audio.Stop();
	}
	
	void PlaySfx()
	{
		if(audio)
		{
			audio.Play();
			Invoke("PlaySfx", audio.clip.length + RndTime);
		}
	}
	
	float RndTime
	{
		get{return Random.Range(m_min, m_max);}
	}
}
