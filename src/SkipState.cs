/*
 * Enemy state that skips the turn with a random Skip item. ShouldUseItem decides whether to do so
 * from the heal vaccine, the known killer and safe pills, the tolerance and a random roll. UseSkip
 * sets the enemy's skipped flag before the item is used; PliersState, VaccineState and
 * SwapItemState read that flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;
using System.Linq;
using System;

public class SkipState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasSkip(enemyAI.AssignedUnit) && ShouldUseItem(enemyAI))
        {
            yield return UseSkip(enemyAI);
        }
    }

    private IEnumerator UseSkip(EnemyAI enemyAI)
    {
        yield return new WaitForSeconds(1f);
        // The flag is set after the one-second wait and before the item use.
        enemyAI.SetHasSkipped();

        List<Item> skipsInInventory = new List<Item>();
        foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.Skip)
            {
                skipsInInventory.Add(item);
            }
        }

        Item chosenItem = skipsInInventory.ChooseRandom();
        yield return ItemManager.Instance.UseItem(chosenItem);
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // Holding a heal vaccine rules out skipping, even when the chosen pill is a known killer.
        if (enemyAI.AssignedUnit.HasHealVaccine)
        {
            return false;
        }

        // A known killer pill triggers a skip even if the enemy has already skipped.
        if (enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill))
        {
            return true;
        }

        if (enemyAI.AssignedUnit.CurrentTolerance <= 2 && enemyAI.ChosenPill != null && enemyAI.ChosenPill.ToleranceInfluence < 0 && !enemyAI.HasSkipped)
        {
            return true;
        }

        // Random.Range(0, 10) returns an int from 0 to 9, so values 0 to 4 pass: five of the ten
        // outcomes.
        if (!enemyAI.AssignedUnit.KnownSafePills.Contains(enemyAI.ChosenPill) && !enemyAI.HasSkipped && UnityEngine.Random.Range(0, 10) <= 4)
        {
            return true;
        }

        return false;
    }
}
