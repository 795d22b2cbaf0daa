// Stand-in for UnityEngine.AudioSource and AudioClip: nothing is heard, but a source keeps its clip, volume, loop
// and play state: it is playing from Play until Stop, or until its clip's length has passed in real time (when
// the length is known and the source does not loop).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length;

        // A blank clip (its length unknown) where a sound of the game's art would be.
        internal AudioClip() { }
        internal AudioClip(string name, float length) { this.name = name; m_Length = length; }

        /// Seconds; 0 when unknown.
        public float length { get { return m_Length; } }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;
        bool started;
        float startedAt;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = System.Math.Clamp(value, 0f, 1f); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        public bool isPlaying
        {
            get
            {
                if (!started || m_Clip == null) return false;
                if (!m_Loop && m_Clip.length > 0 && Time.realtimeSinceStartup - startedAt >= m_Clip.length) started = false;
                return started;
            }
        }

        public void Play() { started = true; startedAt = Time.realtimeSinceStartup; }
        public void Stop() { started = false; }
    }
}
