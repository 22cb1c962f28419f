/*
 * Enemy state that uses a random vaccine from the enemy's inventory when a pill has been chosen
 * that would not raise tolerance and tolerance is already low.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class VaccineState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        // The vaccine is used only if the enemy holds one, has not skipped, and ShouldUseItem
        // agrees.
        if (ItemManager.Instance.HasVaccine(enemyAI.AssignedUnit) && !enemyAI.HasSkipped && ShouldUseItem(enemyAI))
        {
            List<Item> vaccinesInInventory = new List<Item>();
            foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
            {
                if (item.AssignedItemData == ItemData.Vaccine)
                {
                    vaccinesInInventory.Add(item);
                }
            }

            Item chosenItem = vaccinesInInventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(chosenItem);
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // True only with the unit's HasVaccine and HasHealVaccine both false, a non-null chosen
        // pill with influence of 0 or below, and tolerance of 3 or less; tolerance 4 gives false.
        if (!enemyAI.AssignedUnit.HasVaccine && !enemyAI.AssignedUnit.HasHealVaccine && enemyAI.ChosenPill != null && enemyAI.ChosenPill.ToleranceInfluence <= 0 && enemyAI.AssignedUnit.CurrentTolerance <= 3)
        {
            return true;
        }

        return false;
    }
}
