// Stand-in for Feel (MoreMountains.Feedbacks): MMF_Player runs its feedbacks as a coroutine: pauses, scale animations and events.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// One feedback in a player's list. Not abstract so that lists of them are copied by Instantiate with their
    /// runtime types (Unity uses [SerializeReference] for this).
    /// </summary>
    [Serializable]
    public class MMF_Feedback
    {
        public bool Active = true;

        /// <summary>The feedback's work; runs alongside the ones that follow it (an MMF_Pause holds those).</summary>
        protected internal virtual IEnumerator Play(MMF_Player owner)
        {
            yield break;
        }

        protected internal virtual void Stop() { }
    }

    /// <summary>Holds the feedbacks after it for PauseDuration seconds (scaled time).</summary>
    [Serializable]
    public class MMF_Pause : MMF_Feedback
    {
        public float PauseDuration = 1f;
    }

    /// <summary>Invokes PlayEvents.</summary>
    [Serializable]
    public class MMF_Events : MMF_Feedback
    {
        public UnityEvent PlayEvents = new UnityEvent();

        protected internal override IEnumerator Play(MMF_Player owner)
        {
            PlayEvents.Invoke();
            yield break;
        }
    }

    /// <summary>
    /// Animates AnimateScaleTarget's local scale over AnimateScaleDuration (scaled time): Absolute maps the curve
    /// from 0..1 to RemapCurveZero..RemapCurveOne on every axis; ToDestination goes from the current scale to
    /// DestinationScale along the curve. Without a target it only takes its time.
    /// </summary>
    [Serializable]
    public class MMF_Scale : MMF_Feedback
    {
        public enum Modes
        {
            Absolute,
            ToDestination,
        }

        public Modes Mode = Modes.Absolute;
        public Transform AnimateScaleTarget;
        public float AnimateScaleDuration = 0.2f;
        public AnimationCurve AnimateScaleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0f));
        public float RemapCurveZero = 1f;
        public float RemapCurveOne = 2f;
        public Vector3 DestinationScale = new Vector3(0.5f, 0.5f, 0.5f);

        protected internal override IEnumerator Play(MMF_Player owner)
        {
            Vector3 start = AnimateScaleTarget != null ? AnimateScaleTarget.localScale : Vector3.one;
            float elapsed = 0f;
            while (elapsed < AnimateScaleDuration)
            {
                Apply(start, elapsed / AnimateScaleDuration);
                yield return null;
                elapsed += Time.deltaTime;
            }
            Apply(start, 1f);
        }

        private void Apply(Vector3 start, float t)
        {
            if (AnimateScaleTarget == null)
            {
                return;
            }
            float v = AnimateScaleCurve.Evaluate(t);
            AnimateScaleTarget.localScale = Mode == Modes.ToDestination
                ? Vector3.LerpUnclamped(start, DestinationScale, v)
                : Vector3.one * Mathf.LerpUnclamped(RemapCurveZero, RemapCurveOne, v);
        }
    }

    [Serializable]
    public class MMFeedbacksEvents
    {
        public bool TriggerUnityEvents = true;
        public UnityEvent OnPlay = new UnityEvent();
        public UnityEvent OnStop = new UnityEvent();
        public UnityEvent OnComplete = new UnityEvent();
    }

    public class MMFeedbacks : MonoBehaviour
    {
        public MMFeedbacksEvents Events = new MMFeedbacksEvents();

        public virtual bool IsPlaying { get; protected set; }

        public virtual void PlayFeedbacks() { }
        public virtual void StopFeedbacks() { }
    }

    /// <summary>
    /// PlayFeedbacks runs the list in order as a coroutine on this object (nothing if it is inactive): each feedback
    /// starts, an MMF_Pause holds the rest; IsPlaying stays true until all have finished.
    /// </summary>
    public class MMF_Player : MMFeedbacks
    {
        public List<MMF_Feedback> FeedbacksList = new List<MMF_Feedback>();

        private int m_Running;
        private int m_Generation;

        /// <summary>Stand-in: adds a feedback as the inspector would.</summary>
        public T AddFeedback<T>(T feedback) where T : MMF_Feedback
        {
            FeedbacksList.Add(feedback);
            return feedback;
        }

        public T GetFeedbackOfType<T>() where T : MMF_Feedback
        {
            foreach (MMF_Feedback f in FeedbacksList)
            {
                if (f is T t)
                {
                    return t;
                }
            }
            return null;
        }

        public override void PlayFeedbacks()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (IsPlaying)
            {
                StopRunning();
            }
            StartCoroutine(Run(++m_Generation));
        }

        public override void StopFeedbacks()
        {
            bool was = IsPlaying;
            StopRunning();
            if (was && Events.TriggerUnityEvents)
            {
                Events.OnStop.Invoke();
            }
        }

        private void StopRunning()
        {
            StopAllCoroutines();
            m_Generation++;
            m_Running = 0;
            IsPlaying = false;
            foreach (MMF_Feedback f in FeedbacksList)
            {
                f.Stop();
            }
        }

        private IEnumerator Run(int generation)
        {
            IsPlaying = true;
            if (Events.TriggerUnityEvents)
            {
                Events.OnPlay.Invoke();
            }
            foreach (MMF_Feedback feedback in FeedbacksList.ToArray())
            {
                if (feedback == null || !feedback.Active)
                {
                    continue;
                }
                if (feedback is MMF_Pause pause)
                {
                    if (pause.PauseDuration > 0f)
                    {
                        yield return new WaitForSeconds(pause.PauseDuration);
                    }
                    continue;
                }
                IEnumerator work = feedback.Play(this);
                if (work != null)
                {
                    m_Running++;
                    StartCoroutine(Track(work, generation));
                }
                if (generation != m_Generation)
                {
                    yield break;
                }
            }
            while (m_Running > 0)
            {
                yield return null;
            }
            IsPlaying = false;
            if (Events.TriggerUnityEvents)
            {
                Events.OnComplete.Invoke();
            }
        }

        private IEnumerator Track(IEnumerator work, int generation)
        {
            yield return work;
            if (generation == m_Generation)
            {
                m_Running--;
            }
        }

        private void OnDisable()
        {
            m_Generation++;
            m_Running = 0;
            IsPlaying = false;
        }
    }
}
