using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Video;
using UnityEngine.UI;

namespace UtilityModule {
	// Contains functions that use coroutines to perform simple functions (alphas, colours, sizes)
	public static class RoutineUtils{
		
		/// <summary>
		/// Assign is a plain method, not an iterator, and that is what lets it take a ref
		/// parameter; adding a yield would stop it compiling. It stops the routine the field held,
		/// stores the new one and returns it unstarted, so the caller must still pass the result to
		/// StartCoroutine. If parentBehaviour is null, the old routine keeps running but the field
		/// is replaced anyway.
		/// </summary>
		public static IEnumerator Assign(this MonoBehaviour parentBehaviour, ref IEnumerator varToReplace, IEnumerator newRoutineToUse) {		
			// Stops the var from running if it had already been assigned, and the MonoBehaviour we are using is not null
			if (varToReplace != null && parentBehaviour != null) {
				// StopCoroutine with an IEnumerator only stops a routine started from that same
				// enumerator on this same behaviour. One started on another MonoBehaviour keeps
				// running.
				parentBehaviour.StopCoroutine(varToReplace);
			}
			// Set var to be the new routine
			varToReplace = newRoutineToUse;
			return varToReplace;
		}
		
		// To complete any action once the specified amount of time has passed
		public static IEnumerator DelayBeforeAction(float delayLength, UnityEngine.Events.UnityAction action) {
			yield return new WaitForSeconds(delayLength);
			// I am here to tell you that the action has happened
			action?.Invoke();
		}
		
		// To execute any action after one frame
		public static IEnumerator PerformActionAfterOneFrame(UnityEngine.Events.UnityAction action) {
			yield return null;
			// I am here to tell you that the action has happened
			action?.Invoke();
		}

		public static IEnumerator WaitUntilTimelineReachedEnd(PlayableDirector director, UnityEngine.Events.UnityAction completeAction) {
			// Timeline hasn't stopped
			if (director.extrapolationMode != DirectorWrapMode.None) {
				// Any wrap mode other than None is switched to None here, so the timeline stops at
				// its end and the wait below reaches it.
				director.extrapolationMode = DirectorWrapMode.None;
			}
			// Wait for timeline to complete
			while (director.time < director.duration) {
				// This loop ends only when time reaches duration, so a director paused before then
				// leaves this routine waiting.
				yield return null;
			}
			// Timeline has stopped, give result of complete
			completeAction?.Invoke();
		}

		// To fade a canvasgroup to a certain alpha value
		public static IEnumerator FadeCanvasGroup(CanvasGroup group, float targetAlpha, float initialDelay, float timeForFade, UnityEngine.Events.UnityAction postFadeAction = null, AnimationCurve curveToUse = null){
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				// WaitForSeconds counts scaled time, so with Time.timeScale at 0 the delay never
				// ends, while the fade below runs on unscaled time.
				yield return new WaitForSeconds(initialDelay);
			}
			// Already at the target value, do not bother attempting to animate
			if (group.alpha == targetAlpha) {
				// This is an exact float comparison. On a match the callback fires in the same
				// step the delay ends, with no frame of animation.
				postFadeAction?.Invoke();
				yield break;
			}

			// Without a curve, progress is elapsed / timeForFade. The first frame draws the start
			// value, and with 0.5 s a frame at 0.2 s gives 0.4. A timeForFade of 0 or less skips
			// the loop and snaps to the target.
			bool usesCurve = curveToUse != null;
			// set the timestarted to the current time
			float timeStarted = Time.unscaledTime;
			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.unscaledTime - timeStarted;
			// Set the starting alpha
			float startingAlpha = group.alpha;
			// Whilst the time elapsed is less than the time for the Fade to take
			while (timeElapsed < timeForFade) {
				// If our group is destroyed, stop the coroutine safely.
				if (group == null) {
					// Unity's overloaded == treats a destroyed CanvasGroup as null, so destroying
					// it mid-fade ends the routine without the final alpha and without
					// postFadeAction.
					yield break;
				}
				// Calculate progress
				float progress = usesCurve ? curveToUse.Evaluate(timeElapsed / timeForFade) : timeElapsed / timeForFade;
				// Lerp between the starting and target alpha at the time, progressing through the coroutine.
				group.alpha = MiscUtils.LerpExtrapolate(startingAlpha, targetAlpha, progress);
				// Wait for next frame
				yield return null;
				// calculate time elapsed
				timeElapsed = Time.unscaledTime - timeStarted;
			}

			// Ensure the target alpha is reached correctly
			group.alpha = targetAlpha;
			// Now run the event for what comes next once completed
			postFadeAction?.Invoke();
		}
		
		// Fade multiple canvas groups at once
		public static IEnumerator FadeCanvasGroupArray(CanvasGroup[] groups, float startAlpha, float targetAlpha, float initialDelay, float timeForFade, UnityEngine.Events.UnityAction postFadeAction = null, AnimationCurve curveToUse = null) { 
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}

			// startAlpha is applied to every group instead of each group's current alpha, so all
			// groups jump to it on the first frame. An empty array still waits timeForFade before
			// postFadeAction.
			bool usesCurve = curveToUse != null;
			
