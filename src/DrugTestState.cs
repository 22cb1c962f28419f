/*
 * This enemy step spends a drug test on the chosen pill when that pill is neither a known killer
 * nor a known safe pill. The pill is identified after the item's use routine and a one-second
 * pause. Once the test animation finishes, a killer result clears the choice and reruns the pill
 * decision state, while a safe result keeps the choice.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[CreateAssetMenu(fileName = "DrugTestState", menuName = "Scriptable Objects/EnemyState/DrugTest")]
public class DrugTestState : EnemyState
{
    public EnemyState pillDecisionState;

    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasDrugTest(enemyAI.AssignedUnit))
        {
            if (ShouldUseItem(enemyAI))
            {
                List<Item> drugTestsInInventory = new List<Item>();
                foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
                {
                    if (item.AssignedItemData == ItemData.DrugTest)
                    {
                        drugTestsInInventory.Add(item);
                    }
                }
                Item randomDrugTest = drugTestsInInventory.ChooseRandom();
                yield return ItemManager.Instance.UseItem(randomDrugTest);
                yield return new WaitForSeconds(1f);
                enemyAI.AssignedUnit.IdentifyPill(enemyAI.ChosenPill, randomDrugTest);
                // Polls once per frame until the test animation finishes.
                while (enemyAI.AssignedUnit.DrugTestIsAnimating)
                {
                    yield return null;
                }
                // This reads the pill's own killer flag, not the unit's known lists.
                if (enemyAI.ChosenPill.IsKillerPill)
                {
                    enemyAI.AssignChosenPill(null);
                    yield return pillDecisionState.RunStateRoutine(enemyAI);
                }
                yield return new WaitForSeconds(1f);
            }
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // A null choice returns false, so RunStateRoutine never reaches IdentifyPill without a
        // chosen pill.
        if (enemyAI.ChosenPill != null && !enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill) && !enemyAI.AssignedUnit.KnownSafePills.Contains(enemyAI.ChosenPill))
        {
            return true;
        }
        return false;
    }
}
