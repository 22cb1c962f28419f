// The engine's part of an animation clip: an event that the clip raises at a time after it starts playing.
using System;
using System.Collections;
using UnityEngine;

namespace Host
{
    public class AnimationEventAtTime : MonoBehaviour
    {
        float _time;
        Action _event;

        public void Play(float time, Action animationEvent)
        {
            _time = time;
            _event = animationEvent;
        }

        IEnumerator Start()
        {
            yield return new WaitForSeconds(_time);
            _event();
        }
    }
}
