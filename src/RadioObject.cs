/*
 * Holds a serialized audio source and a private list of audio clips.
 */
using System.Collections.Generic;
using UnityEngine;

public class RadioObject : MonoBehaviour
{
    [SerializeField] private AudioSource _radioAudioSource;
    private List<AudioClip> _radioSongs = new List<AudioClip>();
}
