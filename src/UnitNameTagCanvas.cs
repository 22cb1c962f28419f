/*
 * Shows a unit's player name once its participant has a named player, and turns the tag to face
 * the camera's yaw. Start waits for the name, sets text and alpha, then enables LateUpdate;
 * SetHighlighted brightens other players' tags.
 */
using System.Collections;
using Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnitNameTagCanvas : MonoBehaviour
{
    [SerializeField] private Unit _unit;
    
    [SerializeField] private CanvasGroup _group;
    
    [SerializeField] private TextMeshProUGUI _nameTag;

    private bool _initialised;

    private IEnumerator Start()
    {
        _group.alpha = 0.0f;

        // Polls once per frame; if no named player ever appears, the tag stays invisible and never
        // rotates.
        while (_unit?.AssociatedRoundParticipant?.AssociatedPlayer is null ||
               _unit.AssociatedRoundParticipant.AssociatedPlayer.PlayerName.IsNullOrEmpty())
        {
            yield return null;
        }

        _nameTag.text = _unit.AssociatedRoundParticipant.AssociatedPlayer.PlayerName;
        _initialised = true;
        
        if (RoundManager.HasInstance)
        {
            // The local participant's own tag keeps alpha 0; others show faintly at 0.2.
            if (_unit.AssociatedRoundParticipant != RoundManager.LocalParticipant)
            {
                _group.alpha = 0.2f;
            }
        }
        else if (PhotoScene.HasInstance)
        {
            // NOTE: This doesn't work well for units highlighting in photo mode, but we don't
            // currently have robust handling for determining whether a unit has a selected character. 
            _group.alpha = 0.0f;
        }
    }

    private void LateUpdate()
    {
        if (!_initialised)
        {
            return;
        }
        
        // Copies only the camera's yaw, so the tag never tilts with camera pitch.
        transform.rotation = Quaternion.Euler(0, CameraManager.MainCamera.transform.rotation.eulerAngles.y, 0);
    }

    public void SetHighlighted(bool setActive)
    {
        // Calls before the name arrives, or for the local unit, change nothing.
        if (_unit?.AssociatedRoundParticipant?.AssociatedPlayer is null ||
            _unit.AssociatedRoundParticipant.AssociatedPlayer.PlayerName.IsNullOrEmpty() ||
            _unit.AssociatedRoundParticipant == RoundManager.LocalParticipant)
        {
            return;
        }
        
        _group.alpha = setActive? 1 : 0.2f;
    }
}
