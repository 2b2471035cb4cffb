/*
 * Lazily located scene singleton that forwards each dispatched AppEvent to the onAppEvent
 * subscribers. Instance searches the scene only while nothing is cached, and it returns null with
 * a warning when no instance exists.
 */
using UnityEngine;

public class ApplicationEventManager : MonoBehaviour {
    
    public delegate void EventDelegate(AppEvent appEvent);
    public event EventDelegate onAppEvent;

	private static ApplicationEventManager s_instance;
	public static ApplicationEventManager Instance 
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = (ApplicationEventManager)FindObjectOfType(typeof(ApplicationEventManager));
				if (s_instance == null)
					Debug.LogWarning("No ApplicationEventManager instance found in scene");
			}

			return s_instance;
		}
	}
    
    public void DispatchEvent(AppEvent appEvent) {
        if (onAppEvent != null)
            onAppEvent(appEvent);
    }
}
