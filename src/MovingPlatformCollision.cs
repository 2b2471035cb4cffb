/*
 * Puts this object on the Environment layer while it is below world y 0, and on layer 13
 * otherwise.
 */
using UnityEngine;

public class MovingPlatformCollision : MonoBehaviour
{
	void Update()
	{
		if(transform.position.y < 0)
		{
			gameObject.layer = LayerMask.NameToLayer("Environment");
		}
		else
		{
			gameObject.layer = 13;
		}
	}
}
