/*
 * Whenever the unit also holds a hammer, this enemy step uses a random lobotomy from its
 * inventory. It neither reads nor changes the chosen pill.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[CreateAssetMenu(fileName = "LobotomyState", menuName = "Scriptable Objects/EnemyState/Lobotomy")]
public class LobotomyState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasLobotomy(enemyAI.AssignedUnit) && ShouldUseItem(enemyAI))
        {
            List<Item> lobotomyInInventory = new List<Item>();
            foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
            {
                if (item.AssignedItemData == ItemData.Lobotomy)
                {
                    lobotomyInInventory.Add(item);
                }
            }
            // When several lobotomies are held, which one is used is random.
            Item randomLobotomyItem = lobotomyInInventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(randomLobotomyItem);
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // Holding a hammer is the only condition. Pills, health and tolerance are not checked.
        if (ItemManager.Instance.HasHammer(enemyAI.AssignedUnit))
        {
            return true;
        }
        return false;
    }
}
