/*
 * Tracks each finger's movement and turns it into gesture callbacks. A singleton created on first
 * access holds one FingerMovement slot per supported finger. Once an input system is registered,
 * FingerGestures finger events update a slot's positions and down state and call PredictGesture.
 * PredictGesture asks the GestureInput for the best gesture and its confidence, then calls
 * predicted, released or finished on the gesture objects. PredictGesture uses mInputSystem without
 * a null check, so the event handlers and UpdateGestures depend on RegisterInputSystem having run
 * first.
 */
using UnityEngine;

[System.Serializable]
public class  FingerWatcher 
{
    private FingerWatcher() 
    {
        // The array size is fixed by FingerGestures.Instance.MaxFingers at construction. Event
        // finger indices index into it directly, so they must lie in 0 to MaxFingers-1.
        mGestures = new FingerMovement[FingerGestures.Instance.MaxFingers];
        for( int i =0; i < mGestures.Length; ++i)
        {
            mGestures[i] = new FingerMovement();
            mGestures[i].IsDown = false;
        }
    }

    public bool AllowMultGesture
    {
        // Values is tested through its conversion to bool, so while it is unset each of these
        // three flags reads false.
        get { return Values ? Values.AllowMultipleGesture : false; }
    }
    public bool IsTouchPad
    {
        get { return Values ? Values.IsTouchPad : false; }
    }
    public bool DecelWithNoInput
    {
        get { return Values ? Values.DecelerateWithNoGesture : false;}
    }
    public GestureValues Values { get; set; }
    
    public bool IsAnyGestureInProgress
    {
        get
        {
            // This is true as soon as any slot is pressed, whether or not a gesture has been
            // recognised for it.
            foreach( FingerMovement finger in mGestures)
            {
                if (finger.IsDown)
                    return true;
            }
            return false;
        }
    }
    public bool IsGestureInProgress(string gestureRef)
    {
        foreach( FingerMovement finger in mGestures)
        {
            // Slots whose gesture was released have Gesture set to null and are skipped, so only
            // live assignments match.
            if ((finger.Gesture != null) && (finger.Gesture.PredictReference == gestureRef))
                return true;
        }
        return false;
    }
    public bool IsGestureInProgress(int fingerIndex, string gestureRef)
    {
        if (mGestures[fingerIndex].Gesture != null)
        {
            if (mGestures[fingerIndex].Gesture.PredictReference == gestureRef)
                return true;
        }
        return false;
    }
    //-----------------------------------------------------------------------
    // Name:  OnFingerDown
    // Desc:  Accepts a finger down event, and sets up gesture movement 
    //        tracking data
    //-----------------------------------------------------------------------
    void OnFingerDown(int fingerIndex, Vector2 fingerPos)
    {
        // All three positions start at the touch point, so the first move's deltas are measured
        // from here.
        mGestures[fingerIndex].StartPos = fingerPos;
        mGestures[fingerIndex].CurrPos = fingerPos;
        mGestures[fingerIndex].PrevPos = fingerPos;
        mGestures[fingerIndex].StartTime = Time.time;
        
        mGestures[fingerIndex].IsDown = true;

        // Prediction runs at once on press, before any movement has happened.
        PredictGesture(mGestures[fingerIndex]);
    }
    //-----------------------------------------------------------------------
    // Name:  OnFingerUp
    //-----------------------------------------------------------------------
    void OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
    {
        // IsDown must be cleared before the expiry check, because HasGestureExpired only tests
        // lifted fingers.
        mGestures[fingerIndex].IsDown = false;
        if (HasGestureExpired(fingerIndex) == false)
        {
            // The gesture's Release decides whether lifting ends it; if it does, the gesture is
            // released with its callback.
            if ((mGestures[fingerIndex].Gesture != null) && mGestures[fingerIndex].Gesture.Release(mGestures[fingerIndex]))
            {
                ForceReleaseGesture( mGestures[fingerIndex]);

            }
        }
    }
    void OnFingerMoveBegin(int fingerIndex, Vector2 fingerPos)
    {
        // This re-bases tracking but leaves IsDown and the assigned gesture alone. It runs through
        // ListenToMoveBegin and through the touch pad restart in OnFingerMove.
        mGestures[fingerIndex].StartPos = fingerPos;
        mGestures[fingerIndex].CurrPos = fingerPos;
        mGestures[fingerIndex].PrevPos = fingerPos;
        mGestures[fingerIndex].StartTime = Time.time;
    }
    void OnFingerMove(int fingerIndex, Vector2 fingerPos)
    {
        bool restart = false;

        if (IsTouchPad)
        {
            Vector2 oldDelta = mGestures[fingerIndex].CurrPos -  mGestures[fingerIndex].StartPos;
            Vector2 newDelta = fingerPos -  mGestures[fingerIndex].CurrPos;

            // On a touch pad, a reversal along the axis moved most so far restarts the movement.
            // Opposite signs give a negative product: old x +30 and new x -2 give -60, so tracking
            // restarts from the new point.
            if (Mathf.Abs(oldDelta.x) > Mathf.Abs(oldDelta.y))
            {
                restart = oldDelta.x * newDelta.x < 0;
            }
            else
            {
                restart = oldDelta.y * newDelta.y < 0;
            }
        }

        // A restart only re-bases the slot; prediction resumes on the next move event.
        if (restart)
        {
            OnFingerMoveBegin(fingerIndex, fingerPos);
        }
        else if (HasGestureExpired(fingerIndex) == false)
        {
            // PrevPos keeps the previous sample, so a gesture can read the latest step as CurrPos
            // minus PrevPos.
            mGestures[fingerIndex].PrevPos = mGestures[fingerIndex].CurrPos;
            mGestures[fingerIndex].CurrPos = fingerPos;
            PredictGesture( mGestures[fingerIndex]) ;
        }
    }
    void OnFingerMoveEnd(int fingerIndex, Vector2 fingerPos)
    {
        // The gesture stays assigned after GestureFinished; only a release or an expiry clears it.
        GestureBase gesture = mGestures[fingerIndex].Gesture;
        if (gesture != null)
        {
            if (HasGestureExpired(fingerIndex) == false)
            {
                gesture.GestureFinished(mGestures[fingerIndex]);
            }
        }
    }
    public void ForceReleaseGesture(FingerMovement finger)
    {
        ForceReleaseGesture(finger, true);
    }
    /// <summary>
    /// Expiry and ClearAllGesture pass false and drop the gesture without calling GestureReleased.
    /// </summary>
    public void ForceReleaseGesture(FingerMovement finger, bool giveCallBack)
    {
        GestureBase gestureBase = finger.Gesture;
        
        if (gestureBase != null)
        {
            if (giveCallBack)
            {
                gestureBase.GestureReleased(finger);
                

            }

            // Only the assignment is cleared; the slot's positions and down state are kept.
            finger.Gesture = null;
        }
    }

