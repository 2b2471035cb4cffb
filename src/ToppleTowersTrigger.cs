/*
 * Holds four pad rigidbodies kinematic until a collider tagged "Player" enters this trigger. It
 * then plays the hit sound and hands all four pads to physics. The activated flag makes this
 * happen once.
 */
using UnityEngine;

public class ToppleTowersTrigger : MonoBehaviour
{
	public Transform pad1;
	public Transform pad2;
	public Transform pad3;
	public Transform pad4;
	public RandomSound hitSound;
	
	private bool activated;

	void Start () 
	{
		// Each pad needs a Rigidbody. Kinematic bodies stay fixed until physics is switched on.
		pad1.rigidbody.isKinematic = true;
		pad2.rigidbody.isKinematic = true;
		pad3.rigidbody.isKinematic = true;
		pad4.rigidbody.isKinematic = true;
	}

	void OnTriggerEnter ( Collider other ) 
	{
		if (!activated && other.tag == "Player")
		{
			if (audio)
			{
				audio.PlayOneShot(hitSound.Sound);
			}

			pad1.rigidbody.isKinematic = false;
			pad2.rigidbody.isKinematic = false;
			pad3.rigidbody.isKinematic = false;
			pad4.rigidbody.isKinematic = false;
			activated = true;
		}
	}
}
