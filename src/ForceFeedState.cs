/*
 * This enemy step force-feeds a pill to the unit's target. A known killer pill is preferred: one
 * is picked at random and dropped from the known killers before the feed. Otherwise the
 * lowest-influence pill is fed if it would bring the target's tolerance to zero or below.
 * RunStateRoutine applies these conditions directly and does not call ShouldUseItem, which
 * additionally skips the killer case while the unit holds a heal vaccine. After feeding, if the
 * fed pill was the AI's own choice, the choice is cleared and the decision state reruns while
 * pills remain.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[CreateAssetMenu(fileName = "ForceFeedState", menuName = "Scriptable Objects/EnemyState/ForceFeed")]
public class ForceFeedState : EnemyState
{
    public EnemyState pillDecisionState;

    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasForceFeed(enemyAI.AssignedUnit))
        {
            if (enemyAI.AssignedUnit.KnownKillerPills.Count >= 1)
            {
                Pill killerPillChosen = enemyAI.AssignedUnit.KnownKillerPills.ChooseRandom();
                // Dropped from the unit's known killers before the feed runs.
                enemyAI.AssignedUnit.RemoveKnownKillerPill(killerPillChosen);
                yield return UseForceFeed(enemyAI, killerPillChosen);
            }
            else if (enemyAI.AssignedUnit.CurrentUnitTarget.CurrentTolerance + LowestTolerancePill(PillManager.Instance.CurrentPills).ToleranceInfluence <= 0)
            {
                // Example: target tolerance 2 and lowest influence -3 give -1 <= 0, so that pill
                // is fed. An influence of -2 also qualifies, but -1 does not.
                yield return UseForceFeed(enemyAI, LowestTolerancePill(PillManager.Instance.CurrentPills));
            }
        }
    }

    private Pill LowestTolerancePill(List<Pill> potentialPillOptions)
    {
        Pill lowestTolerancePillSoFar = null;
        foreach(Pill pill in potentialPillOptions)
        {
            // Strict less-than keeps the earlier pill on ties. An empty list returns null.
            if (lowestTolerancePillSoFar == null || pill.ToleranceInfluence < lowestTolerancePillSoFar.ToleranceInfluence)
            {
                lowestTolerancePillSoFar = pill;
            }
        }
        return lowestTolerancePillSoFar;
    }

    private IEnumerator UseForceFeed(EnemyAI enemyAI, Pill chosenPill)
    {
        Item itemToUse = null;
        // The loop does not stop at the first match, so the last force feed in the inventory is
        // the one used.
        foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.ForceFeed)
            {
                itemToUse = item;
            }
        }
        yield return ItemManager.Instance.UseItem(itemToUse);
        yield return new WaitForSeconds(1f);
        // Compared before the feed, so the check reflects the choice as it stood at that moment.
        bool reDecidePill = chosenPill == enemyAI.ChosenPill;
        enemyAI.AssignedUnit.ForceFeedPill(chosenPill, itemToUse, enemyAI.AssignedUnit.CurrentUnitTarget);
        // Polls once per frame until the force-feed animation ends.
        while (enemyAI.AssignedUnit.ForceFeedIsAnimating)
        {
            yield return null;
        }
        if (reDecidePill == true)
        {
            enemyAI.AssignChosenPill(null);
            // Skips the decision state when no pills are left.
            if (PillManager.Instance.CurrentPills.Count > 0)
            {
                yield return pillDecisionState.RunStateRoutine(enemyAI);
            }
        }
        yield return new WaitForSeconds(1f);
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        if (enemyAI.AssignedUnit.KnownKillerPills.Count >= 1 && !enemyAI.AssignedUnit.HasHealVaccine)
        {
            return true;
        }
        else if (enemyAI.AssignedUnit.CurrentUnitTarget.CurrentTolerance + LowestTolerancePill(PillManager.Instance.CurrentPills).ToleranceInfluence <= 0)
        {
            return true;
        }
        return false;
    }
}
