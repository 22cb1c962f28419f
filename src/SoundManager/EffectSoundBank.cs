using UnityEngine;

namespace SoundManager
{
    /// <summary>
    /// A sound effect asset: each Play picks one of its clips at random and plays it on a new
    /// object (positioned and 3D for Play(position), 2D otherwise). A one-shot removes itself when
    /// its clip has played, at once when the bank has no clip. Play never returns null.
    /// </summary>
    public class EffectSoundBank : ScriptableObject
    {
        [SerializeField] private AudioClip[] _clips = new AudioClip[0];
        [SerializeField] private float _volume = 1f;

        public EffectSoundInstance Play()
        {
            return EffectSoundInstance.Create(name, ChooseClip(), _volume, false, null);
        }

        public EffectSoundInstance Play(Vector3 position)
        {
            return EffectSoundInstance.Create(name, ChooseClip(), _volume, false, position);
        }

        private AudioClip ChooseClip()
        {
            return _clips == null || _clips.Length == 0 ? null : _clips[Random.Range(0, _clips.Length)];
        }
    }
}
