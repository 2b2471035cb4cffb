using UnityEngine;

public class HammerButton : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	}
	
	// show it on a callback
	public float OnClick()
	{
		animation.Play();
		animation[animation.clip.name].speed = 2.0f;

		// Halved because the clip plays at double speed; the caller waits this long.
		return animation.clip.length * 0.5f;
	}
}
