/*
 * On the first collider entering, asks the tutorial stage to end with m_endMessageID and endTime,
 * then turns its own collider off so this happens once.
 */
using UnityEngine;

public class TutorialEnd : MonoBehaviour
{
    public string m_endMessageID;
    public float endTime;

    void OnTriggerEnter(Collider other)
    {
        StageStateTutorial.Instance.EndTutorial(m_endMessageID, endTime);
        collider.enabled = false;
    }
}
