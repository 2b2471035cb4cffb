using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A news ticker on a label: the label rises by m_distance at m_speed showing one entry, then
/// drops back with the next, round and round.
/// </summary>
public class VertScrollingText : MonoBehaviour
{
    public float m_distance = 1f;
    public float m_speed = 0.25f;

    private List<string> m_entries = new List<string>();
    private int m_current;
    private float m_offset;
    private Vector3 m_start;

    private void Start()
    {
        m_start = transform.localPosition;
    }

    public void AddEntry(string entry)
    {
        m_entries.Add(entry);
        if (m_entries.Count == 1)
        {
            GetComponent<SpriteText>().Text = entry;
        }
    }

    private void Update()
    {
        if (m_entries.Count == 0)
        {
            return;
        }
        m_offset += m_speed * Time.deltaTime;
        if (m_offset >= m_distance)
        {
            m_offset = 0f;
            m_current = (m_current + 1) % m_entries.Count;
            GetComponent<SpriteText>().Text = m_entries[m_current];
        }
        transform.localPosition = m_start + Vector3.up * m_offset;
    }
}
