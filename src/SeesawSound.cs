using UnityEngine;

/// <summary>
/// Plays a clip each time the seesaw's z spin reverses or starts moving; standing still does not
/// retrigger.
/// </summary>
public class SeesawSound : MonoBehaviour {

	public AudioClip audioSeesaw;
	private float m_previousDir;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		Vector3 angVelocity = rigidbody.angularVelocity;
		float z = angVelocity.z;
		float dir = Mathf.Abs(z) > float.Epsilon ? Mathf.Sign(z) : 0.0f;
		
		if (dir != m_previousDir && dir != 0.0f && audio != null)
		{
			audio.PlayOneShot(audioSeesaw);
		}
		m_previousDir = dir;
	}
}
