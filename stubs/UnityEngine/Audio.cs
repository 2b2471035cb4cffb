// Stand-in for the engine's audio (AudioSource, AudioClip, AudioListener): no sound; a source is
// "playing" for its clip's length in game time (forever when it loops), a one-shot is logged, the
// rest only holds values.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip()
        {
            frequency = 44100;
            channels = 2;
        }

        /// <summary>
        /// Length is settable in this stub, while Unity's length is read-only and comes from the
        /// clip's audio data.
        /// </summary>
        public float length { get; set; }
        public int frequency { get; set; }
        public int channels { get; set; }

        public int samples
        {
            get { return (int)(length * frequency); }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour, IEngineComponent
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool ignoreListenerVolume;

        bool m_playing;
        bool m_paused;
        float m_start;
        float m_pausedAt;

        void IEngineComponent.OnAwake()
        {
            if (playOnAwake && clip != null && enabled)
            {
                Play();
            }
        }

        void IEngineComponent.OnDestroyed()
        {
        }

        float Elapsed
        {
            get { return ((m_paused ? m_pausedAt : Time.time) - m_start) * Mathf.Abs(pitch); }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused || clip == null)
                {
                    return false;
                }
                if (!loop && Elapsed >= clip.length)
                {
                    m_playing = false;
                }
                return m_playing;
            }
        }

        /// The play position in seconds.
        public float time
        {
            get
            {
                if (!m_playing || clip == null || clip.length <= 0f)
                {
                    return 0f;
                }
                float t = Mathf.Max(0f, Elapsed);
                return loop ? Mathf.Repeat(t, clip.length) : Mathf.Min(t, clip.length);
            }
            set
            {
                m_start = (m_paused ? m_pausedAt : Time.time) - value / Mathf.Max(Mathf.Abs(pitch), 1e-6f);
            }
        }

        public void Play()
        {
            PlayAfter(0f);
        }

        /// Starts after a delay given in samples at 44100 Hz.
        public void Play(ulong delay)
        {
            PlayAfter(delay / 44100f);
        }

        void PlayAfter(float delay)
        {
            if (m_paused && m_playing)
            {
                m_start += Time.time - m_pausedAt;
                m_paused = false;
                return;
            }
            m_playing = true;
            m_paused = false;
            m_start = Time.time + delay;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
        }

        public void Pause()
        {
            if (m_playing && !m_paused)
            {
                m_paused = true;
                m_pausedAt = Time.time;
            }
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// Only logs the clip and ignores volumeScale in this stub, while Unity plays the clip once
        /// at the source's volume times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                Debug.Log("[audio] one-shot " + clip.name + " on " + gameObject.name);
            }
        }
    }
}
