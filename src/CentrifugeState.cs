/*
 * When the unit holds a centrifuge and its chosen pill is one it already knows, this enemy step
 * spends one centrifuge on that pill and waits for the swap animation to finish. It then clears
 * the choice and reruns the pill decision state so a new pill is picked. ShouldUseItem decides
 * when to act: a known killer pill always qualifies, and a known safe pill qualifies only if
 * exactly two pills remain and both are known safe, or if the unit holds a heal vaccine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;

[CreateAssetMenu(fileName = "CentrifugeState", menuName = "Scriptable Objects/EnemyState/Centrifuge")]
public class CentrifugeState : EnemyState
{
    /// <summary>
    /// Assigned on the asset. It is run again after the swap, with the old choice cleared.
    /// </summary>
    public EnemyState pillDecisionState;

    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasCentrifuge(enemyAI.AssignedUnit))
        {
            if (ShouldUseItem(enemyAI))
            {
                List<Item> centrifugesInInventory = new List<Item>();
                foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
                {
                    if (item.AssignedItemData == ItemData.Centrifuge)
                    {
                        centrifugesInInventory.Add(item);
                    }
                }
                Item randomCentrifugeItem = centrifugesInInventory.ChooseRandom();
                yield return ItemManager.Instance.UseItem(randomCentrifugeItem);
                yield return new WaitForSeconds(1f);
                // The swap runs only after the item's use routine and a one-second pause. The loop
                // below then polls once per frame until the centrifuge animation ends.
                enemyAI.AssignedUnit.ChangePill(enemyAI.ChosenPill, randomCentrifugeItem);
                while (enemyAI.AssignedUnit.CentrifugeIsAnimating)
                {
                    yield return null;
                }
                // The choice is cleared first so the decision state starts with no chosen pill.
                enemyAI.AssignChosenPill(null);
                yield return pillDecisionState.RunStateRoutine(enemyAI);
                yield return new WaitForSeconds(1f);
            }
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        // A chosen pill the unit does not know, whether safe or killer, falls straight through to
        // false.
        if (enemyAI.AssignedUnit.KnownSafePills.Contains(enemyAI.ChosenPill) || enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill))
        {
            if (enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill))
            {
                return true;
            }
            if (PillManager.Instance.CurrentPills.Count == 2 && enemyAI.AssignedUnit.KnownSafePills.Count == 2)
            {
                return true;
            }
            if (ItemManager.Instance.HasHealVaccine(enemyAI.AssignedUnit) && enemyAI.AssignedUnit.KnownSafePills.Contains(enemyAI.ChosenPill))
            {
                return true;
            }
        }
        return false;
    }
}
