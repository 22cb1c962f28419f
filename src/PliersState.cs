/*
 * Enemy state that uses a randomly chosen pair of pliers from the enemy's inventory. It acts only
 * when the enemy holds pliers and has not skipped this turn; ShouldUseItem always agrees.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class PliersState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        // The operands are tested left to right, so the inventory check comes before the skip flag
        // and ShouldUseItem.
        if (ItemManager.Instance.HasPliers(enemyAI.AssignedUnit) && !enemyAI.HasSkipped && ShouldUseItem(enemyAI))
        {
            List<Item> pliersInInventory = new List<Item>();
            foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
            {
                if (item.AssignedItemData == ItemData.Pliers)
                {
                    pliersInInventory.Add(item);
                }
            }

            Item chosenItem = pliersInInventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(chosenItem);
        }
    }

    /// <summary>
    /// Returns the first pill with the smallest tolerance influence, or null for an empty list.
    /// </summary>
    private Pill LowestTolerancePill(List<Pill> potentialPillOptions)
    {
        Pill lowestTolerancePill = null;

        foreach (Pill pill in potentialPillOptions)
        {
            if (lowestTolerancePill == null || pill.ToleranceInfluence < lowestTolerancePill.ToleranceInfluence)
            {
                lowestTolerancePill = pill;
            }
        }

        return lowestTolerancePill;
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        return true;
    }
}
