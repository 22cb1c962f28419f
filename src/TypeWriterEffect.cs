/*
 * Reveals _targetString one character at a time in a TMP_Text on the same object, playing a sound
 * at each step, and sets FinishedTypeWriter once the full string shows.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TypeWriterEffect : MonoBehaviour
{
    [SerializeField] private string _targetString;
    [SerializeField] private float _typeWriterSpeed = 0.1f;

    private string _currentString;

    private TMP_Text _text;

    private bool _finishedTypeWriter;
    public bool FinishedTypeWriter => _finishedTypeWriter;

    [SerializeField] private SoundManager.EffectSoundBank _typeWriterSound;
    void Start()
    {
        StartTypewriter();
    }

    public void StartTypewriter()
    {
        // A restart replaces the run still typing, the only routine this component starts.
        StopAllCoroutines();
        StartCoroutine(TypewriterRoutine());
    }
    IEnumerator TypewriterRoutine()
    {
        _finishedTypeWriter = false;

        if (_text == null)
        {
            _text = GetComponent<TMP_Text>();
        }

        // Runs Length + 1 steps, the first showing an empty string; for example, "Hi" shows "",
        // "H" and "Hi", plays three sounds and waits 3 × _typeWriterSpeed before finishing.
        for (int i = 0; i < _targetString.Length + 1; i++)
        {
            _currentString = _targetString.Substring(0, i);
            _text.text = _currentString;

            _typeWriterSound.Play();

            yield return new WaitForSeconds(_typeWriterSpeed);
        }

        _finishedTypeWriter = true;
    }

    
}
