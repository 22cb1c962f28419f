/*
 * Switches the Animator's "Activate" bool on or off for this object, and plays a given sound bank
 * at its position.
 */
using SoundManager;
using UnityEngine;

public class Reviver : MonoBehaviour
{
    private Animator _reviverAnim;

    
    void Start()
    {
        _reviverAnim = GetComponent<Animator>();
    }

    public void Activate()
    {
        _reviverAnim.SetBool("Activate", true);
    }

    public void DeActivate()
    {
        _reviverAnim.SetBool("Activate", false);
    }
    
    public void PlaySound(EffectSoundBank soundBank)
    {
        soundBank.Play(transform.position);
    }
}
