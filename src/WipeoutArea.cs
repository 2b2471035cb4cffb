/*
 * Exposes the serialized respawn transform as a read-only RespawnPoint.
 */
using UnityEngine;

public class WipeoutArea : MonoBehaviour 
{	
	[SerializeField]
	private Transform m_respawnPoint;
	[SerializeField]
	private bool m_forceNextObstacle;
	
	public Transform RespawnPoint
	{
		get
		{
			return m_respawnPoint;	
		}
	}
}
