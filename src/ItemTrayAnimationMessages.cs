/*
 * Plays a given sound bank at this object's position.
 */
using SoundManager;
using UnityEngine;

public class ItemTrayAnimationMessages : MonoBehaviour
{
    public void PlaySound(SoundManager.EffectSoundBank sound)
    {
        sound.Play(transform.position);
    }
}
