/*
 * Enemy state that uses a random shock therapy item from the enemy's inventory when ShouldUseItem
 * judges that the chosen pill is risky.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class ShockTherapyState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasShockTherapy(enemyAI.AssignedUnit) && ShouldUseItem(enemyAI))
        {
            List<Item> shockTherapiesInInventory = new List<Item>();
            foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
            {
                if (item.AssignedItemData == ItemData.ShockTherapy)
                {
                    shockTherapiesInInventory.Add(item);
                }
            }

            Item chosenItem = shockTherapiesInInventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(chosenItem);
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // True only with no vaccine, a chosen pill whose influence is 0 or below, and tolerance of
        // 3 or less; for example, tolerance 3 with a -1 pill gives true. ChosenPill is read
        // without a null check, so a pill must already be chosen.
        if (!enemyAI.AssignedUnit.HasVaccine && enemyAI.ChosenPill.ToleranceInfluence <= 0 && enemyAI.AssignedUnit.CurrentTolerance <= 3)
        {
            return true;
        }

        return false;
    }
}
