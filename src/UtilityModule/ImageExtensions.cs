/*
 * Fades an Image's alpha over unscaled time while keeping its RGB, shaping progress with an
 * AnimationCurve. Fade runs the routine through CoroutineHelper with the image as key.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UtilityModule
{
    public static class ImageExtensions
    {
        public static IEnumerator FadeImageAlpha(this Image image, float targetAlpha, float duration = -1, UnityAction postFadeAction = null, AnimationCurve curveToUse = null)
        {
            // If alpha already equals the target exactly, the callback runs at once and nothing
            // animates.
            if (image.color.a == targetAlpha)
            {
                postFadeAction?.Invoke();
                yield break;
            }

            // A negative duration means 0.1 seconds, a shorter default than the CanvasGroup fade.
            float fadeTime = duration >= 0 ? duration : 0.1f;

            // No curve means a linear 0-to-1 curve, so progress equals the elapsed fraction.
            if (curveToUse == null)
            {
                curveToUse = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }


            float timeStarted = Time.unscaledTime;
            float timeElapsed = Time.unscaledTime - timeStarted;
            Color startingColor = image.color;

            while (timeElapsed < fadeTime)
            {
                // Curve output is blended through MiscUtils.LerpExtrapolate from the starting
                // alpha. Elapsed time is then updated before yielding.
                image.color = new Color(startingColor.r, startingColor.g, startingColor.b, MiscUtils.LerpExtrapolate(startingColor.a, targetAlpha, curveToUse.Evaluate(timeElapsed / fadeTime)));

                timeElapsed = Time.unscaledTime - timeStarted;

                yield return null;

                // A destroyed image ends the fade, as FadeCanvasGroup does for its group.
                if (image == null)
                {
                    yield break;
                }
            }

            // Sets the exact target alpha on completion, whatever the last frame's interpolated
            // value was.
            image.color = new Color(startingColor.r, startingColor.g, startingColor.b, targetAlpha);

            postFadeAction?.Invoke();
        }

        public static void Fade(this Image image, float targetAlpha, float duration = -1, UnityAction postFadeAction = null, AnimationCurve curveToUse = null)
        {
            CoroutineHelper.StartNew(FadeImageAlpha(image, targetAlpha, duration, postFadeAction, curveToUse ), image);
        }
    }
}
