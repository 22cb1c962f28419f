/*
 * Button that lets only the host dispense pills, and only during the set-up round state while
 * PillManager is not animating. Hover and hold cursors test the same three conditions, so Hover or
 * Grab shows exactly when a release would dispense, and Point shows otherwise.
 */
using Unity.Netcode;
using UnityEngine;

public class PillDispenserButton : MonoBehaviour, ICursorReceiver
{
    void ICursorReceiver.OnCursorEntered(Vector3 cursorPosition)
    {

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

    /// <summary>
    /// Dispensing happens on release; every other cursor callback on this button is empty.
    /// </summary>
    void ICursorReceiver.OnCursorClickUp(Vector3 cursorPosition)
    {
        if (RoundManager.LocalParticipant.AssociatedUnit.IsHost &&
            RoundManager.Instance.CurrentRoundState == RoundManager.RoundStates.SetUp &&
            !PillManager.Instance.CurrentlyAnimating)
        {
            PillManager.Instance.DispensePillsAsHost();
        }
    }

    CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHover()
    {
        if (RoundManager.LocalParticipant.AssociatedUnit.IsHost &&
            RoundManager.Instance.CurrentRoundState == RoundManager.RoundStates.SetUp &&
            !PillManager.Instance.CurrentlyAnimating)
        {
            return CursorController.ECursorTextureMode.Hover;
        }
        return CursorController.ECursorTextureMode.Point;
    }

    CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHold()
    {
        if(RoundManager.LocalParticipant.AssociatedUnit.IsHost &&
            RoundManager.Instance.CurrentRoundState == RoundManager.RoundStates.SetUp && 
            !PillManager.Instance.CurrentlyAnimating)
        {
            return CursorController.ECursorTextureMode.Grab;
        }
        return CursorController.ECursorTextureMode.Point;
    }
}
