/*
 * Drives an in-world button's press, activate and hover feedback. A press sets a flag that
 * suppresses hover feedback and the hover or grab cursor until the activate sequence finishes and
 * clears it, so the pressed coroutine is meant to run before the activate one. Each coroutine
 * yields until its feedback player stops, or finishes at once when none is assigned.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using SoundManager;
using UnityEngine;

public class InWorldButton : MonoBehaviour, ICursorReceiver
{
	[SerializeField] private MMF_Player _pressedFeedback;
	[SerializeField] private SoundManager.EffectSoundBank _pressedSound;
	[SerializeField] private MMF_Player _activateFeedback;
	
	/// <summary>
	/// Set from the start of the pressed sequence until the activate sequence completes; while set,
	/// entering the button plays nothing and the cursor stays Point.
	/// </summary>
	private bool _hasBeenPressed;
	
	[SerializeField] private MMF_Player _mouseOverFeedback;
	[SerializeField] private SoundManager.EffectSoundBank _mouseOverSound;
	
	public IEnumerator PlayPressedFeedback()
	{
		_hasBeenPressed = true;
		
		if (_pressedFeedback != null)
			_pressedFeedback.PlayFeedbacks();
		
		if (_pressedSound != null)
			_pressedSound.Play();

		while (_pressedFeedback != null && _pressedFeedback.IsPlaying)
		{
			yield return null;
		}
	}
	
	public IEnumerator PlayActivateFeedback()
	{
		if (_activateFeedback != null)
			_activateFeedback.PlayFeedbacks();

		while (_activateFeedback != null && _activateFeedback.IsPlaying)
		{
			yield return null;
		}

		_hasBeenPressed = false;
	}

	void ICursorReceiver.OnCursorEntered(Vector3 cursorPosition)
	{
		// The hover sound plays only together with the hover feedback, so a button with no hover
		// feedback is silent on enter.
		if (_mouseOverFeedback != null && !_hasBeenPressed)
		{
			if (_mouseOverSound != null)
				_mouseOverSound.Play();
			_mouseOverFeedback.PlayFeedbacks();
		}
	}

	void ICursorReceiver.OnCursorHovered(Vector3 cursorPosition)
	{
	}
	
	void ICursorReceiver.OnCursorExited()
	{
	}

	void ICursorReceiver.OnCursorClickDown(Vector3 cursorPosition)
	{
	}

	void ICursorReceiver.OnCursorClickHold(Vector3 cursorPosition)
	{
	}

	void ICursorReceiver.OnCursorClickUp(Vector3 cursorPosition)
	{
	}

	CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHover()
	{
		if (_mouseOverFeedback != null && !_hasBeenPressed)
		{
			return CursorController.ECursorTextureMode.Hover;
		}
		
		return CursorController.ECursorTextureMode.Point;
	}

	CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHold()
	{
		if (_mouseOverFeedback != null && !_hasBeenPressed)
		{
			return CursorController.ECursorTextureMode.Grab;
		}
		
		return CursorController.ECursorTextureMode.Point;
	}
}
