/*
 * Turns FingerGestures finger-down and finger-up events into the named input Reference, sent with
 * value 1 to the InputHandler of the GestureInput on the same object. Press taps fire on finger
 * down. Release taps fire on finger up, but only if the finger moved little and was held briefly.
 * Touches over HUD buttons are dropped, and ToggleScreenArea mirrors the accepted screen half.
 */
using UnityEngine;

/// <summary>
/// This Simple class detects a finger press or release, invokes HandleInput on InputHandler
/// </summary>
public class GestureTap : MonoBehaviour {

	public string Reference;
    public GestureInput.ScreenPos TapArea;
    
    public float tapDuration = 0.2f;
    /// <summary>
    /// Compared against the squared distance between press and release, so 25 allows movement of
    /// under 5 pixels.
    /// </summary>
    public float moveMax = 25;
    public TapType tapType = TapType.eRelease;
	
	private InputHandler m_InputHandler;

    /// <summary>
    /// Per-finger press positions indexed by finger index and sized in Start; a slot is zeroed
    /// after a release or a press over a HUD button.
    /// </summary>
    private Vector2[] m_Presses;

    public enum TapType
    {
        ePress,
        eRelease,
    }

    public void Start()
    {
        m_InputHandler = GetComponent<GestureInput>().InpHandler;
        m_Presses = new Vector2[FingerGestures.Instance.MaxFingers];
    }

    public void OnEnable()
    {
        m_InputHandler = GetComponent<GestureInput>().InpHandler;
        FingerGestures.OnFingerUp += OnFingerUp;
        FingerGestures.OnFingerDown += OnFingerDown;
    }

    public void OnDisable()
    {
        FingerGestures.OnFingerUp -= OnFingerUp;
        FingerGestures.OnFingerDown -= OnFingerDown;
    }

    /// <summary>
    /// Swaps left and right; eAll is left unchanged.
    /// </summary>
    public void ToggleScreenArea()
    {
        if (TapArea == GestureInput.ScreenPos.eLeft)
        {
            TapArea = GestureInput.ScreenPos.eRight;
        }
        else if (TapArea == GestureInput.ScreenPos.eRight)
        {
            TapArea = GestureInput.ScreenPos.eLeft;
        }
    }

    /// <summary>
    /// Test Finger to see if its on our screen area
    /// </summary>
    /// <param name="fingerPos"></param>
    /// <returns>True if finger is on our required screen area</returns>
    bool WithinScreenArea(Vector2 fingerPos)
    {
        if (TapArea == GestureInput.ScreenPos.eLeft)
        {
            return fingerPos.x < Screen.width / 2f;
        }
        else if (TapArea == GestureInput.ScreenPos.eRight)
        {
            // A finger exactly on the centre line is outside both the left and the right areas.
            return fingerPos.x > Screen.width / 2f;
        }

        return true;
    }

    private void OnFingerDown(int fingerIndex, Vector2 fingerPos)
    {
        if (StageStateMachine.Instance.HUD != null)
        {
            MainHUD hud = StageStateMachine.Instance.HUD.GetComponent<MainHUD>();
            if (hud.PressOverButton(fingerPos) == true)
            {
                // A press over a HUD button resets the slot and never fires a press tap.
                m_Presses[fingerIndex].x = 0;
                m_Presses[fingerIndex].y = 0;
                return;
            }
        }

        if (tapType == TapType.ePress 
            && m_InputHandler != null && 
            WithinScreenArea(fingerPos))
        {
            m_InputHandler.HandleInput(Reference, 1.0f);
        }
        else
        {
            // Release taps, and press taps outside the area or without a handler, store the start
            // point for OnFingerUp.
            m_Presses[fingerIndex] = fingerPos;
        }
    }

    private void OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
    {
        if (tapType == TapType.eRelease
            && m_InputHandler != null && WithinScreenArea(fingerPos))
        {
            // Example: a press at (100,100) and a release at (103,104) give a squared distance of
            // 9+16=25, which is not below 25, so nothing fires.
            if ((m_Presses[fingerIndex] - fingerPos).sqrMagnitude < moveMax
                && timeHeldDown < tapDuration)
            {
                m_InputHandler.HandleInput(Reference, 1.0f);
            }
        }



        // The slot is cleared whether or not the tap fired.
        m_Presses[fingerIndex].x = 0;
        m_Presses[fingerIndex].y = 0;
    }
}
