using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;
using System.Linq;
using System;

/// <summary>
/// Uses a prescribed pill, then treats the newest pill on the table as known safe and makes it the
/// choice.
/// </summary>
public class PrescribedPillState : EnemyState
{
    public EnemyState pillDecisionState;

    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasPrescribedPill(enemyAI.AssignedUnit) && ShouldUseItem(enemyAI))
        {
            List<Item> prescribedPillsInInventory = new List<Item>();
            foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
            {
                if (item.AssignedItemData == ItemData.PrescribedPill)
                {
                    prescribedPillsInInventory.Add(item);
                }
            }

            Item chosenItem = prescribedPillsInInventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(chosenItem);
            // Waits for the use animation to finish before reading CurrentPills, so the new pill
            // is present.
            yield return new WaitForSeconds(1f);

            while (enemyAI.AssignedUnit.PrescribedPillIsAnimating)
            {
                yield return null;
            }

            // Relies on the prescribed pill being the last entry in CurrentPills.
            Pill pill = PillManager.Instance.CurrentPills[PillManager.Instance.CurrentPills.Count - 1];
            enemyAI.AssignedUnit.AddKnownSafePill(pill);
            enemyAI.AssignChosenPill(pill);
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Needs a non-empty CurrentPillQuest. True in three cases. First, a pill is chosen, it would
    /// drop tolerance to 0 or below, there is no vaccine, and the quest pill would keep it above 0
    /// (tolerance 2, chosen -2, quest +1). Second, the chosen pill is a known killer and there is
    /// no heal vaccine. Third, it is the last quest step and no non-killer pill of the quest type
    /// remains.
    /// </summary>
    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        PillData pillQuest = enemyAI.AssignedUnit.CurrentPillQuest[enemyAI.AssignedUnit.CurrentPillQuest.Count - 1];
        if (enemyAI.ChosenPill != null && enemyAI.AssignedUnit.CurrentTolerance + enemyAI.ChosenPill.ToleranceInfluence <= 0 && !ItemManager.Instance.HasVaccine(enemyAI.AssignedUnit) && enemyAI.AssignedUnit.CurrentTolerance + pillQuest.toleranceInfluence > 0)
        {
            return true;
        }


        if (enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill) && !enemyAI.AssignedUnit.HasHealVaccine)
        {
            return true;
        }

        if (!HasPillTypeNeededToComplete(pillQuest, enemyAI) && enemyAI.AssignedUnit.CurrentPillQuest.Count == 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True if at least one remaining pill has this type and is not a known killer.
    /// </summary>
    private bool HasPillTypeNeededToComplete(PillData pillData, EnemyAI enemyAI)
    {
        List<Pill> pillsWithMatchingData = PillManager.Instance.CurrentPills.ToList();

        foreach (Pill pill in PillManager.Instance.CurrentPills)
        {
            if (pill.AssignedPillData != pillData || enemyAI.AssignedUnit.KnownKillerPills.Contains(pill))
            {
                pillsWithMatchingData.Remove(pill);
            }
        }

        if (pillsWithMatchingData.Count > 0)
        {
            return true;
        }

        return false;
    }
}
