using UnityEngine;

namespace SoundManager
{
    /// <summary>
    /// A looping background sound asset. One ambience plays at a time: Play stops the one playing
    /// and starts this bank's clip, 2D and looping, until the scene unloads.
    /// </summary>
    public class AmbienceSoundBank : ScriptableObject
    {
        [SerializeField] private AudioClip _clip = null;
        [SerializeField] private float _volume = 1f;

        private static EffectSoundInstance _current;

        public EffectSoundInstance Play()
        {
            if (_current != null)
            {
                _current.StopAndDestroy();
            }
            _current = EffectSoundInstance.Create(name, _clip, _volume, true, null);
            return _current;
        }
    }
}
