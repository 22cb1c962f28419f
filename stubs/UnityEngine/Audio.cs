// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio sources, clips and mixers (silent; values kept).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Frequency = 44100;

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_SpatialBlend;
        private float m_StartTime = -1f;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }

        /// <summary>Playing from Play() until the clip's length has passed (unscaled time), or forever when looping.</summary>
        public bool isPlaying => m_StartTime >= 0f && (m_Loop || (m_Clip != null && Time.unscaledTime - m_StartTime < m_Clip.length));

        public void Play() { m_StartTime = Time.unscaledTime; }
        public void Stop() { m_StartTime = -1f; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        /// <summary>Sets an exposed parameter; the stand-in accepts any name.</summary>
        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);
    }
}
