/*
 * Enemy state that picks the pill the enemy will take. After a fixed wait it builds a choice only
 * if none is set yet. It works through ordered rules, each applied only while no pill is chosen:
 * first, record types whose remaining pills are all killers; then take a quest pill on the last
 * quest step; then the best known safe pill; then a healing pill when tolerance is low; then a
 * pick among pills not known as killers; and last, a random current pill. The helpers group pills
 * by their PillData and rank them by tolerance influence or by killer ratio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;
using System.Linq;
using System;

public class PillDecisionState : EnemyState
{
    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        // Any pill already chosen, before or during this wait, is kept as it is.
        yield return new WaitForSeconds(2.75f);

        if (enemyAI.ChosenPill == null)
        {
            AssignChosenPill(enemyAI);
        }
    }

    private void AssignChosenPill(EnemyAI enemyAI)
    {
        // Clearing first means every later ChosenPill == null test sees only choices made in this
        // call.
        enemyAI.AssignChosenPill(null);
        //this is a list of the remaining possible pill options
        List<Pill> potentialPillOptions = PillManager.Instance.CurrentPills.ToList();

        //this checks if any of the pill options yet to be selected are killer
        CheckIfKillerPills(enemyAI, potentialPillOptions);

        //this checks if the player is on their last pill quest pill and will take a pill of that type without checking anything else
        if (enemyAI.AssignedUnit.CurrentPillQuest.Count == 1)
        {
            // Count is 1 here, so PillQuestPill reads the only quest entry; an empty result leaves
            // the choice to the later rules.
            if (PillQuestPill(enemyAI, potentialPillOptions).Count > 0)
            {
                Pill chosenPill = PillQuestPill(enemyAI, potentialPillOptions).ChooseRandom();
                enemyAI.AssignChosenPill(chosenPill);
            }
        }

        //checks if any known safe pills in inventory and will take the highest tolerance one possible
        if (enemyAI.AssignedUnit.KnownSafePills.Count > 0 && enemyAI.ChosenPill == null)
        {
            Pill highestTolerancePill = HighestTolerancePill(enemyAI.AssignedUnit.KnownSafePills);
            // The pill must leave tolerance at 1 or more: tolerance 2 with influence -1 gives 1
            // and is taken, while influence -2 gives 0 and is skipped.
            if (enemyAI.AssignedUnit.CurrentTolerance + highestTolerancePill.ToleranceInfluence >= 1)
            {
                enemyAI.AssignChosenPill(highestTolerancePill);
            }
        }

        //this selects a healing pill if low on tolerance
        if (enemyAI.AssignedUnit.CurrentTolerance <= 2 && enemyAI.ChosenPill == null)
        {
            // This works on a copy, so removals leave potentialPillOptions whole for the rules
            // after it.
            List<Pill> allHealingPills = potentialPillOptions.ToList();

            // Only pills with a positive influence survive: +1 stays, while 0 or -1 is removed.
            foreach (Pill pill in PillManager.Instance.CurrentPills.ToList())
            {
                if (pill.ToleranceInfluence <= 0)
                {
                    allHealingPills.Remove(pill);
                }
            }

            // This also drops the pills that CheckIfKillerPills has just recorded.
            foreach (Pill pill in enemyAI.AssignedUnit.KnownKillerPills)
            {
                if (allHealingPills.Contains(pill))
                {
                    allHealingPills.Remove(pill);
                }
            }

            if (allHealingPills.Count > 0)
            {
                enemyAI.AssignChosenPill(allHealingPills.ChooseRandom());
            }
        }
    
        //if after checking for the specific healing and pill quest reasons we still havnt found a safe pill to take
        if (enemyAI.ChosenPill == null)
        {
            // The pool is every current pill minus the known killers.
            List<Pill> onlyRemainingSafePills = potentialPillOptions.ToList();
            foreach (Pill pill in enemyAI.AssignedUnit.KnownKillerPills)
            {
                if (onlyRemainingSafePills.Contains(pill))
                {
                    onlyRemainingSafePills.Remove(pill);
                }
            }

            if (onlyRemainingSafePills.Count > 0)
            {
                // At tolerance 2 or below the pick is the safe pill with the highest influence,
                // whatever its type's killer odds.
                if (enemyAI.AssignedUnit.CurrentTolerance <= 2)
                {
                    enemyAI.AssignChosenPill(HighestTolerancePill(onlyRemainingSafePills));
                }
                else if (enemyAI.AssignedUnit.CurrentPillQuest.Count > 0)
                {
                    // When there is an active quest, this draw decides between trying for a quest
                    // pill and taking a pill from the type least likely to kill.
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        if (PillQuestPill(enemyAI, onlyRemainingSafePills).Count > 0)
                        {
                            Pill chosenPill = PillQuestPill(enemyAI, onlyRemainingSafePills).ChooseRandom();
                            enemyAI.AssignChosenPill(chosenPill);
                        }
                        else
                        {
                            enemyAI.AssignChosenPill(LowestDeathProbability(onlyRemainingSafePills).ChooseRandom());
                        }
                    }
                    else
                    {
                        enemyAI.AssignChosenPill(LowestDeathProbability(onlyRemainingSafePills).ChooseRandom());
                    }
                }
                else
                {
                    enemyAI.AssignChosenPill(LowestDeathProbability(onlyRemainingSafePills).ChooseRandom());
                }
            } 
        }

        //worst case scenario, make a selection of pill
        if (enemyAI.ChosenPill == null && potentialPillOptions.Count > 0)
        {
            // The fallback draws from all current pills, known killers included; with no pills
            // left, ChosenPill stays null.
            enemyAI.AssignChosenPill(potentialPillOptions.ChooseRandom());
        }
    }

    /// <summary>
    /// Groups the pills by PillData and, when every pill left of a type is a killer, records each
    /// of them as a known killer, skipping any already known. For example, two pills of one type
    /// that are both killers are both added, while a killer paired with a non-killer adds neither.
    /// </summary>
    private void CheckIfKillerPills(EnemyAI enemyAI, List<Pill> potentialPillOptions)
    {
        List<PillData> pillDatas = new List<PillData>();
        foreach (Pill pill in potentialPillOptions)
        {
            if (!pillDatas.Contains(pill.AssignedPillData))
            {
                pillDatas.Add(pill.AssignedPillData);
            }
        }

        foreach (PillData pillData in pillDatas)
        {
            List<Pill> pillDatasList = new List<Pill>();
            foreach (Pill pill in potentialPillOptions)
            {
                if (pill.AssignedPillData == pillData)
                {
                    pillDatasList.Add(pill);
                }
            }

            if (RemainingPillsOfTypeAreKiller(pillDatasList))
            {
                foreach (Pill pill in pillDatasList)
                {
                    if (!enemyAI.AssignedUnit.KnownKillerPills.Contains(pill))
                    {
                        enemyAI.AssignedUnit.AddKnownKillerPill(pill);
                    }
                }
            }
        }
    }

    private bool RemainingPillsOfTypeAreKiller(List<Pill> currentPills)
    {
        // An empty list yields true, but the groups passed in always hold at least one pill.
        bool remainingPillsAreKiller = true;

        foreach (Pill pill in currentPills)
        {
            if (!pill.IsKillerPill)
            {
                remainingPillsAreKiller = false;
            }
        }

        return remainingPillsAreKiller;
    }

    /// <summary>
    /// Returns the pill with the largest influence, or null for an empty list; on a tie the
    /// earliest pill is kept because the comparison is strict.
    /// </summary>
    private Pill HighestTolerancePill(List<Pill> potentialPillOptions)
    {
        Pill highestTolerancePill = null;

        foreach (Pill pill in potentialPillOptions)
        {
            if (highestTolerancePill == null || pill.ToleranceInfluence > highestTolerancePill.ToleranceInfluence)
            {
                highestTolerancePill = pill;
            }
        }

        return highestTolerancePill;
    }

    /// <summary>
    /// Returns every pill of the type with the lowest share of killer pills; on equal shares, the
    /// type whose best pill has the higher tolerance influence wins.
    /// </summary>
    private List<Pill> LowestDeathProbability(List<Pill> potentialPillOptions)
    {
        List<PillData> pillDatas = new List<PillData>();
        foreach (Pill pill in potentialPillOptions)
        {
            if (!pillDatas.Contains(pill.AssignedPillData))
            {
                pillDatas.Add(pill.AssignedPillData);
            }
        }

        List<Pill> finalPill = new List<Pill>();
        // The start value of 2 is above any possible share, which is at most 1, so the first type
        // is always taken.
        float lowestProb = 2;

        foreach (PillData pillData in pillDatas)
        {
            List<Pill> pillDatasList = new List<Pill>();
            foreach (Pill pill in potentialPillOptions)
            {
                if (pill.AssignedPillData == pillData)
                {
                    pillDatasList.Add(pill);
                }
            }

            // NumberOfDeathPills returns a float, so the division keeps fractions: 1 killer among
            // 4 pills gives 0.25.
            float currentProb = NumberOfDeathPills(pillDatasList) / pillDatasList.Count;
            // A tie can only follow a type that has already set finalPill, so
            // HighestTolerancePill(finalPill) is not called on an empty list.
            if ((lowestProb == currentProb && HighestTolerancePill(finalPill).ToleranceInfluence < HighestTolerancePill(pillDatasList).ToleranceInfluence) || lowestProb > currentProb)
            {
                finalPill.Clear();
                finalPill = pillDatasList.ToList();
                lowestProb = currentProb;
            }
        }

        return finalPill;
    }

    private float NumberOfDeathPills(List<Pill> currentPills)
    {
        float numberOfPills = 0;

        foreach (Pill pill in currentPills)
        {
            if (pill.IsKillerPill)
            {
                numberOfPills++;
            }
        }

        return numberOfPills;
    }

    private List<Pill> PillQuestPill(EnemyAI enemyAI, List<Pill> potentialPillOptions)
    {
        List<Pill> questDesiredPotentialChoices = potentialPillOptions.ToList();
        // The last quest entry is the pill type currently wanted; this index needs a non-empty
        // quest, which both callers check first.
        PillData desiredPillType = enemyAI.AssignedUnit.CurrentPillQuest[enemyAI.AssignedUnit.CurrentPillQuest.Count - 1];

        if (desiredPillType != null)
        {
            foreach (Pill pill in potentialPillOptions)
            {
                if (pill.AssignedPillData != desiredPillType)
                {
                    questDesiredPotentialChoices.Remove(pill);
                }
            }
        }
        else
        {
            // With no desired type the result is empty, so callers fall through to their other
            // choices.
            questDesiredPotentialChoices.Clear();
        }

        return questDesiredPotentialChoices;
    }

    /// <summary>
    /// This state chooses a pill and uses no item.
    /// </summary>
    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        return false;
    }
}
