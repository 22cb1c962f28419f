/*
 * If the round is still in its choosing phase with an AI active, this final enemy step waits one
 * second and takes the chosen pill. It clears the choice in every case.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ChoosePillState", menuName = "Scriptable Objects/EnemyState/ChoosePill")]
public class ChoosePillState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (RoundManager.Instance.CurrentRoundState == RoundManager.RoundStates.ChoosingPillOrUsingItem && RoundManager.ActiveParticipant.IsAI)
        {
            yield return new WaitForSeconds(1f);
            // The pill taken here is whatever the earlier decision and item states left assigned.
            enemyAI.ChosenPill.ChoosePill();
        }
        enemyAI.AssignChosenPill(null);
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // This state uses no item, so it always answers false.
        return false;
    }
}
