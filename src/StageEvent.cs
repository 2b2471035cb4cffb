/*
 * Holds one stage event: its type, the GameObject that raised it and an optional payload, all set
 * once in the constructor and exposed read-only.
 */
using UnityEngine;

public class StageEvent
{
    private EStageEvent m_type;
    private Object m_data;
    private GameObject m_sender;

    public StageEvent(EStageEvent eventType, GameObject sender, Object eventData = null)
    {
        m_type = eventType;
        m_data = eventData;
        m_sender = sender;
    }

    public EStageEvent Type 
    { 
        get { return m_type; }
    }

    public GameObject Sender 
    {
        get { return m_sender; }    
    }

    public Object Data
    {
        get { return m_data; }
    }
}
