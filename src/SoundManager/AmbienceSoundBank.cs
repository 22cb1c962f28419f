using UnityEngine;

namespace SoundManager
{
    /// <summary>
    /// A looping background sound asset: Play starts this bank's clip, 2D and looping, until the
    /// scene unloads.
    /// </summary>
    public class AmbienceSoundBank : ScriptableObject
    {
        [SerializeField] private AudioClip _clip = null;
        [SerializeField] private float _volume = 1f;

        public EffectSoundInstance Play()
        {
            return EffectSoundInstance.Create(name, _clip, _volume, true, null);
        }
    }
}
