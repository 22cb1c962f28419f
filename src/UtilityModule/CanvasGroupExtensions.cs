/*
 * Fades a CanvasGroup's alpha to a target over unscaled time, optionally shaped by an
 * AnimationCurve, and runs a callback at the end. Fade starts the routine through CoroutineHelper
 * with the group itself as key.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;

namespace UtilityModule
{
    public static class CanvasGroupExtensions
    {
        public static IEnumerator FadeRoutine(this CanvasGroup cg, float alpha, float duration = -1, UnityAction postFadeAction = null, AnimationCurve curveToUse = null )
        {

            if(cg.alpha == alpha)
            {
                postFadeAction?.Invoke();
                yield break;
            }

            // A negative duration, the default, means 0.3 seconds. A duration of 0 skips the loop
            // and snaps straight to the target.
            float fadeTime = duration >= 0 ? duration : 0.3f;

            bool usesCurve  = curveToUse != null;

            float timeStarted = Time.unscaledTime;
            float timeElapsed = Time.unscaledTime - timeStarted;
            float startingAlpha = cg.alpha;

            while (timeElapsed < fadeTime)
            {
                if (cg == null)
                {
                    yield break;
                }

                // Example: a fade from 1 to 0 over 0.3 s, 0.15 s in, gives t 0.5 and alpha 0.5
                // without a curve. Mathf.Lerp clamps curve output outside 0..1.
                float timeBasedOnCurve = usesCurve ? curveToUse.Evaluate(timeElapsed / fadeTime) : (timeElapsed / fadeTime);

                cg.alpha = Mathf.Lerp(startingAlpha, alpha, timeBasedOnCurve);

                yield return null;

                timeElapsed = Time.unscaledTime - timeStarted;
            }
            cg.alpha = alpha;
            postFadeAction?.Invoke();
        }

        public static void Fade(this CanvasGroup cg, float alpha, float duration = -1, UnityAction postFadeAction = null, AnimationCurve curveToUse = null)
        {
            CoroutineHelper.StartNew(FadeRoutine(cg, alpha, duration, postFadeAction, curveToUse), cg);
        }
    }
}
