/*
 * Plays a short flicker on the object's renderer each time it is enabled: on for 0.05 s, off for
 * 0.02 s, then on for 0.02 s, with the static sound on each switch-on. After that it either hides
 * the renderer for a random delay around AutoDelay and repeats, or deactivates the whole object
 * when AutoDelay is not positive.
 */
using System;
using UnityEngine;

public class MainMenuTVFlicker : MonoBehaviour
{
    private float m_Countdown;
    public float AutoDelay;
    public AudioClip StaticNoise;

    enum State
    {
        FirstFlicker,
        Off,
        SecondFlicker,
        Delay,
    }
    State m_State;

    void OnEnable()
    {
        m_Countdown = 0.05f;
        m_State = State.FirstFlicker;
        SetEnabled(true);
    }

    void Update()
    {
        m_Countdown -= Time.deltaTime;
        if (m_Countdown <= 0)
        {
            switch (m_State)
            {
                case State.FirstFlicker:
                    m_State = State.Off;
                    SetEnabled(false);
                    m_Countdown = 0.02f;
                    break;
                case State.Off:
                    m_State = State.SecondFlicker;
                    SetEnabled(true);
                    m_Countdown = 0.02f;
                    break;
                case State.SecondFlicker:
                    if (AutoDelay > 0)
                    {
                        m_State = State.Delay;
                        SetEnabled(false);
                        // AutoDelay 4 gives 3 to 5 seconds. AutoDelay 0.5 can give a negative
                        // countdown, which expires on the next frame.
                        m_Countdown = UnityEngine.Random.Range(AutoDelay - 1.0f, AutoDelay + 1.0f);
                    }
                    else
                    {
                        gameObject.SetActiveRecursively(false);
                    }
                    break;
                case State.Delay:
                    // Calling OnEnable directly restarts the flicker cycle without reactivating
                    // the object.
                    OnEnable();
                    break;
            }
        }
    }

    void SetEnabled(bool enable)
    {
        renderer.enabled = enable;
        if (enable)
        {
            audio.PlayOneShot(StaticNoise);
        }
    }
}
