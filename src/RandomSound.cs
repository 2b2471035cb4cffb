using UnityEngine;

/// <summary>
/// A sound with several takes, normal and comedy; each read picks one at random. A list with no
/// clips gives none.
/// </summary>
[System.Serializable]
public class RandomSound
{
    public AudioClip[] m_normalClips;
    public AudioClip[] m_comedyClips;

    /// <summary>
    /// Any take, normal or comedy.
    /// </summary>
    public AudioClip Sound
    {
        get
        {
            int count = m_normalClips.Length + m_comedyClips.Length;
            if (count == 0)
            {
                return null;
            }
            int i = Random.Range(0, count);
            return i < m_normalClips.Length ? m_normalClips[i] : m_comedyClips[i - m_normalClips.Length];
        }
    }

    public AudioClip NormalSound
    {
        get { return Pick(m_normalClips); }
    }

    public AudioClip ComedySound
    {
        get { return Pick(m_comedyClips); }
    }

    private static AudioClip Pick(AudioClip[] clips)
    {
        return clips.Length == 0 ? null : clips[Random.Range(0, clips.Length)];
    }
}
