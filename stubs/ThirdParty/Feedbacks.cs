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
    /// Animates AnimateScaleTarget's local scale from the current one to DestinationScale along AnimateScaleCurve over
    /// AnimateScaleDuration (scaled time). Without a target it only takes its time.
    /// </summary>
    [Serializable]
    public class MMF_Scale : MMF_Feedback
    {
        public Transform AnimateScaleTarget;
        public float AnimateScaleDuration = 0.2f;
        public AnimationCurve AnimateScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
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
            AnimateScaleTarget.localScale = Vector3.LerpUnclamped(start, DestinationScale, AnimateScaleCurve.Evaluate(t));
        }
    }

    /// <summary>
    /// PlayFeedbacks runs the list in order as a coroutine on this object (nothing if it is inactive): each feedback
    /// starts, an MMF_Pause holds the rest; IsPlaying stays true until all have finished.
    /// </summary>
    public class MMF_Player : MonoBehaviour
    {
        public bool IsPlaying { get; private set; }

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

        public void PlayFeedbacks()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (IsPlaying)
            {
                StopFeedbacks();
            }
            StartCoroutine(Run(++m_Generation));
        }

        public void StopFeedbacks()
        {
            StopAllCoroutines();
            m_Generation++;
            m_Running = 0;
            IsPlaying = false;
        }

        private IEnumerator Run(int generation)
        {
            IsPlaying = true;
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
