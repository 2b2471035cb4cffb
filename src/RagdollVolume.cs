/*
 * Marks the active player as inside a bounce volume while an object tagged Player is inside this
 * trigger, except during replay.
 */
using UnityEngine;

public class RagdollVolume : MonoBehaviour
{

    void OnTriggerEnter(Collider collider)
    {
        if (Replay.Playing == false)
        {
            if (collider.tag == "Player")
            {
                // The flag is set on the active player found through RagdollBlend, not on the
                // collider that entered.
                PlayerController pc = RagdollBlend.activePlayer.GetComponent<PlayerController>();
                pc.InBounceVolume = true;				
            }
        }
    }

    void OnTriggerExit(Collider collider)
    {
		if(Replay.Playing == false)
		{
        	if(collider.tag == "Player")
       		{
            	PlayerController pc = RagdollBlend.activePlayer.GetComponent<PlayerController>();
                pc.InBounceVolume = false;
			}
		}
    }
}
