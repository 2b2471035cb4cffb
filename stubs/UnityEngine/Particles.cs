// Stand-in for the engine's particles (ParticleSystem, ParticleEmitter): nothing is simulated or
// drawn; they hold their settings, whether they play and a count of the particles emitted.
namespace UnityEngine
{
    public class ParticleSystem : Component, IEngineComponent
    {
        public bool playOnAwake = true;
        public bool loop = true;
        public float duration = 5f;
        public float playbackSpeed = 1f;
        public bool enableEmission = true;
        public float emissionRate = 10f;

        bool m_playing;
        bool m_paused;

        /// <summary>
        /// Unity advances time while the system plays; this stub never advances it, so it changes
        /// only when it is set.
        /// </summary>
        public float time { get; set; }
        public int particleCount { get; private set; }

        void IEngineComponent.OnAwake()
        {
            if (playOnAwake)
            {
                m_playing = true;
            }
        }

        void IEngineComponent.OnDestroyed()
        {
        }

        public bool isPlaying
        {
            get { return m_playing && !m_paused; }
        }

        public bool isPaused
        {
            get { return m_paused; }
        }

        public bool isStopped
        {
            get { return !m_playing; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_playing = true;
                ps.m_paused = false;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_playing = false;
                ps.m_paused = false;
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_paused = ps.m_playing;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.particleCount = 0;
            }
        }

        public void Emit(int count)
        {
            particleCount += count;
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public float minEmission = 50f;
        public float maxEmission = 50f;

        public int particleCount { get; private set; }

        /// Emits the number of particles the emission settings give (their mean).
        public void Emit()
        {
            // The engine emits a random count between minEmission and maxEmission; here every call
            // emits the same count, for example 40 and 60 give 50 each time.
            Emit(Mathf.RoundToInt((minEmission + maxEmission) * 0.5f));
        }

        public void Emit(int count)
        {
            particleCount += count;
        }

        public void ClearParticles()
        {
            particleCount = 0;
        }
    }
}
