/*
 * When the chosen pill is already known, this enemy step smashes pills with a hammer. A known
 * killer choice is hammered only if it is the last pill. Otherwise the choice is cleared and the
 * decision state reruns. Separately, with three pills left, two known safe and one known killer,
 * that killer is hammered. UseHammer clears the choice and reruns the decision state when the
 * smashed pill was the chosen one and pills remain. RunStateRoutine applies these rules directly
 * and does not call ShouldUseItem.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[CreateAssetMenu(fileName = "HammerState", menuName = "Scriptable Objects/EnemyState/Hammer")]
public class HammerState : EnemyState
{
    public EnemyState pillDecisionState;

    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        if (ItemManager.Instance.HasHammer(enemyAI.AssignedUnit))
        {
            if (enemyAI.AssignedUnit.KnownSafePills.Contains(enemyAI.ChosenPill) || enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill))
            {
                if (enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill))
                {
                    if (PillManager.Instance.CurrentPills.Count == 1)
                    {
                        yield return UseHammer(enemyAI, enemyAI.ChosenPill);
                    }
                    else
                    {
                        enemyAI.AssignChosenPill(null);
                        yield return pillDecisionState.RunStateRoutine(enemyAI);
                    }
                }
                // This is evaluated even after the killer branch above has run, against the pill
                // counts as they stand then. Example: 3 pills, 2 known safe and 1 known killer
                // hammers KnownKillerPills[0].
                if (PillManager.Instance.CurrentPills.Count == 3 && enemyAI.AssignedUnit.KnownSafePills.Count == 2 && enemyAI.AssignedUnit.KnownKillerPills.Count == 1)
                {
                    Pill killerChosenPill = enemyAI.AssignedUnit.KnownKillerPills[0];
                    yield return UseHammer(enemyAI, killerChosenPill);
                }
            }
        }
    }

    private IEnumerator UseHammer(EnemyAI enemyAI, Pill chosenPill)
    {
        List<Item> hammersInInventory = new List<Item>();
        foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.Hammer)
            {
                hammersInInventory.Add(item);
            }
        }
        // The count check skips everything when no hammer matched.
        if (hammersInInventory != null && hammersInInventory.Count > 0)
        {
            Item randomHammerItem = hammersInInventory.ChooseRandom();
            yield return ItemManager.Instance.UseItem(randomHammerItem);
            yield return new WaitForSeconds(1f);
            // Taken before the smash, so it compares against the choice as it stood at that
            // moment.
            bool reDecideChosenPill = chosenPill == enemyAI.ChosenPill;
            enemyAI.AssignedUnit.DestroyPillWithHammer(chosenPill, randomHammerItem);
            // Polls once per frame until the hammer animation ends.
            while (enemyAI.AssignedUnit.HammerIsAnimating)
            {
                yield return null;
            }
            if (reDecideChosenPill == true)
            {
                enemyAI.AssignChosenPill(null);
            }
            // With no pills left, neither the redecision nor the closing one-second pause runs.
            if (PillManager.Instance.CurrentPills.Count > 0)
            {
                if (reDecideChosenPill == true)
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
        // Example: last pill, unit tolerance 2 and pill influence -2 give 0, so true. ChosenPill
        // is dereferenced here, so a choice must be set when this runs.
        if (PillManager.Instance.CurrentPills.Count == 1 && enemyAI.AssignedUnit.CurrentTolerance + enemyAI.ChosenPill.ToleranceInfluence <= 0)
        {
            return true;
        }
        if (enemyAI.AssignedUnit.KnownSafePills.Contains(enemyAI.ChosenPill) || enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill))
        {
            // A known killer choice counts only while the unit holds no heal vaccine.
            if (enemyAI.AssignedUnit.KnownKillerPills.Contains(enemyAI.ChosenPill) && !enemyAI.AssignedUnit.HasHealVaccine)
            {
                return true;
            }
            if (PillManager.Instance.CurrentPills.Count == 3 && enemyAI.AssignedUnit.KnownSafePills.Count == 2 && enemyAI.AssignedUnit.KnownKillerPills.Count == 1)
            {
                return true;
            }
        }
        return false;
    }
}
