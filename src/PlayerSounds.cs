using UnityEngine;

public class PlayerSounds : MonoBehaviour 
{
    private PlayerAttributes m_Attributes;
    public AudioSource Source;

    void Start()
    {
        m_Attributes = GetComponentInChildren<PlayerAttributes>();
    }

    public void Jump()
    {
        PlaySound(m_Attributes.JumpSound);
    }

    public void Land()
    {
        PlaySound(m_Attributes.LandSound);
    }

    public void Hit()
    {
        PlaySound(m_Attributes.HitSound);
    }

    public void Wipeout()
    {
        PlaySound(m_Attributes.WipeoutSound);
    }

    private void PlaySound(RandomSound sound)
    {
        // Sounds are skipped during playback because recorded sounds are replayed as events.
        if (Replay.Playing) 
            return; //do not fire any audio during replay playback
        // Falls back to a child AudioSource when none is assigned in the inspector.
        if (Source == null)
        {
            // NOTE Temporary fix for in-game purchases missing out AudioSource references
            Source = GetComponentInChildren<AudioSource>();
        }
        Source.PlayOneShot(sound.Sound);
    }
}
