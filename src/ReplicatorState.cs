using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;

/// <summary>
/// Uses a CopyCat item only when one drawn at random reports ItemCanBeUsed.
/// </summary>
public class ReplicatorState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasCopyCat(enemyAI.AssignedUnit) && ShouldUseItem(enemyAI))
        {
            List<Item> inventory = new List<Item>();
            foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
            {
                if (item.AssignedItemData == ItemData.CopyCat && item.ItemCanBeUsed)
                {
                    inventory.Add(item);
                }
            }

            Item chosenItem = inventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(chosenItem);
        }
    }

    /// <summary>
    /// The item tested here and the one used in RunStateRoutine are each drawn at random,
    /// separately; RunStateRoutine draws among the usable ones.
    /// </summary>
    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        List<Item> inventory = new List<Item>();
        foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.CopyCat)
            {
                inventory.Add(item);
            }
        }
        if (inventory.Count > 0 && inventory.ChooseRandom().ItemCanBeUsed)
        {
            return true;
        }

        return false;
    }
}
