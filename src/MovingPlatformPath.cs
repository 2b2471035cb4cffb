/*
 * Each frame, moves the platform around a loop, right until it reaches point2, up to point1, left
 * to point4, then down to point3, with velocity scaled by ObstacleTimeManager.TimeScale.
 */
using UnityEngine;

public class MovingPlatformPath : MonoBehaviour {
	
	public GameObject point1, point2, point3, point4;
	public float speed;
	public int direction = 1;
	
	/// <summary>
	/// Indexed by direction minus one, so 1 is right, 2 down, 3 left and 4 up.
	/// </summary>
	private static readonly Vector3[] c_directions = { Vector3.right, Vector3.down, Vector3.left, Vector3.up };
	
	void Update () {
		switch(direction)
		{
		case 1:
			if(transform.position.x >= point2.transform.position.x)
			{
				direction = 4;	
			}
			break;
		case 2:
			if(transform.position.y <= point3.transform.position.y)
			{
				direction = 1;	
			}
			break;
			
		case 3:
			if(transform.position.x <= point4.transform.position.x)
			{
				direction = 2;	
			}
			break;
			
		case 4:
			if(transform.position.y >= point1.transform.position.y)
			{
				direction = 3;	
			}
			break;
			
		// A direction outside 1 to 4 returns here, so the velocity is left unchanged.
		default:
			return;
			
		}
		
		transform.rigidbody.velocity = c_directions[direction-1] * (speed * ObstacleTimeManager.TimeScale);
	}
}
