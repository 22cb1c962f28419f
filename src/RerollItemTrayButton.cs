/*
 * Lets the local player spend tolerance to reroll a unit's item tray choices during the item-offer
 * round state. A click with at least 2 tolerance starts a coroutine. It clears the choices, takes
 * 1 tolerance, waits for the update and any reroll passives, then spawns new choices. _isRerolling
 * blocks repeat clicks meanwhile. Hovering sets the pop-up to can-afford or can't-afford text, and
 * a language change resets it.
 */
using Framework;
using I2.Loc;
using SoundManager;
using System.Collections;
using UnityEngine;

public class RerollItemTrayButton : MonoBehaviour, ICursorReceiver
{
    private bool _isRerolling;
    private UIPopUp _uiPopUp;
    /// <summary>
    /// Tolerance last seen by the hover handler; a change while the reroll is unaffordable forces
    /// the pop-up to refresh.
    /// </summary>
    private int _lastUpdatedTolerance = 0;

    [SerializeField]
    private SoundManager.EffectSoundBank _rerollDownSound;

    private Unit _assignedUnit;
    /// <summary>
    /// Found lazily in the parent hierarchy on first use, then cached.
    /// </summary>
    private Unit AssignedUnit
    {
        get
        {
            if(_assignedUnit == null)
            {
                _assignedUnit = GetComponentInParent<Unit>();
            }
            return _assignedUnit;
        }
    }

    private Animator _animator;
    private Animator Animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            return _animator;
        }
    }

    private void Awake()
    {
        // Added in Awake and removed in OnDestroy, so the event keeps no handler for a destroyed
        // button.
        LocalizationManager.OnLocalizeEvent += OnLocalise;
    }

    private void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= OnLocalise;
    }

    private void OnLocalise()
    {
        // Always assigns the can-afford text; the next hover switches it to the right variant.
        _uiPopUp.AssignStrings(
            LocalisationManager.LocaliseKey("Interactables_ItemReroll_Name"),
            LocalisationManager.LocaliseKey("Interactables_ItemReroll_CanAfford"),
            AssignedUnit
            );
    }

    void Start()
    {
        _lastUpdatedTolerance = AssignedUnit.CurrentTolerance;
        _uiPopUp = GetComponent<UIPopUp>();
        _uiPopUp.AssignStrings(
            LocalisationManager.LocaliseKey("Interactables_ItemReroll_Name"),
            LocalisationManager.LocaliseKey("Interactables_ItemReroll_CanAfford"),
            AssignedUnit
            );
    }

    public void SetRerollActive(bool active)
    {
        // Active only with at least 2 tolerance. The down sound plays whenever the button goes
        // inactive, including calls asking for active with too little tolerance.
        if(AssignedUnit.CurrentTolerance >= 2 && active)
        {
            Animator.SetBool("Active", true);
        }
        else
        {
            Animator.SetBool("Active", false);
            _rerollDownSound.Play();
        }
    }

    private IEnumerator RerollItemsRoutine()
    {
        _isRerolling = true;
        SetRerollActive(false);

        AssignedUnit.DestroyItemTrayOptions();

        Animator.SetBool("Reroll", true);
        // Costs 1 tolerance while a click needs 2, so e.g. 2 leaves 1, and SetRerollActive(true)
        // below then keeps the button down.
        AssignedUnit.InfluenceTolerance(-1, true);

        // Waits for the tolerance update so the stored value and button state below use the new
        // amount.
        while (AssignedUnit.ToleranceIsUpdating)
            yield return null;

        yield return new WaitForSeconds(0.25f);

        _lastUpdatedTolerance = AssignedUnit.CurrentTolerance;
        Animator.SetBool("Reroll", false);
        SetRerollActive(true);

        // With no passives component the yield gets null and simply waits one frame.
        yield return AssignedUnit.AssignedUnitPassives?.TryUseUnitPassives(PassiveData.ETriggerType.Reroll);

        yield return new WaitForSeconds(0.5f);

        // The flag clears only after the new choices spawn, so clicks stay blocked for the whole
        // routine.
        AssignedUnit.SpawnItemChoices(false);
        _isRerolling = false;
    }

    public void PlaySoundEffect(SoundManager.EffectSoundBank effectSoundBank)
    {
        effectSoundBank.Play();
    }

    void ICursorReceiver.OnCursorClickDown(Vector3 cursorPosition)
    { }

    void ICursorReceiver.OnCursorClickHold(Vector3 cursorPosition)
    { }

    void ICursorReceiver.OnCursorClickUp(Vector3 cursorPosition)
    {
        // Ignored outside the item-offer state and for units not owned by the local participant.
        if (RoundManager.Instance.CurrentRoundState != RoundManager.RoundStates.OfferItems || !_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
            return;
        
        if (AssignedUnit.CurrentTolerance >= 2)
        {
            if (!_isRerolling)
                StartCoroutine(RerollItemsRoutine());
        }
    }

    CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHover()
    {
        if (RoundManager.Instance.CurrentRoundState != RoundManager.RoundStates.OfferItems || !_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
            return CursorController.ECursorTextureMode.Point;

        return CursorController.ECursorTextureMode.Hover;
    }

    CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHold()
    {
        return CursorController.ECursorTextureMode.Grab;
    }

    void ICursorReceiver.OnCursorEntered(Vector3 cursorPosition)
    {}

    void ICursorReceiver.OnCursorHovered(Vector3 cursorPosition)
    {
        if (RoundManager.Instance.CurrentRoundState != RoundManager.RoundStates.OfferItems || !_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
            return;

        if (AssignedUnit.CurrentTolerance >= 2)
        {
            _uiPopUp.AssignStrings(
                LocalisationManager.LocaliseKey("Interactables_ItemReroll_Name"),
                LocalisationManager.LocaliseKey("Interactables_ItemReroll_CanAfford"),
                AssignedUnit
                );
        }
        else
        {
            // Forces a pop-up refresh only when tolerance changed since last seen, then records
            // the new value.
            if (_lastUpdatedTolerance != AssignedUnit.CurrentTolerance)
            {
                PopUpManager.Instance.ForcePopUpUpdate();
                _lastUpdatedTolerance = AssignedUnit.CurrentTolerance;
            }

            _uiPopUp.AssignStrings(
                LocalisationManager.LocaliseKey("Interactables_ItemReroll_Name"),
                LocalisationManager.LocaliseKey("Interactables_ItemReroll_CantAfford"),
                AssignedUnit
                );
        }
    }

    void ICursorReceiver.OnCursorExited()
    {}
}
