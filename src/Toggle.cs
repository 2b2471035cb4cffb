using System;
using UnityEngine;

/// <summary>
/// An on/off switch: a tap flips it and tells ToggleEvent the new state.
/// </summary>
public class Toggle : MonoBehaviour
{
    public event Action<bool> ToggleEvent;

    private bool m_on;

    /// <summary>
    /// Sets the state; with notify the listeners hear of it as they do of a tap.
    /// </summary>
    public void Set(bool on, bool notify)
    {
        m_on = on;
        if (notify && ToggleEvent != null)
        {
            ToggleEvent(on);
        }
    }

    /// <summary>
    /// The switch's button calls this on a tap.
    /// </summary>
    private void Flip()
    {
        Set(!m_on, true);
    }
}
