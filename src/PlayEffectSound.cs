/*
 * Plays whichever effect sound bank it is handed.
 */
using SoundManager;

using UnityEngine;

public class PlayEffectSound : MonoBehaviour
{
    public void PlaySound(EffectSoundBank sound)
    {
        sound.Play();
    }
}
