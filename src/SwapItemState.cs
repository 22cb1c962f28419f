/*
 * Enemy state that trades a usable swap item for the most useful item in its target's inventory,
 * then plays that item. Each candidate is tested in a fixed order: heal vaccine, force feed,
 * centrifuge, shock therapy, vaccine, pliers, lobotomy, hammer, skip, copy cat. A candidate counts
 * when the target holds it and the matching item state's ShouldUseItem agrees, judged from the
 * enemy's own situation. The first candidate that counts is taken, the swap item is used, and the
 * state for the taken item runs. That state repeats its own checks against the enemy's inventory
 * after the swap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;
using System.Linq;

public class SwapItemState : EnemyState
{
    /// <summary>
    /// These references serve both to judge each candidate before the swap and to run the taken
    /// item's behaviour after it.
    /// </summary>
    public EnemyState healVaccineState;
    public EnemyState forceFeedState;
    public EnemyState centrifugeState;
    public EnemyState shockTherapyState;
    public EnemyState vaccineState;
    public EnemyState pliersState;
    public EnemyState lobotomyState;
    public EnemyState hammerState;
    public EnemyState skipState;
    public EnemyState replicatorState;

    public override IEnumerator RunStateRoutine(EnemyAI enemyAI)
    {
        // HasSwapItem is tested before ShouldUseItem, which draws from the swap items, and the
        // skip flag is tested last.
        if (ItemManager.Instance.HasSwapItem(enemyAI.AssignedUnit) && ShouldUseItem(enemyAI) && !enemyAI.HasSkipped)
        {
            Item chosenItem = null;

            //choose the best item to take from the target, using each item state's own check
            if (ItemManager.Instance.HasHealVaccine(enemyAI.AssignedUnit.CurrentUnitTarget) && healVaccineState.ShouldUseItem(enemyAI))
            {
                // The chosenItem == null test keeps the first matching item in the target's
                // inventory; this same pattern repeats in each branch below.
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.HealVaccine)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasForceFeed(enemyAI.AssignedUnit.CurrentUnitTarget) && forceFeedState.ShouldUseItem(enemyAI))
            {
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.ForceFeed)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasCentrifuge(enemyAI.AssignedUnit.CurrentUnitTarget) && centrifugeState.ShouldUseItem(enemyAI))
            {
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.Centrifuge)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasShockTherapy(enemyAI.AssignedUnit.CurrentUnitTarget) && shockTherapyState.ShouldUseItem(enemyAI))
            {
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.ShockTherapy)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasVaccine(enemyAI.AssignedUnit.CurrentUnitTarget) && vaccineState.ShouldUseItem(enemyAI))
            {
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.Vaccine)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasPliers(enemyAI.AssignedUnit.CurrentUnitTarget) && pliersState.ShouldUseItem(enemyAI))
            {
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.Pliers)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasLobotomy(enemyAI.AssignedUnit.CurrentUnitTarget) && lobotomyState.ShouldUseItem(enemyAI))
            {
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.Lobotomy)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasHammer(enemyAI.AssignedUnit.CurrentUnitTarget) && (hammerState.ShouldUseItem(enemyAI) || ItemManager.Instance.HasLobotomy(enemyAI.AssignedUnit)))
            {
                // The hammer is taken when hammerState agrees, or when the enemy already holds a
                // lobotomy, even if hammerState does not agree.
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.Hammer)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasSkip(enemyAI.AssignedUnit.CurrentUnitTarget) && skipState.ShouldUseItem(enemyAI))
            {
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.Skip)
                    {
                        chosenItem = item;
                    }
                }
            }
            else if (ItemManager.Instance.HasCopyCat(enemyAI.AssignedUnit.CurrentUnitTarget) && replicatorState.ShouldUseItem(enemyAI))
            {
                foreach (Item item in enemyAI.AssignedUnit.CurrentUnitTarget.ItemsInInventory)
                {
                    if (chosenItem == null && item.AssignedItemData == ItemData.CopyCat)
                    {
                        chosenItem = item;
                    }
                }
            }

            // When no branch matched, nothing is used and the swap item stays in the inventory.
            if (chosenItem != null)
            {
                // Only a usable swap item is drawn: ShouldUseItem found at least one.
                List <Item> swapItemsInInventory = new List<Item>();
                foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
                {
                    if (item.AssignedItemData == ItemData.SwapItems && item.ItemCanBeUsed)
                    {
                        swapItemsInInventory.Add(item);
                    }
                }

                Item chosenSwapItem = swapItemsInInventory.ChooseRandom();
                yield return ItemManager.Instance.UseItem(chosenSwapItem);
                // The one-second wait separates the swap item's use from the exchange itself.
                yield return new WaitForSeconds(1f);

                // The exchange finishes before the taken item's state runs, so that state sees the
                // item in the enemy's inventory.
                yield return enemyAI.AssignedUnit.SwapWithItemRoutine(chosenItem);

                //run the state of the item that was taken
                if (chosenItem.AssignedItemData == ItemData.HealVaccine)
                {
                    // These are separate ifs instead of an else chain, but chosenItem has a single
                    // type, so only Hammer matches two of them.
                    yield return healVaccineState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.ForceFeed)
                {
                    yield return forceFeedState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.Centrifuge)
                {
                    yield return centrifugeState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.ShockTherapy)
                {
                    yield return shockTherapyState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.Vaccine)
                {
                    yield return vaccineState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.Pliers)
                {
                    yield return pliersState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.Lobotomy || chosenItem.AssignedItemData == ItemData.Hammer)
                {
                    // A taken hammer runs lobotomyState first and then hammerState.
                    yield return lobotomyState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.Hammer)
                {
                    yield return hammerState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.Skip)
                {
                    yield return skipState.RunStateRoutine(enemyAI);
                }
                if (chosenItem.AssignedItemData == ItemData.CopyCat)
                {
                    yield return replicatorState.RunStateRoutine(enemyAI);
                }
            }
        }
    }

    public override bool ShouldUseItem(EnemyAI enemyAI)
    {
        List<Item> swapItemsInInventory = new List<Item>();
        foreach (Item item in enemyAI.AssignedUnit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.SwapItems)
            {
                swapItemsInInventory.Add(item);
            }
        }
        // The usability of one randomly drawn swap item decides the result; the list must hold at
        // least one swap item, which RunStateRoutine ensures by testing HasSwapItem first.
        if (swapItemsInInventory.ChooseRandom().ItemCanBeUsed)
        {
            return true;
        }

        return false;
    }
}