    /// <summary>
    /// This initializes the FingerWatcher Class, and must be called prior to anything else
    /// 
    /// it should be called prior to anything else.
    /// </summary>
    public void RegisterInputSystem( GestureInput inputSystem)
    {
        // The input system is stored before the listeners are attached, because every handler
        // leads to PredictGesture, which calls into it.
        mInputSystem = inputSystem;
        SetupListeners();
    }
    public void UnregisterInputSystem()
    {
        mInputSystem = null;
        // RemoveListeners marks all fingers as up but leaves any assigned gestures in place.
        RemoveListeners();
    }
   
    
    /// <summary>
    /// Prediction is re-run on every slot, idle ones included, so assignments can change without
    /// new input.
    /// </summary>
    public void UpdateGestures()
    {
        foreach( FingerMovement fingerMove in mGestures)
        {
            PredictGesture(fingerMove);
        }
    }
    public void ClearAllGesture(string gestureRef)
    {
        foreach (FingerMovement fingerMove in mGestures)
        {
            if ((fingerMove.Gesture != null) && 
                (fingerMove.Gesture.PredictReference == gestureRef))
            {
                // The release here is silent: gestures matching the reference get no
                // GestureReleased callback.
                ForceReleaseGesture(fingerMove , false);
            }
        }        
    }
    public void SetGestureSize(string gestureRef, float phoneSize, float padSize)
    {
        if (mInputSystem != null)
            mInputSystem.SetGestureSize(gestureRef, phoneSize, padSize);
    }
    public void EnableGesture(string gestureRef, bool enable)
    {
        if (mInputSystem != null)
        {
            // When disabling, live assignments of that gesture are cleared first, so no slot keeps
            // a gesture the input system has stopped reporting.
            if(enable == false)
                ClearAllGesture(gestureRef);
            mInputSystem.EnableGesture(gestureRef, enable);
        }
    }
    public void ToggleGestureScreenArea()
    {
        if (mInputSystem != null)
            mInputSystem.ToggleGestureScreenArea();
    }
    //-----------------------------------------------------------------------
    // Name:  PredictGesture
    // Desc:  Searches through the list of gestures (which was provided by the
    //        input component, to see if this given movement matches one of the
    //        known gestures.
    //-----------------------------------------------------------------------
    void PredictGesture(FingerMovement fingerMove)
    {
        float confidence;
        GestureBase gesture;

        // get a prediction if one exists, then give them the appropriate callbacks
        confidence = mInputSystem.DetermineGesture( fingerMove ,out gesture);

        if (gesture != null)
        {
            // Unless multiple gestures are allowed, the same gesture found again is ignored, so
            // GesturePredicted fires only when the match changes.
            if ((gesture != fingerMove.Gesture)||AllowMultGesture)
            {
                // A hold gesture in progress cannot be replaced by a non-hold gesture; the method
                // returns and keeps the hold.
                if ((fingerMove.Gesture != null) && (gesture.InputType != GestureBase.GestureInputType.eHold)
                         && (fingerMove.Gesture.InputType == GestureBase.GestureInputType.eHold))
                    return;

                // Below the gesture's cutoff, nothing changes and any earlier assignment stays.
                if (confidence >= gesture.GestureCutoff)
                {
                    gesture.GesturePredicted(fingerMove);
                    
                    fingerMove.Gesture = gesture;
                    fingerMove.Value = confidence;

                    if (IsTouchPad)
                    {
                        // On a touch pad CurrPos is negated, so (12, -5) becomes (-12, 5). The
                        // next move's old and new deltas are then computed from this flipped
                        // point.
                        Vector2 newPos = fingerMove.CurrPos;
                        newPos *= -1 ;
                        fingerMove.CurrPos = newPos;
                    }                  
                }
            }
        }
        else
        {
            // With no match, the current gesture is released with its callback, unless multiple
            // gestures are allowed.
            if (fingerMove.Gesture != null && AllowMultGesture == false)
            {
                fingerMove.Gesture.GestureReleased( fingerMove);
                fingerMove.Gesture = null;
            }
        }
    }
    bool HasGestureExpired(int fingerIndex)
    {
        GestureBase gesture = mGestures[fingerIndex].Gesture;

        // Only lifted fingers can expire, and the gesture judges this from the slot's DeltaTime.
        if ((gesture != null) && (mGestures[fingerIndex].IsDown == false))
        {
            if (gesture.HasExpired(mGestures[fingerIndex].DeltaTime))
            {
                // An expired gesture is dropped without a callback, and the calling handler then
                // skips its own work.
                ForceReleaseGesture(mGestures[fingerIndex], false);
                return true;
            }
        }
        return false;
    }

