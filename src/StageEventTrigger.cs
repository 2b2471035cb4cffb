/*
 * Raises a configured stage event through StageEventManager when an object with a listed tag
 * contacts this object. m_triggerMode picks which of the six physics callbacks acts, and the
 * others ignore contacts. The event carries this GameObject as sender and the other GameObject as
 * data. With m_disableOnTrigger set, this object's own collider is switched off after a dispatch.
 */
using System;
using UnityEngine;

public class StageEventTrigger : MonoBehaviour
{
	public EStageEvent m_raiseEventType;

	public EEventTriggerMode m_triggerMode;

	public string m_objectTag;

	public bool m_disableOnTrigger = false;

    private string[] m_tags;

	void Start ()
    {
        // Tags may be separated by spaces, commas, periods, colons or tabs. For example, "Player,
        // Ball" splits into "Player", "" and "Ball", and the empty entry matches no real tag.
        m_tags = m_objectTag.Split(new char[] { ' ', ',', '.', ':', '\t' });
	}
	
	void Update ()
    {
	}

	void OnTriggerEnter(Collider other)
	{
		// The other collider's tag must equal one listed tag exactly, including case.
		if (m_triggerMode == EEventTriggerMode.OnTriggerEnter
            && Array.Exists(m_tags, i => i == other.tag))
		{
			StageEventManager.Instance.DispatchEvent(this, new StageEvent(m_raiseEventType, gameObject, other.gameObject));

			if (m_disableOnTrigger)
			{
				collider.enabled = false;
			}
		}
	}

	void OnTriggerStay(Collider other)
	{
		if (m_triggerMode == EEventTriggerMode.OnTriggerStay
            && Array.Exists(m_tags, i => i == other.tag))
		{
			StageEventManager.Instance.DispatchEvent(this, new StageEvent(m_raiseEventType, gameObject, other.gameObject));

			if (m_disableOnTrigger)
			{
				collider.enabled = false;
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (m_triggerMode == EEventTriggerMode.OnTriggerExit
            && Array.Exists(m_tags, i => i == other.tag))
		{
			StageEventManager.Instance.DispatchEvent(this, new StageEvent(m_raiseEventType, gameObject, other.gameObject));

			if (m_disableOnTrigger)
			{
				collider.enabled = false;
			}
		}
	}

	void OnCollisionEnter(Collision info)
	{
		// Collision callbacks read the tag and GameObject from info.collider, the other body's
		// collider.
		if (m_triggerMode == EEventTriggerMode.OnColliderEnter
            && Array.Exists(m_tags, i => i == info.collider.tag))
		{
			StageEventManager.Instance.DispatchEvent(this, new StageEvent(m_raiseEventType, gameObject, info.collider.gameObject));

			if (m_disableOnTrigger)
			{
				collider.enabled = false;
			}
		}
	}

	void OnCollisionStay(Collision info)
	{
		if (m_triggerMode == EEventTriggerMode.OnColliderStay
            && Array.Exists(m_tags, i => i == info.collider.tag))
		{
			StageEventManager.Instance.DispatchEvent(this, new StageEvent(m_raiseEventType, gameObject, info.collider.gameObject));

			if (m_disableOnTrigger)
			{
				collider.enabled = false;
			}
		}
	}

	void OnCollisionExit(Collision info)
	{
		if (m_triggerMode == EEventTriggerMode.OnColliderExit
            && Array.Exists(m_tags, i => i == info.collider.tag))
		{
			StageEventManager.Instance.DispatchEvent(this, new StageEvent(m_raiseEventType, gameObject, info.collider.gameObject));

			if (m_disableOnTrigger)
			{
				collider.enabled = false;
			}
		}
	}
}
