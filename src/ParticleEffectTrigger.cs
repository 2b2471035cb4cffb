/*
 * Plays a set of particle effects, with their audio, the first time an object with the configured
 * tag enters the trigger, and hides them again five seconds later.
 */
using UnityEngine;

public class ParticleEffectTrigger : MonoBehaviour
{
    [SerializeField]
    private string m_objectTag;
    [SerializeField]
    private GameObject[] m_particleEffects;

    private bool m_isTriggered = false;

    void Awake()
    {
        // Effects start hidden so nothing shows until the trigger fires.
        foreach (GameObject go in m_particleEffects)
            go.SetActiveRecursively(false);
    }

	void OnTriggerEnter(Collider other)
	{
        // The flag is never reset, so the effects fire only once per instance.
        if (!m_isTriggered && other.gameObject.CompareTag(m_objectTag))
        {
            Invoke("StopEffects", 5);
            m_isTriggered = true;

            foreach (GameObject go in m_particleEffects)
            {
                go.SetActiveRecursively(true);
                go.GetComponent<ParticleSystem>().Play(false);

                if (go.audio != null)
                    go.audio.Play();
            }
        }
	}

    void StopEffects()
    {
        foreach (GameObject go in m_particleEffects)
        {
            go.GetComponent<ParticleSystem>().Stop();
            go.SetActiveRecursively(false);
        }
    }
}
