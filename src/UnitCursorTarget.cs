/*
 * Lets a unit be picked as a target with the cursor. Each handler first checks that it is the
 * local participant's turn, that the active unit is choosing an enemy, and that this unit is a
 * different one. When that holds, hovering lights this unit, the cursor shows Hover or Grab, and
 * releasing the click makes this unit the active unit's target; otherwise the cursor stays Point.
 */
using UnityEngine;

public class UnitCursorTarget : MonoBehaviour, ICursorReceiver
{
    /// <summary>
    /// The unit this component stands for, compared with the active unit so a unit cannot target
    /// itself.
    /// </summary>
    [SerializeField] private Unit _unit;
   
    public CursorController.ECursorTextureMode GetCursorTextureModeOnHold()
    {
        if (RoundManager.IsLocalParticipantsTurn && RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingEnemy && _unit != RoundManager.ActiveParticipant.AssociatedUnit)
        {
            return CursorController.ECursorTextureMode.Grab;
        }
        
        return CursorController.ECursorTextureMode.Point;
    }

    public CursorController.ECursorTextureMode GetCursorTextureModeOnHover()
    {
        if (RoundManager.IsLocalParticipantsTurn && RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingEnemy && _unit != RoundManager.ActiveParticipant.AssociatedUnit)
        {
            return CursorController.ECursorTextureMode.Hover;
        }
        
        return CursorController.ECursorTextureMode.Point;
    }

    public void OnCursorClickDown(Vector3 cursorPosition)
    {
    }

    public void OnCursorClickHold(Vector3 cursorPosition)
    {
    }

    public void OnCursorClickUp(Vector3 cursorPosition)
    {
        if (RoundManager.IsLocalParticipantsTurn && RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingEnemy && _unit != RoundManager.ActiveParticipant.AssociatedUnit)
        {
            
            // The target is set on release, so the press and hold handlers have nothing to do.
            RoundManager.ActiveParticipant.AssociatedUnit.SetTargetUnit(_unit);
        }
    }

    public void OnCursorEntered(Vector3 cursorPosition)
    {
        if (RoundManager.IsLocalParticipantsTurn && RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingEnemy && _unit != RoundManager.ActiveParticipant.AssociatedUnit)
        {
            _unit.SetSpotLightActive(true);
            // The table highlight is skipped when no MultiplayerTableController instance exists.
            if (MultiplayerTableController.HasInstance)
            {
                MultiplayerTableController.Instance.SetUnitHighlighted(_unit);
            }
        }
    }

    public void OnCursorExited()
    {
        if (RoundManager.IsLocalParticipantsTurn && RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingEnemy && _unit != RoundManager.ActiveParticipant.AssociatedUnit)
        {
            _unit.SetSpotLightActive(false);
            if (MultiplayerTableController.HasInstance)
            {
                // Clears every table light, not only this unit's highlight.
                MultiplayerTableController.Instance.DisableAllLights();
            }
        }
    }

    public void OnCursorHovered(Vector3 cursorPosition)
    {
    }
}
