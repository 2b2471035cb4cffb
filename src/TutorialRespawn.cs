/*
 * On the first collider entering, sets the tutorial restart point to respawnPoint and turns its
 * own collider off, so it fires once.
 */
using UnityEngine;

public class TutorialRespawn : MonoBehaviour
{
	public GameObject respawnPoint;
	
	
	void OnTriggerEnter(Collider other)
	{
		StageStateTutorial.Instance.SetRestartPoint(respawnPoint);  
		collider.enabled = false;
	}	
}
