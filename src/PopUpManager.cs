/*
 * Shows a two-line hover pop-up for the UIPopUp found on or above the collider under the cursor,
 * polling CursorController every frame. RoundManager also gates it. Nothing new appears while a
 * round animation plays. A pop-up tied to another participant's unit appears only on the local
 * participant's turn, while their active unit is choosing a swap item. _currentUIPopUp and
 * _isVisible record what is on screen, so the text is rewritten only when the hovered pop-up
 * changes.
 */
using System;
using Framework;
using MoreMountains.Feedbacks;
using TMPro;
using Unity.Cinemachine;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class PopUpManager : SingletonBehaviour<PopUpManager>
{
    [SerializeField] private Transform _pillPopUpTransform;
    [Space]
    [SerializeField] private TMP_Text _pillPopUpPrimaryText;
    [SerializeField] private LayoutElement _primaryTextLayoutElement;
    [Space]
    [SerializeField] private TMP_Text _pillPopUpSecondaryText;
    [SerializeField] private LayoutElement _secondaryTextLayoutElement;
    private UIPopUp _currentUIPopUp;
    private bool _isVisible = false;
    [Space]
    [SerializeField] private bool _showUI;
    
    private void Update()
    {
        if (CursorController.HasInstance && CursorController.Instance.CurrentlyHoveredCollider != null)
        {
            // Determine if moused over object is interactable
            UIPopUp uiPopUp = CursorController.Instance.CurrentlyHoveredCollider.GetComponentInParent<UIPopUp>();
            
            if (uiPopUp != null && uiPopUp.enabled)
            {
                if (!RoundManager.HasInstance || !RoundManager.Instance.AnimationPlaying)
                {
                    if (_showUI)
                    {
                        // Update UI                   
                        if ((!_isVisible || _currentUIPopUp != uiPopUp) &&
                            (uiPopUp.AssignedUnit == null ||
                             uiPopUp.AssignedUnit.AssociatedRoundParticipant.IsLocalParticipant ||
                             !RoundManager.HasInstance ||
                             (RoundManager.IsLocalParticipantsTurn && RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem)))
                        {
                            ShowPopUp(uiPopUp.PrimaryString, uiPopUp.SecondaryString);
                            _currentUIPopUp = uiPopUp;
                        }
                        // Returning here keeps any pop-up that is already visible, even when the
                        // unit check above declined to show this one. Only the fall-through below
                        // hides it.
                        return;
                    }
                }
            }
            
            // Clear pill heads up display if mouse is not hovering over interactable object
            if(_isVisible)
            {
                HidePopUp();
                _currentUIPopUp = null;
            }
        }
    }

    private void ShowPopUp(string primaryString, string secondaryString)
    {
        _isVisible = true;
        
        _pillPopUpPrimaryText.text = primaryString;
        // Text is set before preferredWidth is read, so the layout element is sized to the new
        // string rather than the previous one.
        _primaryTextLayoutElement.preferredWidth = _pillPopUpPrimaryText.preferredWidth;
        
        _pillPopUpSecondaryText.text = secondaryString;
        _secondaryTextLayoutElement.preferredWidth = _pillPopUpSecondaryText.preferredWidth;
        
        _pillPopUpTransform.gameObject.SetActive(true);
    }

    private void HidePopUp()
    { 
        _pillPopUpTransform.gameObject.SetActive(false);
        _isVisible = false;
    }

    public void ForcePopUpUpdate()
    {
        // Forgetting the current pop-up makes the next Update treat the hovered one as new. It
        // then rewrites the text, provided the other checks still pass.
        _currentUIPopUp = null;
    }
}
