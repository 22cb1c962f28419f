/*
 * Defines callbacks for a cursor receiver: entering, hovering and each click phase receive the
 * cursor position, exiting receives none, and two queries return the texture mode to show.
 */
using Sirenix.Utilities;
using UnityEngine;

public interface ICursorReceiver
{
    void OnCursorEntered(Vector3 cursorPosition);
    void OnCursorHovered(Vector3 cursorPosition);
    void OnCursorExited();
    void OnCursorClickDown(Vector3 cursorPosition);
    void OnCursorClickHold(Vector3 cursorPosition);
    void OnCursorClickUp(Vector3 cursorPosition);
    CursorController.ECursorTextureMode GetCursorTextureModeOnHover();
    CursorController.ECursorTextureMode GetCursorTextureModeOnHold();
}
