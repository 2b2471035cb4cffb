using UnityEngine;

public class GestureInput : InputSystem {
    
    /// <summary>
    /// The type of Gestures we have
    /// </summary>
    public enum GestureType
    {
        ePredict,
        eRelease,
        eFinish,
    }

    public enum ScreenPos
    {
        eLeft,
        eRight,
        eAll,
    }

    private GestureBase[] m_Gestures;

    private bool m_UpdatableGestures;

    // Use this for initialization
    public void Start ()
    {
        m_UpdatableGestures = false;

        // Find all Gestures and keep on eye on them
        m_Gestures = GetComponents<GestureBase>();

        // Set InputHandler required
        foreach(GestureBase gesture in m_Gestures)
        {
            // InpHandler has to be assigned before Start runs, or the gestures receive null.
            gesture.ResponseHandler = InpHandler;

            if (gesture.RequireUpdate && m_UpdatableGestures == false)
            {
                m_UpdatableGestures = true;
            }
        }

        FingerWatcher.Instance.RegisterInputSystem(this);

        // Left-handed mode mirrors every gesture and tap area once when the scene starts.
        if (GameManager.Instance.m_userData.IsLeftyControls == true) //LEFTY MODE
        {
            ToggleGestureScreenArea();
        }
    }

	// Update is called once per frame
	public void Update () {
        if (m_UpdatableGestures)
        {
            FingerWatcher.Instance.UpdateGestures();
        }
	}

    /// <summary>
    /// Come up with a probability of a gesture
    /// </summary>
    /// <param name="fingerMovement">Finger movement to test</param>
    /// <returns></returns>
    public float DetermineGesture(FingerMovement fingerMovement, out GestureBase result)
    {
        float probability = 0.0f;
        result = null;
        int priority = 0;

        foreach (GestureBase gesture in m_Gestures)
        {
            float newProb = gesture.CalculateProbability(fingerMovement);
            //If the calculated probability is higher, or the probability is the same and the priority is higher, 
            if (newProb > probability || (newProb >= probability - float.Epsilon && gesture.Priority > priority))
            {
                probability = newProb;
                result = gesture;
                priority = gesture.Priority;
            }
        }

        return probability;
    }

    public void SetGestureSize( string gestureRef, float phoneSize, float padSize )
    {
        foreach( GestureBase gesture in m_Gestures )
        {
            if( gesture.PredictReference == gestureRef )
            {
                gesture.EditGestureSize( phoneSize, padSize );
                // Only the first gesture with this reference is resized; EnableGesture below
                // updates all of them.
                return;
            }
        }
    }

    public void EnableGesture( string gestureRef, bool enable )
    {
        foreach( GestureBase gesture in m_Gestures )
        {
            if( gesture.PredictReference == gestureRef )
            {
                gesture.IsEnabled = enable;
            }
        }
    }

    public void ToggleGestureScreenArea()
    {
        foreach (GestureBase gesture in m_Gestures)
        {
            gesture.ToggleScreenArea();
        }

        GestureTap[] taps = GetComponents<GestureTap>();
        foreach (GestureTap tap in taps)
        {
            tap.ToggleScreenArea();
        }
        

        
    }
}
