// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio sources, clips and mixers (silent; values kept).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Channels = 1;
        [SerializeField] private int m_Frequency = 44100;

        public int samples => m_Samples;
        public int channels => m_Channels;
        public int frequency => m_Frequency;
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        private float m_StartTime = -1f;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }

        /// <summary>Playing from Play() until the clip's length has passed (unscaled time), or forever when looping.</summary>
        public bool isPlaying => m_StartTime >= 0f && (m_Loop || (m_Clip != null && Time.unscaledTime - m_StartTime < m_Clip.length));

        public float time
        {
            get => m_StartTime < 0f ? 0f : Time.unscaledTime - m_StartTime;
            set => m_StartTime = Time.unscaledTime - value;
        }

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

        public bool ClearFloat(string name) => m_Values.Remove(name);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
