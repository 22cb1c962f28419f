using UnityEngine;

namespace SoundManager
{
    /// <summary>
    /// One playing sound: an AudioSource on its own object. The source plays at BaseVolume times
    /// VolumeMultiplier (clamped to 0..1). A one-shot destroys itself once its clip has played (by
    /// real time); a looping one lives until StopAndDestroy or its scene unloads.
    /// </summary>
    public class EffectSoundInstance : MonoBehaviour
    {
        private AudioSource _source;
        private float _baseVolume = 1f;
        private float _volumeMultiplier = 1f;
        private bool _looping;
        private float _endTime;

        public float BaseVolume
        {
            get => _baseVolume;
            // Setting either factor reapplies the clamped product to the source at once.
            set { _baseVolume = value; ApplyVolume(); }
        }

        public float VolumeMultiplier
        {
            get => _volumeMultiplier;
            set { _volumeMultiplier = value; ApplyVolume(); }
        }

        public float GetCurrentVolume()
        {
            // Unclamped: base 0.8 and multiplier 1.5 give 1.2 here, while the source plays at 1.
            return _baseVolume * _volumeMultiplier;
        }

        public void SetBaseVolume(float volume)
        {
            BaseVolume = volume;
        }

        public void SetVolumeMultiplier(float multiplier)
        {
            VolumeMultiplier = multiplier;
        }

        public EffectSoundInstance SetLooping(bool looping)
        {
            _looping = looping;
            _source.loop = looping;
            return this;
        }

        public void StopAndDestroy()
        {
            _source.Stop();
            Destroy(gameObject);
        }

        internal static EffectSoundInstance Create(string soundName, AudioClip clip, float volume, bool looping, Vector3? position)
        {
            GameObject soundObject = new GameObject("Sound " + soundName);
            if (position.HasValue)
            {
                soundObject.transform.position = position.Value;
            }
            EffectSoundInstance instance = soundObject.AddComponent<EffectSoundInstance>();
            // The source must be assigned before ApplyVolume and SetLooping, which both use it;
            // calling them earlier would throw.
            instance._source = soundObject.AddComponent<AudioSource>();
            instance._source.clip = clip;
            // With a position the sound is fully 3D (1); without one it is 2D (0) and heard the
            // same everywhere.
            instance._source.spatialBlend = position.HasValue ? 1f : 0f;
            // The field is set instead of BaseVolume, and ApplyVolume is then called once.
            instance._baseVolume = volume;
            instance.ApplyVolume();
            instance.SetLooping(looping);
            // Unscaled time, so a one-shot still ends on schedule while Time.timeScale is 0. A
            // null clip gives an end time of now, so the object goes on its first Update.
            instance._endTime = Time.unscaledTime + (clip != null ? clip.length : 0f);
            instance._source.Play();
            return instance;
        }

        private void ApplyVolume()
        {
            _source.volume = Mathf.Clamp01(GetCurrentVolume());
        }

        private void Update()
        {
            // _endTime is set only in Create, so turning looping off later ends the object at the
            // first Update past creation time plus one clip length.
            if (!_looping && Time.unscaledTime >= _endTime)
            {
                Destroy(gameObject);
            }
        }
    }
}
