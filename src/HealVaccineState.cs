/*
 * When the unit holds a heal vaccine and knows at least one killer pill, this enemy step clears
 * the choice, uses a random heal vaccine, and after a short 0.1-second pause sets a random known
 * killer pill as the new chosen pill.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[CreateAssetMenu(fileName = "HealVaccineState", menuName = "Scriptable Objects/EnemyState/HealVaccine")]
public class HealVaccineState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasHealVaccine(enemyAI.AssignedUnit) && ShouldUseItem(enemyAI))
        {
            // The old choice is cleared before the item is used.
            enemyAI.AssignChosenPill(null);
            List<Item> healVaccineInInventory = new List<Item>();
            foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
            {
                if (item.AssignedItemData == ItemData.HealVaccine)
                {
                    healVaccineInInventory.Add(item);
                }
            }
            Item randomHealVaccine = healVaccineInInventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(randomHealVaccine);
            yield return new WaitForSeconds(0.1f);
            // ShouldUseItem required at least one known killer before the vaccine was used. That
            // killer becomes the pill the later states and ChoosePill act on.
            Pill killerChosenPill = enemyAI.AssignedUnit.KnownKillerPills.ChooseRandom();
            enemyAI.AssignChosenPill(killerChosenPill);
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // Any known killer pill is enough, and health and tolerance are not checked.
        if (enemyAI.AssignedUnit.KnownKillerPills.Count > 0)
        {
            return true;
        }
        return false;
    }
}
