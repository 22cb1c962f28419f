/*
 * Enemy state for the CopyCat item. ShouldUseItem requires at least one CopyCat and tests the
 * usability of a randomly drawn one. When it passes and the inventory check passes,
 * RunStateRoutine picks a random usable CopyCat and waits for it to be used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class ReplicatorState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        // HasCopyCat is tested before ShouldUseItem, so the random draw there happens only when
        // the enemy holds a CopyCat.
        if (ItemManager.Instance.HasCopyCat(enemyAI.AssignedUnit) && ShouldUseItem(enemyAI))
        {
            List<Item> copyCatsInInventory = new List<Item>();
            foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
            {
                // Only usable CopyCats are collected, so the draw below never picks one that
                // cannot be used.
                if (item.AssignedItemData == ItemData.CopyCat && item.ItemCanBeUsed)
                {
                    copyCatsInInventory.Add(item);
                }
            }

            Item chosenItem = copyCatsInInventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(chosenItem);
        }
    }

    /// <summary>
    /// The item tested here and the one used in RunStateRoutine are each drawn at random,
    /// separately; RunStateRoutine draws among the usable ones.
    /// </summary>
    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        List<Item> copyCatsInInventory = new List<Item>();
        foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.CopyCat)
            {
                copyCatsInInventory.Add(item);
            }
        }
        // When usable and unusable CopyCats are mixed, the result depends on which one is drawn,
        // so repeated calls can disagree.
        if (copyCatsInInventory.Count > 0 && copyCatsInInventory.ChooseRandom().ItemCanBeUsed)
        {
            return true;
        }

        return false;
    }
}
