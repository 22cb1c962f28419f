using System.Collections;
using Framework;
using UnityEngine;

/// <summary>
/// Accepts on the first mouse press or cursor release. All later clicks on this instance do
/// nothing.
/// </summary>
public class AcceptButton : MonoBehaviour, ICursorReceiver 
{
	private bool _hasBeenPressed;
	
	void OnMouseDown()
	{
		if( !_hasBeenPressed )
		{
			StartCoroutine( AcceptRoutine() );
			// The flag is never cleared, so the transition starts at most once per instance.
			_hasBeenPressed = true;
		}
	}
	
	private IEnumerator AcceptRoutine()
	{
		// An InWorldButton is required on the same object. Without one, this call throws and the
		// transition never runs.
		InWorldButton inWorldButton = GetComponent<InWorldButton>();
		yield return inWorldButton.PlayPressedFeedback();
		
		// The scene changes only after the pressed feedback has finished playing.
		InWorldMenuScreen.Instance.TransitionScene();
	}
	
	void ICursorReceiver.OnCursorEntered( Vector3 cursorPosition )
	{
	}
	
	void ICursorReceiver.OnCursorHovered( Vector3 cursorPosition )
	{
	}
	
	void ICursorReceiver.OnCursorExited()
	{
	}
	
	void ICursorReceiver.OnCursorClickDown( Vector3 cursorPosition )
	{
	}
	
	void ICursorReceiver.OnCursorClickHold( Vector3 cursorPosition )
	{
	}
	
	void ICursorReceiver.OnCursorClickUp( Vector3 cursorPosition )
	{
		if( !_hasBeenPressed )
		{
			StartCoroutine( AcceptRoutine() );
			_hasBeenPressed = true;
		}
	}
	
	CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHover()
	{
		return CursorController.ECursorTextureMode.Hover;
	}
	
	CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHold()
	{
		return CursorController.ECursorTextureMode.Grab;
	}
}
