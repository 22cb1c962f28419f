/*
 * Runs an item's effect for its unit as a coroutine and answers whether a unit's inventory holds a
 * given kind of item. UseItem records the item on its unit and waits for target selection if the
 * item needs one. For single-step items it then raises the round's animation flag, runs the branch
 * matching the item's data, waits out any use feedback, lowers the flag and lets the item finish
 * itself. The Has methods each scan the inventory for one ItemData value and stop at the first
 * match.
 */
using Framework;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemManager : SingletonBehaviour<ItemManager>
{
    /// <summary>
    /// Filled in the Inspector; AvailableItems returns this same list object, not a copy.
    /// </summary>
    [SerializeField]
    private List<ItemData> _availableItems = new List<ItemData>();
    public List<ItemData> AvailableItems => _availableItems;

    /// <summary>
    /// Coroutine; the caller must yield on it to wait for the effect and feedback to end.
    /// SetItemUseFinished runs last on every path.
    /// </summary>
    public IEnumerator UseItem(Item useItem)
    {
        Unit unitUsingItem = useItem.AssignedUnit;
        // Recorded first, before any yield, so the item is set on the unit for the whole target
        // selection and effect.
        unitUsingItem.SetCurrentlyUsingItem(useItem);

        // Only items flagged as needing a target pause here until the unit's selection routine
        // ends.
        if(useItem.AssignedItemData.needsToChooseTargetUnit)
            yield return unitUsingItem.SelectUnitTarget(useItem);

        // Two-step items skip the effect, feedback and animation flag entirely and only reach
        // SetItemUseFinished below.
        if (!useItem.AssignedItemData.isTwoStepItem)
        {
            // Raised before the effect and lowered only after the feedback wait, so the round sees
            // an animation playing for the whole use.
            RoundManager.Instance.SetAnimationPlaying(true);

            // The Vaccine test is its own if, and the chain below starts at HealVaccine. Vaccine,
            // HealVaccine and Skip start their effect without waiting, while the later branches
            // yield on the unit's routine. Data matching no branch runs no effect but still gets
            // feedback and finishing.
            if (useItem.AssignedItemData == ItemData.Vaccine) unitUsingItem.StartVaccineUse(useItem);
            if (useItem.AssignedItemData == ItemData.HealVaccine) unitUsingItem.StartHealVaccineUse(useItem);
            else if (useItem.AssignedItemData == ItemData.Skip) unitUsingItem.StartUsingSkip(useItem);
            else if (useItem.AssignedItemData == ItemData.EyeSpider) yield return unitUsingItem.UseEyeSpiderRoutine(useItem);
            else if (useItem.AssignedItemData == ItemData.Pliers) yield return unitUsingItem.UsePliers();
            else if (useItem.AssignedItemData == ItemData.ShockTherapy) yield return unitUsingItem.UseShockTherapy();
            else if (useItem.AssignedItemData == ItemData.Lobotomy) yield return unitUsingItem.UseLobotomy();
            else if (useItem.AssignedItemData == ItemData.PrescribedPill) yield return unitUsingItem.UsePrescribedPill(useItem);
            else if (useItem.AssignedItemData == ItemData.CopyCat)
            {
                // Pool of every item held by the units that GetUnitsExcluding returns, flattened
                // into one list.
                List<Item> itemsToChooseFrom = UnitManager.Instance
                    .GetUnitsExcluding(unitUsingItem, true)
                    .SelectMany(u => u.ItemsInInventory)
                    .ToList();

                // Keeps only items whose data allows copying, so the random pick sees nothing
                // else.
                itemsToChooseFrom.RemoveAll(i => !i.AssignedItemData.canBeCopied);

                // The copy runs on the active round participant's unit, with one item picked at
                // random from the filtered pool.
                yield return RoundManager.ActiveParticipant.AssociatedUnit.CopyItemRoutine(itemsToChooseFrom.ChooseRandom());
            }
            
            // Feedback plays only when the item defines some; the loop then checks each frame
            // until the unit reports it has stopped.
            if (useItem != null && useItem.UseFeedback != null)
            {
                unitUsingItem.PlayItemUseFeedBack(useItem);

                while (unitUsingItem.IsItemUseFeedbackPlaying)
                    yield return null;
            }

            RoundManager.Instance.SetAnimationPlaying(false);

            if (useItem != null)
                useItem.OnFinishedUsingItem();
        }

        // Reached on both the single-step and two-step paths, after everything above has ended.
        unitUsingItem.SetItemUseFinished();
    }

    /// <summary>
    /// Returns true at the first DrugTest found and false for an empty inventory; each Has method
    /// below repeats this scan for its own ItemData value.
    /// </summary>
    public bool HasDrugTest(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.DrugTest)
                return true;
        }

        return false;
    }

    public bool HasHammer(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.Hammer)
                return true;
        }

        return false;
    }

    public bool HasCopyCat(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.CopyCat)
                return true;
        }

        return false;
    }

    public bool HasSkip(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.Skip)
                return true;
        }

        return false;
    }

    public bool HasVaccine(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.Vaccine)
                return true;
        }

        return false;
    }

    public bool HasForceFeed(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.ForceFeed)
                return true;
        }

        return false;
    }

    public bool HasEyeSpider(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.EyeSpider)
                return true;
        }

        return false;
    }

    public bool HasPliers(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.Pliers)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Matches ItemData.SwapItems, the plural form of the method's name.
    /// </summary>
    public bool HasSwapItem(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.SwapItems)
                return true;
        }

        return false;
    }

    public bool HasShockTherapy(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.ShockTherapy)
                return true;
        }

        return false;
    }

    public bool HasCentrifuge(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.Centrifuge)
                return true;
        }

        return false;
    }

    public bool HasDoublePillEffects(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.DoublePillEffects)
                return true;
        }

        return false;
    }

    public bool HasLobotomy(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.Lobotomy)
                return true;
        }

        return false;
    }

    public bool HasHealVaccine(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.HealVaccine)
                return true;
        }

        return false;
    }

    public bool HasPrescribedPill(Unit unit)
    {
        foreach (Item item in unit.ItemsInInventory)
        {
            if (item.AssignedItemData == ItemData.PrescribedPill)
                return true;
        }

        return false;
    }
}
