/*
 * Forwards the player's entry into and exit from this trigger volume to every listed bridge as
 * messages, which switch each bridge's tilting behaviour on or off.
 */
using UnityEngine;

public class FandemoniumTrigger : MonoBehaviour {
	public FandemoniumBridge[] m_listeners;
	
	public void OnTriggerEnter(Collider other)
	{ 
		if(other.tag == "Player") 
		{
			foreach(FandemoniumBridge listener in m_listeners)
				listener.SendMessage("OnCharacterTriggerBoxEnter");
		}
	}
	
	public void OnTriggerExit(Collider other)
	{
		if(other.tag == "Player") 
		{
			foreach(FandemoniumBridge listener in m_listeners)
				listener.SendMessage("OnCharacterTriggerBoxExit");
		}
	}
}
