using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws whole numbers from a range without repeats: each value comes up once until all have been
/// drawn, then the selection is exhausted until Reset.
/// </summary>
public class RandomSelection
{
    private int m_min;
    private int m_max;
    private List<int> m_remaining = new List<int>();

    /// <summary>
    /// Sets the range, both ends included, with every value in it still to draw.
    /// </summary>
    public void Init(int min, int max)
    {
        m_min = min;
        m_max = max;
        Reset();
    }

    public bool IsExhausted
    {
        get { return m_remaining.Count == 0; }
    }

    public void Reset()
    {
        m_remaining.Clear();
        for (int i = m_min; i <= m_max; ++i)
        {
            m_remaining.Add(i);
        }
    }

    public int PickValue()
    {
        int index = Random.Range(0, m_remaining.Count);
        int value = m_remaining[index];
        m_remaining.RemoveAt(index);
        return value;
    }
}
