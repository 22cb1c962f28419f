/*
 * Runs an AI unit's turn. EnemyDecisions clears the chosen pill and the skip flag, then one
 * coroutine runs every configured state asset in a fixed order, each finishing before the next
 * starts. The pill decision state runs first so later item states can read ChosenPill. Item states
 * may replace or clear the choice, and some rerun the decision state themselves. ChoosePill runs
 * only if the round is still in its choosing phase with an AI active, and the animation flag is
 * cleared at the end. EnemyChooseItem separately picks up to two random item options while the
 * inventory has room.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

public class EnemyAI : MonoBehaviour
{
    /// <summary>
    /// Read-only views. States change the choice through AssignChosenPill and the skip flag through
    /// SetHasSkipped.
    /// </summary>
    public Unit AssignedUnit { get => _assignedUnit; }
    public Pill ChosenPill { get => _chosenPill; }
    public bool HasSkipped { get => _hasSkipped; }

    private Unit _assignedUnit = null;
    private Pill _chosenPill = null;

    /// <summary>
    /// Inspector-assigned state assets. All per-turn data the shown states use lives on this
    /// EnemyAI, not on the assets.
    /// </summary>
    [SerializeField] private EnemyState _pillDecisionState;
    [SerializeField] private EnemyState _shockTherapyState;
    [SerializeField] private EnemyState _replicatorState;
    [SerializeField] private EnemyState _eyeSpiderState;
    [SerializeField] private EnemyState _drugTestState;
    [SerializeField] private EnemyState _centrifugeState;
    [SerializeField] private EnemyState _healVaccineState;
    [SerializeField] private EnemyState _forceFeedState;
    [SerializeField] private EnemyState _lobotomyState;
    [SerializeField] private EnemyState _prescribedPillState;
    [SerializeField] private EnemyState _hammerState;
    [SerializeField] private EnemyState _skipState;
    [SerializeField] private EnemyState _pliersState;
    [SerializeField] private EnemyState _vaccineState;
    [SerializeField] private EnemyState _swapItemState;
    [SerializeField] private EnemyState _doublePillEffectsState;
    [SerializeField] private EnemyState _choosePillState;

    private bool _hasSkipped = false;

    private void Start()
    {
        // Cached in Start, so AssignedUnit is null until Start has run.
        _assignedUnit = GetComponent<Unit>();
    }

    public void EnemyDecisions()
    {
        // The reset must happen before the coroutine starts, so the first state sees no chosen
        // pill and the skip flag clear.
        ResetEnemyDecisions();
        StartCoroutine(EnemyDecisionsRoutine());
    }

    private IEnumerator EnemyDecisionsRoutine()
    {
        // Yielding each state's IEnumerator nests it inside this coroutine, so the states run
        // strictly one after another.
        yield return _pillDecisionState.RunStateRoutine(this);
        yield return _shockTherapyState.RunStateRoutine(this);
        yield return _eyeSpiderState.RunStateRoutine(this);
        yield return _replicatorState.RunStateRoutine(this);
        yield return _drugTestState.RunStateRoutine(this);
        yield return _centrifugeState.RunStateRoutine(this);
        yield return _healVaccineState.RunStateRoutine(this);
        yield return _forceFeedState.RunStateRoutine(this);
        yield return _lobotomyState.RunStateRoutine(this);
        yield return _prescribedPillState.RunStateRoutine(this);
        yield return _hammerState.RunStateRoutine(this);
        yield return _skipState.RunStateRoutine(this);
        yield return _pliersState.RunStateRoutine(this);
        yield return _vaccineState.RunStateRoutine(this);
        yield return _swapItemState.RunStateRoutine(this);
        yield return _doublePillEffectsState.RunStateRoutine(this);
        // The phase and active participant are checked again after all the item states have run.
        if (RoundManager.Instance.CurrentRoundState == RoundManager.RoundStates.ChoosingPillOrUsingItem && RoundManager.ActiveParticipant.IsAI)
        {
            yield return _choosePillState.RunStateRoutine(this);
        }
        // Cleared after every state has finished, whichever branches ran.
        RoundManager.Instance.SetAnimationPlaying(false);
    }

    private void ResetEnemyDecisions()
    {
        _chosenPill = null;
        _hasSkipped = false;
    }

    public void AssignChosenPill(Pill chosenPill)
    {
        _chosenPill = chosenPill;
    }

    public void SetHasSkipped()
    {
        _hasSkipped = true;
    }

    public void EnemyChooseItem()
    {
        StartCoroutine(EnemyChooseItemRoutine());
    }

    private IEnumerator EnemyChooseItemRoutine()
    {
        // On each of the two passes an item is picked only if GetFirstEmptyInventoryIndex finds a
        // free slot (-1 means full). At most two items are taken, and fewer if the inventory
        // fills.
        yield return new WaitForSeconds(1.25f);
        for (int i = 0; i < 2; i++)
        {
            if (AssignedUnit.GetFirstEmptyInventoryIndex() > -1)
            {
                yield return new WaitForSeconds(1.25f);
                AssignedUnit.ItemOptions.ChooseRandom().ChooseItem();
            }
        }
    }
}
