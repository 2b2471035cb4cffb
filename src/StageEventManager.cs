/*
 * Relays stage events to subscribers of onStageEvent. DispatchEvent calls every handler with the
 * sender and event, and does nothing when none are subscribed.
 */
using UnityEngine;

public class StageEventManager : MonoBehaviour
{
    public delegate void EventDelegate(MonoBehaviour sender, StageEvent stageEvent);
    public event EventDelegate onStageEvent;

	private static StageEventManager s_instance;

	void Start ()
    {        
	}
	
	void Update ()
    {	
	}

    public static StageEventManager Instance
    {
        get 
		{
            // The scene's manager is found on first use and cached. If none exists, null stays
            // cached and the search repeats on the next access.
            if (s_instance == null)
            {
                s_instance = FindObjectOfType(typeof (StageEventManager)) as StageEventManager;
                return s_instance;
            }

            return s_instance;
        }
    }

    public void DispatchEvent(MonoBehaviour sender, StageEvent stageEvent)
    {
        if (onStageEvent != null)
        {
            onStageEvent(sender, stageEvent);
        }
    }
}
