/*
 * This enemy step uses a random eye spider from the inventory whenever the unit holds one and its
 * health is at least 3, after a one-second pause. It neither reads nor changes the chosen pill.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[CreateAssetMenu(fileName = "EyeSpiderState", menuName = "Scriptable Objects/EnemyState/EyeSpider")]
public class EyeSpiderState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasEyeSpider(enemyAI.AssignedUnit))
        {
            if (ShouldUseItem(enemyAI))
            {
                yield return new WaitForSeconds(1f);
                List<Item> eyeSpidersInInventory = new List<Item>();
                foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
                {
                    if (item.AssignedItemData == ItemData.EyeSpider)
                    {
                        eyeSpidersInInventory.Add(item);
                    }
                }
                // The count check skips the item use when no inventory entry matched.
                if (eyeSpidersInInventory != null && eyeSpidersInInventory.Count > 0)
                {
                    Item randomEyeSpiderItem = eyeSpidersInInventory.ChooseRandom();
                    yield return ItemManager.Instance.UseItem(randomEyeSpiderItem);
                }
            }
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // Example: health 3 uses the eye spider, while health 2 keeps it.
        if (enemyAI.AssignedUnit.CurrentHealth >= 3)
        {
            return true;
        }
        return false;
    }
}
