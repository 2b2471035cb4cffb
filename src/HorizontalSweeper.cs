/*
 * In each physics step, sweeps the rigidbody left and right along x within distance of its start
 * point, and plays the attached audio half a second after each reversal.
 */
using UnityEngine;

public class HorizontalSweeper : MonoBehaviour {

	public bool directionRight;
	public float distance = 5f;
	public float moveForce = 1000f;
	Vector3 initialPos;
	
	// Use this for initialization
	void Start () {
		initialPos = transform.position;
	}
	
	void FixedUpdate () {
		bool prevDirection = directionRight;
		if(transform.position.x <= initialPos.x - distance)
		{
			directionRight = true;
		}
		
		if(transform.position.x >= initialPos.x + distance)
		{
			directionRight = false;
		}
		
		if(directionRight == true)
			rigidbody.velocity = Vector3.right * moveForce * ObstacleTimeManager.TimeScale;
		else
			rigidbody.velocity = Vector3.left * moveForce * ObstacleTimeManager.TimeScale;

		// Compares with the direction at the start of the step, so only one delayed sound is
		// scheduled per reversal, even while the body stays past an edge.
		if (prevDirection != directionRight) {
			Invoke("PlaySwingSound", 0.5f);
		}

	}

	void PlaySwingSound () {
		if(audio != null)
		{
			audio.Play();
		}
	}
}
