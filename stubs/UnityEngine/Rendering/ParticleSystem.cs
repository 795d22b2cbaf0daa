// Stand-in for UnityEngine.ParticleSystem: no particles are made, but the play state is kept as Unity keeps it
// (Play/Pause/Stop/Simulate act on the child systems too) together with the settings the game sets.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] float m_EmissionRate = 10f;
        bool playing, paused;

        public bool isPlaying { get { return playing; } }
        public bool isPaused { get { return paused; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }
        public float emissionRate { get { return m_EmissionRate; } set { m_EmissionRate = value; } }

        public void Play() { Each(true, p => { p.playing = true; p.paused = false; }); }
        public void Pause() { Each(true, p => { if (p.playing) { p.playing = false; p.paused = true; } }); }
        public void Stop() { Each(true, p => { p.playing = false; p.paused = false; }); }
        /// Removes the live particles; there are none here.
        public void Clear() { }
        /// Advances the system by t seconds and leaves it paused, as Unity does.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            Each(withChildren, p => { p.playing = false; p.paused = true; });
        }

        void Each(bool withChildren, System.Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
    }
}
