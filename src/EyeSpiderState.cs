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
                // One-second pause before use, so the AI's action can be followed.
                yield return new WaitForSeconds(1f);
                List<Item> tosterInInventory = new List<Item>();
                foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
                {
                    if (item.AssignedItemData == ItemData.EyeSpider)
                    {
                        tosterInInventory.Add(item);
                    }
                }
                // The count check keeps ChooseRandom off an empty list.
                if (tosterInInventory != null && tosterInInventory.Count > 0)
                {
                    Item randomTosterItem = tosterInInventory.ChooseRandom();
                    yield return ItemManager.Instance.UseItem(randomTosterItem);
                }
            }
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // Used only while own health is 3 or more.
        if (enemyAI.AssignedUnit.CurrentHealth >= 3)
        {
            return true;
        }
        return false;
    }
}
