/*
 * Tracks whether something is inside this trigger, for other tutorial scripts to read through
 * containsPlayer. Any collider counts, and any exit clears the flag even if another collider is
 * still inside.
 */
using UnityEngine;

public class TutorialContains : MonoBehaviour 
{
	public bool containsPlayer = false;

	void OnTriggerEnter(Collider other)
	{
		containsPlayer = true;
	}

	void OnTriggerExit(Collider other)
	{
		containsPlayer = false;
	}
}