			// set the timestarted to the current time
			float timeStarted = Time.unscaledTime;

			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.unscaledTime - timeStarted;

			// Set the starting alpha
			float startingAlpha = startAlpha;

			// Whilst the time elapsed is less than the time for the Fade to take
			while (timeElapsed < timeForFade)
			{
				float progress = usesCurve ? curveToUse.Evaluate(timeElapsed / timeForFade) : timeElapsed / timeForFade;
				// Lerp between the starting and target alpha at the time, progressing through the coroutine.
				for (int i = 0; i < groups.Length; i++) {
					groups[i].alpha = MiscUtils.LerpExtrapolate(startingAlpha, targetAlpha, progress);
				}

				// calculate time elapsed
				timeElapsed = Time.unscaledTime - timeStarted;
				// Wait for next frame
				yield return null;
			}
			
			// Ensure the target alpha is reached correctly
			for (int i = 0; i < groups.Length; i++) {
				groups[i].alpha = targetAlpha;
			}

			// Now run the event for what comes next once completed
			postFadeAction?.Invoke();
		}
		
		/// <summary>
		/// There is no curve here. Scale and alpha share one linear progress, and Vector3.Lerp
		/// clamps it to 0..1. The delay uses scaled time, the animation unscaled.
		/// </summary>
		public static IEnumerator ScaleAndFadeCanvasGroup(CanvasGroup groupToUse, Vector3 targetScale, float targetAlpha, float initialDelay, float timeForAction, UnityEngine.Events.UnityAction postScaleAction){
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}	
			
			// set the timestarted to the current time
			float timeStarted = Time.unscaledTime;
			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.unscaledTime - timeStarted;
			// get the scale of the target
			Vector3 startingScale = groupToUse.transform.localScale;
			// Get the opacity of the group
			float startingAlpha = groupToUse.alpha;
			
			// Whilst the time elapsed is less than the time for the action to take
			while (timeElapsed < timeForAction)	{
				// Lerp between the scales at the time, progressing through the coroutine.
				groupToUse.transform.localScale = Vector3.Lerp(startingScale, targetScale, timeElapsed / timeForAction);	
				// Set group alpha
				groupToUse.alpha = MiscUtils.LerpExtrapolate(startingAlpha, targetAlpha, timeElapsed / timeForAction);
				// Calculate time elapsed
				timeElapsed = Time.unscaledTime - timeStarted;
				// Wait for next frame
				yield return null;
			}
			
			// Ensure the target alpha is reached correctly
			groupToUse.alpha = targetAlpha;
			// Ensure the target scale is reached correctly
			groupToUse.transform.localScale = targetScale;
			
			// Now run the event for what comes after it is done
			postScaleAction?.Invoke();
		}

		/// <summary>
		/// This runs on Time.time, so it slows with Time.timeScale and halts at 0, unlike the
		/// unscaled fades in this class.
		/// </summary>
		public static IEnumerator WipeRectTransform(RectTransform rectTrans, Vector2 targetAnchoredPos, float initialDelay, float timeForWipe, UnityEngine.Events.UnityAction postWipeAction){
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}	
			
			// set the timestarted to the current time
			float timeStarted = Time.time;
			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.time - timeStarted;
			// get the position of the target
			Vector2 startingPos = rectTrans.anchoredPosition;
			// Whilst the time elapsed is less than the time for the action to take
			while (timeElapsed < timeForWipe){
				// Lerp between the positions at the time, progressing through the coroutine.
				rectTrans.anchoredPosition = Vector2.Lerp(startingPos, targetAnchoredPos, timeElapsed / timeForWipe);
				// calculate time elapsed
				timeElapsed = Time.time - timeStarted;
				// Wait for next frame
				yield return null;
			}
			
			// Ensure the target position is reached correctly
			rectTrans.anchoredPosition = targetAnchoredPos;
			
			// Now run the event for what comes after it is done
			postWipeAction?.Invoke();
		}
		
		// To scale a RectTransform to a certain transform scale value
		public static IEnumerator ScaleRectTransform(RectTransform rectTrans, Vector3 targetScale, float initialDelay, float timeForScale, UnityEngine.Events.UnityAction postScaleAction = null, AnimationCurve curveToUse = null){
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			bool usesCurve = curveToUse != null;
			
			// set the timestarted to the current time
			float timeStarted = Time.time;
			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.time - timeStarted;
			// get the scale of the target
			Vector3 startingScale = rectTrans.localScale;
			// Whilst the time elapsed is less than the time for the action to take
			while (timeElapsed < timeForScale)
			{
				// Elapsed time is measured before it is applied, so the first frame uses 0 and the
				// last pass can go slightly over, e.g. 0.52 of 0.5 gives 1.04. Vector3.Lerp clamps
				// that, but a curve is evaluated past its last key.
				timeElapsed = Time.time - timeStarted;
				
				float progress = usesCurve ? curveToUse.Evaluate(timeElapsed / timeForScale) : timeElapsed / timeForScale;
				
				// Lerp between the scales at the time, progressing through the coroutine.
				rectTrans.localScale = Vector3.Lerp(startingScale, targetScale, progress);
				// Wait for next frame
				yield return null;
			}
			
			// Ensure the target scale is reached correctly
			rectTrans.localScale = targetScale;
			
			// Now run the event for what comes after it is done
			postScaleAction?.Invoke();
		}
		
		
		// Sets a RectTransform's anchorMin and anchorMax, sliding between them to the target in timeToTake
		public static IEnumerator SetRectAnchorMinMax(RectTransform transToSet, Vector2 targetAnchorMin, Vector2 targetAnchorMax, float timeToTake, float initialDelay = 0f, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			Vector2 startAnchorMax = transToSet.anchorMax;
			Vector2 startAnchorMin = transToSet.anchorMin;
			// Vector2 != is Unity's approximate comparison, so anchors that differ only by a tiny
			// amount count as unchanged.
			bool changeMax = startAnchorMax != targetAnchorMax;
			bool changeMin = startAnchorMin != targetAnchorMin;
			
			// When neither anchor moves, the loop is skipped, yet both anchors are still written
			// and completedAction runs right after the delay.
			if (changeMax || changeMin) {
				float timeAtStart = Time.unscaledTime;
				float timeElapsed = Time.unscaledTime - timeAtStart;
			
				while (timeElapsed < timeToTake) {
					timeElapsed = Time.unscaledTime - timeAtStart;
				
					if (changeMax) {
						// Only the anchors that differ are written each frame, so the other keeps
						// any value set elsewhere during the slide until both are overwritten at
						// the end.
						transToSet.anchorMax = Vector2.Lerp(startAnchorMax, targetAnchorMax, curveToUse.Evaluate(timeElapsed / timeToTake));
					}

					if (changeMin) {
						transToSet.anchorMin = Vector2.Lerp(startAnchorMin, targetAnchorMin, curveToUse.Evaluate(timeElapsed / timeToTake));
					}
					
					yield return null;
				}
			}
			
			// Ensure the target anchors are reached correctly
			transToSet.anchorMax = targetAnchorMax;
			transToSet.anchorMin = targetAnchorMin;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}
		
		// Sets a RectTransform's anchoredPosition, sliding between them to the target in timeToTake
		public static IEnumerator SetRectAnchorPos(RectTransform transToSet, Vector2 targetAnchorPos, float initialDelay, float timeToTake, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}

			// Without a curve, progress is linear, and Vector2.Lerp clamps the slight overshoot on
			// the last pass.
			bool usesCurve = curveToUse != null;
			
			Vector2 startAnchorPos = transToSet.anchoredPosition;
			
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;
			
			while (timeElapsed < timeToTake) {
				timeElapsed = Time.unscaledTime - timeAtStart;

				float progress = usesCurve ? curveToUse.Evaluate(timeElapsed / timeToTake) : timeElapsed / timeToTake;
				transToSet.anchoredPosition = Vector2.Lerp(startAnchorPos, targetAnchorPos, progress);
				
				yield return null;
			}
			
			// Ensure the target position is reached correctly
			transToSet.anchoredPosition = targetAnchorPos;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}
		
		
		// Rotate over time
		public static IEnumerator SetRectLocalRotation(RectTransform rectTrans, Vector3 targetRotation, float initialDelay, float timeForRotation, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction postRotationAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}

			bool usesCurve = curveToUse != null;
			
			// set the timestarted to the current time
			float timeStarted = Time.time;
			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.time - timeStarted;
			// get the rotation of the target
			Vector3 startingRotation = rectTrans.localEulerAngles;
			// Whilst the time elapsed is less than the time for the action to take
			while (timeElapsed < timeForRotation) {
				// calculate time elapsed
				timeElapsed = Time.time - timeStarted;
				
				// The lerp runs on each Euler component as a plain number, and localEulerAngles
				// reads back in 0..360. A start read as 350 going to 10 therefore turns back
				// through 340 degrees rather than forward 20.
				float progress = usesCurve ? curveToUse.Evaluate(timeElapsed / timeForRotation) : timeElapsed / timeForRotation;
				// Lerp between the rotations at the time, progressing through the coroutine.
				rectTrans.localEulerAngles = Vector3.Lerp(startingRotation, targetRotation, progress);
				// Wait for next frame
				yield return null;
			}
			
			// Ensure the target rotation is reached correctly
			rectTrans.localEulerAngles = targetRotation;
			
			// Now run the event for what comes after it is done
			postRotationAction?.Invoke();
		}
		
		// Sets a RectTransform's sizeDelta (size), sliding between them to the target in timeToTake
		public static IEnumerator SetRectSizeDelta(RectTransform rectTrans, Vector2 targetSizeDelta, float timeToTake, float initialDelay = 0f, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			Vector2 startSize = rectTrans.sizeDelta;
			
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;
			
			while (timeElapsed < timeToTake) {
				timeElapsed = Time.unscaledTime - timeAtStart;
				
				rectTrans.sizeDelta = Vector2.Lerp(startSize, targetSizeDelta, curveToUse.Evaluate(timeElapsed / timeToTake));
				
				yield return null;
			}
			
			// Ensure the target size is reached correctly
			rectTrans.sizeDelta = targetSizeDelta;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}

		// Rotate by 180 Degrees over time
		public static IEnumerator RotateY180AndPerformActions(Transform trans, float totalTimeToTake, UnityEngine.Events.UnityAction actionToPerformAt90, UnityEngine.Events.UnityAction completedAction)
		{
			// get the time elapsed by doing current time - time started
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;

			Quaternion startRotation = trans.localRotation;
			Vector3 startEuler = trans.localEulerAngles;
			// Splitting the turn at a 90 degree midpoint gives each Slerp a unique shortest arc. A
			// single Slerp across 180 degrees has no preferred direction.
			Quaternion midRotation = Quaternion.Euler(startEuler.x, startEuler.y + 90, startEuler.z);
			Quaternion endRotation = Quaternion.Euler(startEuler.x, startEuler.y + 180, startEuler.z);

			// Each half gets half the total, e.g. 1 s gives 0.5 s up to 90 degrees and 0.5 s up to
			// 180. There is no initial delay and time is unscaled. A total of 0 skips both loops
			// and snaps.
			float midPointTime = totalTimeToTake / 2;

			// Whilst the time elapsed is less than the time for the action to take
			while (timeElapsed < midPointTime)
			{
				trans.localRotation = Quaternion.Slerp(startRotation, midRotation, timeElapsed / midPointTime);
				// calculate time elapsed
				timeElapsed = Time.unscaledTime - timeAtStart;
				// Wait for next frame
				yield return null;
			}

			// The rotation is snapped before actionToPerformAt90, so the callback sees exactly the
			// 90 degree rotation.
			trans.localRotation = midRotation;

			// Now run the event for what comes after it is done
			actionToPerformAt90?.Invoke();


			// Now we're going from midRotation to endRotation
			timeAtStart = Time.unscaledTime;
			// The second half's clock starts on the frame the midpoint callback ran.
			timeElapsed = 0;

			// Whilst the time elapsed is less than the time for the action to take
			while (timeElapsed < midPointTime)
			{
				trans.localRotation = Quaternion.Slerp(midRotation, endRotation, timeElapsed / midPointTime);
				// calculate time elapsed
				timeElapsed = Time.unscaledTime - timeAtStart;
				// Wait for next frame
				yield return null;
			}

			trans.localRotation = endRotation;

			// Now run the event for what comes after it is done
			completedAction?.Invoke();
		}

		// To fade an image's alpha value to a given value
		public static IEnumerator FadeImageAlpha(Image image, float targetAlpha, float initialDelay, float timeForFade, UnityEngine.Events.UnityAction postFadeAction, AnimationCurve curveToUse = null){
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				// The delay counts scaled time while the fade uses unscaled time. RGB is rewritten
				// every frame from the colour read after the delay, so only alpha changes.
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			// set the timestarted to the current time
			float timeStarted = Time.unscaledTime;
			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.unscaledTime - timeStarted;
			// Get the starting color for reference
			Color startingColor = image.color;
			// Whilst the time elapsed is less than the time for the Fade to take
			while (timeElapsed < timeForFade)	{
				// Lerp between the starting and target alpha at the time, progressing through the coroutine.
				image.color = new Color(startingColor.r, startingColor.g, startingColor.b, MiscUtils.LerpExtrapolate(startingColor.a, targetAlpha, curveToUse.Evaluate(timeElapsed / timeForFade)));
				// calculate time elapsed
				timeElapsed = Time.unscaledTime - timeStarted;
				// Wait for next frame
				yield return null;
			}
			
			// Ensure the image is set to the target alpha directly
			image.color = new Color(startingColor.r, startingColor.g, startingColor.b, targetAlpha);
			
			// Now run the event for what comes after it is done
			postFadeAction?.Invoke();
		}
		
		/// <summary>
		/// Color.LerpUnclamped lets curve values outside 0..1 push every channel, alpha included,
		/// past the two colours. This uses Time.time, so it follows timeScale, unlike
		/// FadeImageAlpha.
		/// </summary>
		public static IEnumerator AnimateImageColor(Image image, Color targetColor, float initialDelay, float timeForAnimate, UnityEngine.Events.UnityAction postFadeAction, AnimationCurve curveToUse = null){
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			// set the timestarted to the current time
			float timeStarted = Time.time;
			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.time - timeStarted;
			// Get the starting color for reference
			Color startingColor = image.color;
			// Whilst the time elapsed is less than the time for the animation to take
			while (timeElapsed < timeForAnimate)	{
				// Lerp between the starting and target color at the time, progressing through the coroutine.
				image.color = Color.LerpUnclamped(startingColor, targetColor, curveToUse.Evaluate(timeElapsed / timeForAnimate));	
				// calculate time elapsed
				timeElapsed = Time.time - timeStarted;
				// Wait for next frame
				yield return null;
			}
			
			// Ensure the image is set to the target color directly
			image.color = targetColor;
			
			// Now run the event for what comes after it is done
			postFadeAction?.Invoke();
		}

		// To fade a text element to a certain alpha value
		public static IEnumerator FadeTextAlpha(TextMeshProUGUI textToFade, float targetAlpha, float duration, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction postFadeAction = null){
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);

			// Get the original color from the text to use
			Color originalColor = textToFade.color;
			
			// set the timestarted to the current time
			float timeStarted = Time.unscaledTime;
			// no time has elapsed yet
			float timeElapsed = 0;
			// Whilst the time elapsed is less than the time for the Fade to take
			while (timeElapsed < duration)	{
				// Lerp between the starting and target alpha at the time, progressing through the coroutine.
				textToFade.color = new Color(originalColor.r, originalColor.g, originalColor.b, MiscUtils.LerpExtrapolate(originalColor.a, targetAlpha,curveToUse.Evaluate(timeElapsed / duration)));
				// Wait for next frame
				yield return null;
				// calculate time elapsed
				timeElapsed = Time.unscaledTime - timeStarted;
			}

			// Ensure the target alpha is reached correctly
			textToFade.color = new Color(originalColor.r, originalColor.g, originalColor.b, targetAlpha);
			
			// Now run the event for what comes next once completed
			postFadeAction?.Invoke();
		}

		// To tick a number on text
		public static IEnumerator TickTextNumberValue(TMP_Text textToUpdate, int startValue, int endValue, float speed, float acceleration, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction<int> updateAction = null, UnityEngine.Events.UnityAction postAction = null, string prefix = null, string suffix = null){
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);

			// Speed is in units per second and acceleration adds to it each second. Min/Max clamp
			// the step so the value lands exactly on endValue and the != test can end, which holds
			// only while speed stays above zero. Example: 0 to 100 at speed 50 with acceleration 0
			// takes 2 s of unscaled time. Equal start and end values skip the loop and write
			// endValue at once.
			float startNumber = startValue;
			float targetNumber = endValue;
			float updateNumber = startNumber;

			// Exact float comparison works here because the clamp assigns targetNumber itself.
			while (updateNumber != targetNumber) {
				if (startNumber < targetNumber) {
					updateNumber = Mathf.Min(targetNumber, updateNumber + speed * Time.unscaledDeltaTime);
				} else {
					updateNumber = Mathf.Max(targetNumber, updateNumber - speed * Time.unscaledDeltaTime);
				}

				// Speed grows after the step, so the first frame moves at the speed passed in.
				speed += acceleration * Time.unscaledDeltaTime;

				textToUpdate.text = $"{(string.IsNullOrEmpty(prefix) ? string.Empty : prefix)}{updateNumber:0}{(string.IsNullOrEmpty(suffix) ? string.Empty : suffix)}";
				
				// Mathf.RoundToInt rounds halves to even (2.5 gives 2), so this value can differ
				// by one from the number the :0 format shows.
				updateAction?.Invoke(Mathf.RoundToInt(updateNumber));

				yield return null;
			}
			
			// This is written from targetNumber so the final text is set even when the loop never
			// ran.
			textToUpdate.text = $"{(string.IsNullOrEmpty(prefix) ? string.Empty : prefix)}{targetNumber:0}{(string.IsNullOrEmpty(suffix) ? string.Empty : suffix)}";
			
			postAction?.Invoke();
		}

		// To scale a TMP font size as an animation
		public static IEnumerator ScaleTMPFontSize(TextMeshProUGUI textToScale, float targetSize, float duration, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction postScaleAction = null) {
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);

			// Get the original size
			float startSize = textToScale.fontSize;
			
			// set the timestarted to the current time
			float timeAtStart = Time.unscaledTime;
			// get the time elapsed by doing current time - time started
			float timeElapsed = Time.unscaledTime - timeAtStart;
			// Whilst the time elapsed is less than the time for the scale to take
			while (timeElapsed < duration)	{
				// Lerp between the starting and target size at the time, progressing through the coroutine.
				textToScale.fontSize = MiscUtils.LerpExtrapolate(startSize, targetSize,curveToUse.Evaluate(timeElapsed / duration));
				// Wait for next frame
				yield return null;
				// calculate time elapsed
				timeElapsed = Time.unscaledTime - timeAtStart;
			}

			// Ensure the target size is reached correctly
			textToScale.fontSize = targetSize;
			
			// Now run the event for what comes next once completed
			postScaleAction?.Invoke();
		}


		// A method that waits until the video player is marked as .isPrepared, and then enacts the event.
		// This operation also waits 2 frames to ensure any events requiring a frame skip are not
		// unintentionally performed immediately
		public static IEnumerator PerformActionAfterVideoPlayerPrepared(VideoPlayer player, UnityEngine.Events.UnityAction postPrepareAction)
		{
			// Wait until prepared
			while (!player.isPrepared) {
				// This only polls and nothing here calls Prepare, so a player that is never
				// prepared keeps this routine waiting for good.
				yield return null;
			}
			
			// Wait 2 frames
			yield return null;
			yield return null;
			
			// Perform the action
			postPrepareAction?.Invoke();
		}
		
		
		// A method that fills an image over time from its current fill amount to the target over time
		// We update an event with the currently filled portion so you can sync events during the fill proper
		public static IEnumerator FillImage(Image img, float targetFill, float duration, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null, UnityEngine.Events.UnityAction<float> updateAction = null)
		{	
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			// Get the starting fill
			float startFill = img.fillAmount;
			// Keep track of start time
			float timeAtStart = Time.unscaledTime;
			// Track progress
			float progress = 0;
			// progress here is elapsed seconds, and the 0..1 fraction is progress / duration.
			// updateAction receives the fill value, and it is not called for the final snap to
			// targetFill. Image.fillAmount clamps to 0..1, so the value passed to updateAction can
			// lie outside what is drawn.
			float newFill = startFill;
			// While the elapsed time is less than the duration
			while (progress < duration) {
				// Update the fill based on the value on the curve
				newFill = MiscUtils.LerpExtrapolate(startFill, targetFill, curveToUse.Evaluate(progress / duration));
				img.fillAmount = newFill;
				
				// Update progress
				updateAction?.Invoke(newFill);
				
				yield return null;
				
				// Update time elapsed
				progress = Time.unscaledTime - timeAtStart;
			}
			
			// Ensure the image is set to the target fill
			img.fillAmount = targetFill;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}
		
		// A method that moves a Slider's position over time from its current value to the target over time
		// We update an event with the currently slid portion so you can sync events during the fill proper
		public static IEnumerator MoveSliderValue(Slider slider, float targetValue, float duration, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null, UnityEngine.Events.UnityAction<float> updateAction = null)
		{	
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			// Get the starting value
			float startValue = slider.value;
			// Keep track of start time
			float timeAtStart = Time.unscaledTime;
			// Track progress
			float progress = 0;
			// Slider.value clamps to the slider's min and max and raises onValueChanged on each
			// change. updateAction gets the unclamped lerp value and is not called for the final
			// snap.
			float newSliderValue = startValue;
			// While the elapsed time is less than the duration
			while (progress < duration) {
				// Update the value based on the value on the curve
				newSliderValue = MiscUtils.LerpExtrapolate(startValue, targetValue, curveToUse.Evaluate(progress / duration));
				slider.value = newSliderValue;
				
				// Update progress
				updateAction?.Invoke(newSliderValue);
				
				yield return null;
				
				// Update time elapsed
				progress = Time.unscaledTime - timeAtStart;
			}
			
			// Ensure the slider is set to the target value
			slider.value = targetValue;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}

		// Sets a LayoutElement's preferredHeight, sliding between them to the target in timeToTake
		public static IEnumerator SetLayoutPreferredHeight(LayoutElement elementToSet, float targetHeight, float timeToTake, float initialDelay = 0f, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			// LayoutElement uses -1 for "not set", and a start of -1 is lerped as a plain number,
			// so the first frames pass through sizes near zero.
			float startHeight = elementToSet.preferredHeight;
			
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;
			
			while (timeElapsed < timeToTake) {
				timeElapsed = Time.unscaledTime - timeAtStart;
				elementToSet.preferredHeight = MiscUtils.LerpExtrapolate(startHeight, targetHeight, curveToUse.Evaluate(timeElapsed / timeToTake));
				yield return null;
			}
			
			// Ensure the target height is reached correctly
			elementToSet.preferredHeight = targetHeight;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}

		// Sets a LayoutElement's preferredWidth, sliding between them to the target in timeToTake
		public static IEnumerator SetLayoutPreferredWidth(LayoutElement elementToSet, float targetWidth, float timeToTake, float initialDelay = 0f, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			float startWidth = elementToSet.preferredWidth;
			
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;
			
			while (timeElapsed < timeToTake) {
				timeElapsed = Time.unscaledTime - timeAtStart;
				elementToSet.preferredWidth = MiscUtils.LerpExtrapolate(startWidth, targetWidth, curveToUse.Evaluate(timeElapsed / timeToTake));
				yield return null;
			}
			
			// Ensure the target width is reached correctly
			elementToSet.preferredWidth = targetWidth;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}
		
		// Sets a LayoutElement's flexibleWidth, sliding between them to the target in timeToTake
		public static IEnumerator SetLayoutFlexibleWidth(LayoutElement elementToSet, float targetWidth, float timeToTake, float initialDelay = 0f, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			// flexibleWidth also uses -1 for "not set", and that value is lerped as a number.
			float startWidth = elementToSet.flexibleWidth;
			
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;
			
			while (timeElapsed < timeToTake) {
				timeElapsed = Time.unscaledTime - timeAtStart;
				elementToSet.flexibleWidth = MiscUtils.LerpExtrapolate(startWidth, targetWidth, curveToUse.Evaluate(timeElapsed / timeToTake));
				yield return null;
			}
			
			// Ensure the target width is reached correctly
			elementToSet.flexibleWidth = targetWidth;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}
		
		// Sets a LayoutElement's flexibleHeight, sliding between them to the target in timeToTake
		public static IEnumerator SetLayoutFlexibleHeight(LayoutElement elementToSet, float targetHeight, float timeToTake, float initialDelay = 0f, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			float startHeight = elementToSet.flexibleHeight;
			
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;
			
			while (timeElapsed < timeToTake) {
				timeElapsed = Time.unscaledTime - timeAtStart;
				elementToSet.flexibleHeight = MiscUtils.LerpExtrapolate(startHeight, targetHeight, curveToUse.Evaluate(timeElapsed / timeToTake));
				yield return null;
			}
			
			// Ensure the target height is reached correctly
			elementToSet.flexibleHeight = targetHeight;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}
		
		// Sets a LayoutGroup's padding, sliding between them to the target in timeToTake
		public static IEnumerator SetLayoutGroupPadding(LayoutGroup groupToSet, RectOffset targetOffset, float timeToTake, float initialDelay = 0f, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			// Get start offsets
			int startLeft = groupToSet.padding.left;
			// Each side is lerped as a float and rounded every frame. RoundToInt sends halves to
			// even, so 10 to 20 at progress 0.25 gives 12.5 and then 12.
			int startRight = groupToSet.padding.right;
			int startTop = groupToSet.padding.top;
			int startBot = groupToSet.padding.bottom;
			
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;

			float progress = 0f;
			
			while (timeElapsed < timeToTake) {
				timeElapsed = Time.unscaledTime - timeAtStart;
				progress = curveToUse.Evaluate(timeElapsed / timeToTake);
				// Update each side independently
				groupToSet.padding = new RectOffset(Mathf.RoundToInt(MiscUtils.LerpExtrapolate(startLeft, targetOffset.left, progress)), Mathf.RoundToInt(MiscUtils.LerpExtrapolate(startRight, targetOffset.right, progress)), Mathf.RoundToInt(MiscUtils.LerpExtrapolate(startTop, targetOffset.top, progress)), Mathf.RoundToInt(MiscUtils.LerpExtrapolate(startBot, targetOffset.bottom, progress)));
				yield return null;
			}
			
			// Ensure the target offset is reached correctly
			groupToSet.padding = targetOffset;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}
		
		// Fading an Audio Source's volume over time
		public static IEnumerator FadeAudioSourceVolume(AudioSource source, float targetVolume, float duration, float initialDelay = 0f, AnimationCurve curveToUse = null, UnityEngine.Events.UnityAction completedAction = null) {
			// Do we want to wait before we start the animation?
			if (initialDelay != 0) {
				yield return new WaitForSeconds(initialDelay);
			}
			
			// If no curve provided, just use linear
			curveToUse ??= AnimationCurve.Linear(0f, 0f, 1f, 1f);
			
			// Get start volume
			float startVolume = source.volume;
			
			// AudioSource.volume clamps to 0..1, so an overshooting curve flattens at the limits.
			// The fade uses unscaled time and keeps going while paused, but the delay above counts
			// scaled time.
			float timeAtStart = Time.unscaledTime;
			float timeElapsed = Time.unscaledTime - timeAtStart;
			
			while (timeElapsed < duration) {
				timeElapsed = Time.unscaledTime - timeAtStart;

				source.volume = MiscUtils.LerpExtrapolate(startVolume, targetVolume, curveToUse.Evaluate(timeElapsed / duration));
				yield return null;
			}
			
			// Ensure the target volume is reached correctly
			source.volume = targetVolume;
			
			// We're all done, do the completed action
			completedAction?.Invoke();
		}
		
		// Animating a line renderer outward over time
		public static IEnumerator AnimateLineRendererOutFromOneEnd(LineRenderer line, bool expand, Vector3[] pts, float dur, AnimationCurve curve, float toPosition = 1, LineRendererTilingSettings lineTileSettings = null, LineRenderer lineToInverseAnimate = null, LineRendererTilingSettings inverseLineTileSettings = null, UnityEngine.Events.UnityAction<Vector3> tipPositionUpdate = null) {
			// set the timestarted to the current time
			float timeAtStart = Time.time;
			// get the time elapsed by doing current time - time started
			float timeElapsed = 0;
			// get the points that the line renderer initially has
			int startPoints = line.positionCount;
			// get the points that the line renderer will have when finished, from 0 -> 1 * the number of overall points (equals how many points we end on)
			int targetPoints = expand ? Mathf.RoundToInt(toPosition * pts.Length) : 0;

			// Example: toPosition 0.5 with 11 points gives RoundToInt(5.5) = 6. Contracting always
			// ends at 0 whatever toPosition is.
			int validPoints; // Count of valid points when shifting between lines
			int countRemaining; // Count of points remaining when shifting between lines
			
			// Calculate max tiling value
			float maxInvTexScale = 0;
			// Calculate tile diff value (per point)
			bool tileLine = lineTileSettings != null && lineTileSettings.Tiles;
			// The inverse line takes the tail pts[validPoints..], so the main and inverse lines
			// always split all of pts between them.
			bool shouldInverseAnimate = lineToInverseAnimate != null;

			bool tileInverseLine = inverseLineTileSettings != null && inverseLineTileSettings.Tiles;
			float diffInvTexPosScale = 0;
			if (tileInverseLine) {
				// This is the tiling of the whole path, e.g. TilePerPoint 0.5 over 10 points gives
				// 5.
				maxInvTexScale = inverseLineTileSettings.TilePerPoint * pts.Length;
			}
			
			// If we're calling a position update method (hook for event that updates the tip position so things can move with it)
			bool shouldCallUpdateMethod = tipPositionUpdate != null;
			
			// Whilst the progress time is less than the specified time
			while (timeElapsed < dur) {
				// Calculate number of valid points remaining, and shift those from start to target by the specified curve
				validPoints = Mathf.RoundToInt(MiscUtils.LerpExtrapolate(startPoints, targetPoints, curve.Evaluate(timeElapsed / dur)));

				// Set our number of valid positions, making sure it is not negative
				line.positionCount = Mathf.Max(0, validPoints);

				// Set the positions for those valid points
				line.SetPositions(pts);
				
				if (shouldCallUpdateMethod) {
					// pts must be non-empty when a tip callback is given. The index is clamped at
					// 0, so a line with no points reports pts[0].
					tipPositionUpdate(pts[Mathf.Max(0, validPoints - 1)]);
				}

				// Texture tile animation
				if (tileLine)
				{
					// Renderer.material gives this renderer its own material instance on first
					// access, so these tiling changes do not reach other renderers sharing the
					// material.
					line.material.SetTextureScale(lineTileSettings.TileParameter, new Vector4(lineTileSettings.TilePerPoint * validPoints, 1));
				}

				if (shouldInverseAnimate) {
					// Get the number of remaining points for when we shift between lines
					countRemaining = pts.Length - validPoints;
					// Set that many points, set their positions
					lineToInverseAnimate.positionCount = countRemaining;
					lineToInverseAnimate.SetPositions(MiscUtils.SubArray(pts, validPoints, countRemaining));
			
					// Texture tile animation
					if (tileInverseLine)
					{
						diffInvTexPosScale = inverseLineTileSettings.TilePerPoint * countRemaining;
						lineToInverseAnimate.material.SetTextureScale(inverseLineTileSettings.TileParameter, new Vector4(diffInvTexPosScale, 1));
						// The offset skips the tiling used by the missing head so the tail's
						// texture lines up with the full line. With 10 points at 0.5 per point and
						// 4 remaining, the scale is 2 and the offset is 3.
						lineToInverseAnimate.material.SetTextureOffset(inverseLineTileSettings.TileParameter, new Vector4(maxInvTexScale - diffInvTexPosScale, 0));
					}
				}
				
				// calculate time elapsed
				timeElapsed = Time.time - timeAtStart;
				// Wait for next frame
				yield return null;
			}

			// Ensure the final number of positions are correct, based on method called when calculating the target points if expanding or not
			line.positionCount = targetPoints;
			
			// Set positions to be the initial points, cut off at when we ended
			line.SetPositions(pts);
			
			if (shouldCallUpdateMethod) {
				tipPositionUpdate(pts[Mathf.Max(0, targetPoints - 1)]);
			}

			// Texture tile animation
			if (tileLine)
			{
				line.material.SetTextureScale(lineTileSettings.TileParameter, new Vector4(lineTileSettings.TilePerPoint * targetPoints, 1));
			}

			if (shouldInverseAnimate) {
				lineToInverseAnimate.positionCount = pts.Length - targetPoints;
				lineToInverseAnimate.SetPositions(MiscUtils.SubArray(pts, targetPoints, pts.Length - targetPoints));
		
				// Texture tile animation
				if (tileInverseLine)
				{
					diffInvTexPosScale = inverseLineTileSettings.TilePerPoint * (pts.Length - targetPoints);
					lineToInverseAnimate.material.SetTextureScale(inverseLineTileSettings.TileParameter, new Vector4(diffInvTexPosScale, 1));
					lineToInverseAnimate.material.SetTextureOffset(inverseLineTileSettings.TileParameter, new Vector4(maxInvTexScale - diffInvTexPosScale, 0));
				}
			}
		}

		// Lerping a material color from one opacity bracket to the next
		public static IEnumerator LerpMaterialColorOpacity(Material mat, string varName, float targetOpacity, float duration, AnimationCurve curve, UnityEngine.Events.UnityAction completionAction = null) {
			// A null material ends the routine at once, and completionAction never runs.
			if (mat == null) {
				yield break;
			}
			
			float timeAtStart = Time.time;
			float timeElapsed = 0;
			
			Color startColor = mat.GetColor(varName);
			Color targetColor = startColor;
			// Only alpha is changed. Color.Lerp clamps t, so an overshooting curve stops at the
			// two ends. Time.time makes this follow timeScale.
			targetColor.a = targetOpacity;
			
			while (timeElapsed < duration) {
				mat.SetColor(varName, Color.Lerp(startColor, targetColor, curve.Evaluate(timeElapsed / duration)));
				yield return null;
				timeElapsed = Time.time - timeAtStart;
			}
			
			// Ensure the target color is reached correctly
			mat.SetColor(varName, targetColor);
			
			// Now run the event for what comes after it is done
			completionAction?.Invoke();
		}
	}
}
