/*
 * Plays the hammer animation at double speed on a hammer press, then dispatches the configured
 * stage event once the sped-up clip has run; a flag ignores further presses until re-enabled.
 */
using UnityEngine;


public class SkipScreen : MonoBehaviour {
    [SerializeField]
    private Animation m_hammerAnim;
    [SerializeField]
    public EStageEvent m_eventRaised;
    private bool m_isSkipping;


    void OnEnable()
    {
		UIManager.instance.ReplaceCamera(0, GetComponentInChildren<Camera>());
        m_isSkipping = false;
        m_hammerAnim.Stop();
    }

    void OnDisable()
    {
        // Drops a pending Skip so a disabled screen never dispatches its event.
        CancelInvoke("Skip");
    }

    void OnHammerPressed()
    {
        if (m_isSkipping)
        {
            return;
        }
        BroadcastMessage("OnSkippingScreen", SendMessageOptions.DontRequireReceiver);

        Transform hammerTransform = transform.Find("SkipHammer");
        if (hammerTransform != null)
        {
            hammerTransform.GetComponentInChildren<AudioSource>().Play();
        }

        m_isSkipping = true;
        m_hammerAnim.Play();

        m_hammerAnim[m_hammerAnim.clip.name].speed = 2;

        // At speed 2 the clip runs in half its length, so a 1.0 s clip triggers Skip after 0.5 s,
        // as it ends.
        Invoke("Skip", m_hammerAnim.clip.length / 2);
    }

    void Skip()
    {
        if (StageEventManager.Instance != null)
        {
            StageEventManager.Instance.DispatchEvent(this, new StageEvent(m_eventRaised, gameObject));
        }
    }
}