    void SetupListeners()
    {
        FingerGestures.OnFingerDown += OnFingerDown;
        FingerGestures.OnFingerUp += OnFingerUp;
        FingerGestures.OnFingerMove += OnFingerMove;
        FingerGestures.OnFingerMoveEnd += OnFingerMoveEnd;
    }

    void RemoveListeners()
    {
        FingerGestures.OnFingerDown -= OnFingerDown;
        FingerGestures.OnFingerUp -= OnFingerUp;
        FingerGestures.OnFingerMove -= OnFingerMove;
        FingerGestures.OnFingerMoveEnd -= OnFingerMoveEnd;

        // clear the data structures
        foreach (FingerMovement finger in mGestures)
        {
            finger.IsDown = false;
        }
    }
    public void ListenToMoveBegin(bool listen)
    {
        if (listen)
        {
            // Move-begin events are opt-in and separate from SetupListeners. Each true call adds
            // another subscription, so only pair it with false.
            FingerGestures.OnFingerMoveBegin += OnFingerMoveBegin;
        }
        else
        {
            FingerGestures.OnFingerMoveBegin -= OnFingerMoveBegin;
        }
    }
    // store the gesture start points
    FingerMovement[] mGestures;
    GestureInput mInputSystem;

    public static FingerWatcher Instance
    {
        get
        {
            // The instance is built on first access, and its constructor reads
            // FingerGestures.Instance, so that must exist by then.
            if (s_instance == null)
            {
                s_instance = new FingerWatcher();
            }
            return s_instance;
        }
    }
    private static FingerWatcher s_instance = null;
}
