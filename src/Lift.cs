/*
 * Raises the rigidbody to distance above its start while the trigger's TutorialContains reports
 * the player inside. Otherwise it lowers it back to the start, stopping at either end.
 */
using UnityEngine;

public class Lift : MonoBehaviour
{
	private bool activate;
	public float speed;
	private Vector3 initialPos;
	public float distance;
	public GameObject trigger;
	private int direction;
	
	void Start()
	{
		initialPos = transform.position;
	}
	
	void Update()
	{
		if(trigger.GetComponent<TutorialContains>().containsPlayer)
			activate = true;
		else
			activate = false;
		
		if(activate)
		{
			if(transform.position.y >= initialPos.y + distance)
			{
				direction = 0;
			}
			else
			{
				direction = 1;
			}
		}
		else
		{
			if(transform.position.y <= initialPos.y)
			{
				direction = 0;
			}
			else
			{
				direction = 2;
			}
		}
		
		if(direction == 0)
		{
			transform.rigidbody.velocity = Vector3.zero;
		}
		else
		{
			float tspeed = speed*ObstacleTimeManager.TimeScale;
			// Direction 1 sets an upward velocity of speed and direction 2 a downward one, both
			// scaled by the obstacle time scale.
			transform.rigidbody.velocity = new Vector3(0,direction == 1 ? tspeed : -tspeed,0);
		}
	}
}
