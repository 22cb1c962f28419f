/*
 * Unless the AI has skipped, this enemy step spends a double pill effects item either on its own
 * chosen pill or on another remaining pill. ShouldUseOnAssignedPill decides the own-pill case, and
 * otherwise the item goes to a random pill other than the chosen one. The fallback in
 * ShouldUseItem looks at the unit's target. It requires the target's tolerance to be at most 3,
 * exactly two pills left, both known safe, and the other pill's doubled influence to reach the
 * target's tolerance.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[CreateAssetMenu(fileName = "DoublePillEffectsState", menuName = "Scriptable Objects/EnemyState/DoublePillEffects")]
public class DoublePillEffectsState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasDoublePillEffects(enemyAI.AssignedUnit) && !enemyAI.HasSkipped)
        {
            if (ShouldUseItem(enemyAI))
            {
                List<Item> doublePillEffectsInInventory = new List<Item>();
                foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
                {
                    if (item.AssignedItemData == ItemData.DoublePillEffects)
                    {
                        doublePillEffectsInInventory.Add(item);
                    }
                }
                Item doublePillEffectsItem = doublePillEffectsInInventory.ChooseRandom();
                yield return ItemManager.Instance.UseItem(doublePillEffectsItem);
                yield return new WaitForSeconds(1f);
                // This is checked again after the item's use routine and pause, and it decides
                // which pill receives the doubled effect.
                if (ShouldUseOnAssignedPill(enemyAI))
                {
                    enemyAI.AssignedUnit.DoublePillEffects(enemyAI.ChosenPill, doublePillEffectsItem);
                }
                else
                {
                    enemyAI.AssignedUnit.DoublePillEffects(LastAvailablePill(enemyAI), doublePillEffectsItem);
                }
                // Polls once per frame until the animation ends, then pauses one more second.
                while (enemyAI.AssignedUnit.DoublePillEffectsIsAnimating)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(1f);
            }
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        if (ShouldUseOnAssignedPill(enemyAI))
        {
            return true;
        }
        // Example: target tolerance 3, two pills left and both known safe, other pill influence 2.
        // Then 2*2 = 4 >= 3, so true. With influence 1, 2 < 3, so false. LastAvailablePill is
        // evaluated only after the two-pill test passes.
        if (enemyAI.AssignedUnit.CurrentUnitTarget.CurrentTolerance <= 3 && PillManager.Instance.CurrentPills.Count == 2 && enemyAI.AssignedUnit.KnownSafePills.Count == 2 && LastAvailablePill(enemyAI).ToleranceInfluence * 2 >= enemyAI.AssignedUnit.CurrentUnitTarget.CurrentTolerance)
        {
            return true;
        }
        return false;
    }

    private bool ShouldUseOnAssignedPill(EnemyAI enemyAI)
    {
        // Never doubles its own pill while holding a heal vaccine, nor with no pill chosen.
        if (enemyAI.AssignedUnit.HasHealVaccine == true || enemyAI.ChosenPill == null)
        {
            return false;
        }
        // Example: unit tolerance 2, holding a vaccine, chosen pill influence -1, which gives
        // true. A positive-influence pill with tolerance up to 3 qualifies without a vaccine.
        if (enemyAI.AssignedUnit.HasVaccine == true && enemyAI.ChosenPill.ToleranceInfluence <= 0 && enemyAI.AssignedUnit.CurrentTolerance <= 3)
        {
            return true;
        }
        if (enemyAI.ChosenPill.ToleranceInfluence > 0 && enemyAI.AssignedUnit.CurrentTolerance <= 3)
        {
            return true;
        }
        return false;
    }

    private Pill LastAvailablePill(EnemyAI enemyAI)
    {
        // Works on a copy, so removing the chosen pill leaves the manager's list untouched. With
        // two pills the result is the one not chosen. If the chosen pill is not in the list, any
        // pill can come back.
        List<Pill> availablePills = new List<Pill>(PillManager.Instance.CurrentPills);
        availablePills.Remove(enemyAI.ChosenPill);
        return availablePills.ChooseRandom();
    }
}
