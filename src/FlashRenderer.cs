using UnityEngine;

/// <summary>
/// Quick and dirty class for flashing a renderilcious Unity UI object
/// </summary>
/// <remarks>
/// If the object doesn't have a renderer, nothing will happen.
/// </remarks>
public class FlashRenderer : MonoBehaviour 
{
    private int m_numCycles;            // Number of times to flash
    private float m_flashTime;          // Flash rate
    private int m_currentCycle = 0;     // Current cycle being executed
    private bool m_initialState;        // Initial state of the object

    /// <summary>
    /// Stops the object flashing and restores initial state.
    /// </summary>
    public void StopFlashing()
    {
        CancelInvoke("Flash");
        gameObject.SetActiveRecursively(m_initialState);
        m_currentCycle = 0;
    }

    /// <summary>
    /// Makes the targeted object flash. Does nothing if it is already flashing.
    /// </summary>
    /// <param name="cycles">Number of flash cycles</param>
    /// <param name="flashTime">Flash rate in seconds</param>
    public void StartFlashing(int cycles, float flashTime)
    {
        // With no renderer, or while a flash is in progress, the call changes nothing.
        if (!renderer || m_currentCycle > 0)
            return;
        
        CancelInvoke("Flash");

        if (m_currentCycle == 0)
            m_initialState = gameObject.active;

        m_currentCycle = 0;
        m_numCycles = cycles;
        m_flashTime = flashTime;
        Flash();
    }

    // Flashing implementation
    private void Flash()
    {
        gameObject.SetActiveRecursively(!gameObject.active);

        // Each cycle is one toggle, and the last is replaced by the initial state. For example,
        // cycles 4 and flashTime 0.5 from active give off at 0 s, on at 0.5, off at 1.0 and active
        // again at 1.5. Cycles of 0 or less never match, so flashing continues until StopFlashing.
        if (++m_currentCycle == m_numCycles)
        {
            m_currentCycle = 0;
            gameObject.SetActiveRecursively(m_initialState);
        }
        else Invoke("Flash", m_flashTime);
    }
}
