/*
 * Keeps each unit's inventory and option tray in sync over the network. The owner writes
 * NetworkItemReference entries (GUID, slot index, lives) into the synced inventory and tray
 * reference lists. The change handlers then rebuild the local Item objects slot by slot, finding
 * each ItemData by GUID in ItemManager's available items. Tray picks and the swap and copy
 * coroutines change items only through those setters, so what players see follows the synced
 * references. Owner-targeted RPCs let one unit ask another unit's owner to edit that unit's slots.
 * The long coroutines set RoundManager's animation flag around timed steps that change cameras,
 * trays and slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Framework;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using UnityEngine.UI;
using Unity.Collections;

public partial class Unit : NetworkBehaviour
{
    /// <summary>
    /// Order of registration defines slot indices: the n-th registered slot is the one that index n
    /// reaches through _inventorySlots in the lookup and the inventory change handler.
    /// </summary>
    public void RegisterInventorySlot(InventorySlot inventorySlot)
    {
        _inventorySlots.Add(inventorySlot);
    }

    /// <summary>
    /// Scans the registered slots in order and returns the first with no AssignedItem, or -1 when
    /// all are filled or none are registered. For example, with slots 0 and 1 filled and 2 empty it
    /// returns 2.
    /// </summary>
    public int GetFirstEmptyInventoryIndex()
    {
        for (int i = 0; i < _inventorySlots.Count; i++)
        {
            if (_inventorySlots[i].AssignedItem == null)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// An index outside 0 to INVENTORYSLOTCOUNT-1 is ignored without error. A null item writes a
    /// default reference, which clears the slot, and the lives argument is then unused.
    /// </summary>
    public void SetItemInventorySlot(ItemData itemToSet, int index, int itemLives)
    {
        if (index > -1 && index < INVENTORYSLOTCOUNT)
        {
            InventoryItemReferences[index] =
                itemToSet != null ? new NetworkItemReference(itemToSet.GUID, index, itemLives) : default;
        }
    }

    /// <summary>
    /// Same rules as the inventory setter, bounded by ITEMOPTIONSLOTCOUNT instead.
    /// </summary>
    public void SetItemOptionTraySlot(ItemData itemToSet, int index, int itemLives)
    {
        if (index > -1 && index < ITEMOPTIONSLOTCOUNT)
        {
            ItemOptionReferences[index] =
                itemToSet != null ? new NetworkItemReference(itemToSet.GUID, index, itemLives) : default;
        }
    }

    /// <summary>
    /// Reconciles the local tray Item objects with the synced references one slot at a time. If a
    /// slot has no local item but has data, an item is created. If the local item's data differs or
    /// the slot has emptied, the item is destroyed and recreated when there is data. If the data is
    /// the same but the lives differ, only the lives are updated.
    /// </summary>
    private void OnItemOptionGUIDListChanged()
    {
        for (int i = 0; i < ITEMOPTIONSLOTCOUNT; i++)
        {
            // When no available item carries the slot's GUID, itemData is null and the slot is
            // treated as empty.
            ItemData itemData = ItemManager.Instance.AvailableItems.FirstOrDefault(item =>
                item.GUID == ItemOptionReferences[i].ItemGUID.ToString());

            Item itemOpt = _itemsOptions.FirstOrDefault(item => item.ItemIndex == i);

            if (itemOpt == null)
            {
                //No currently assigned item for local item list
                if (itemData != null)
                {
                    //create a new item for it
                    CreateItemOptionAtIndex(itemData, i, ItemOptionReferences[i].ItemLives);
                }
            }
            else
            {
                //There is currently an assigned item for local list..
                if (itemData == null || itemOpt.AssignedItemData != itemData)
                {
                    //..however it dosen't match the new item of the same inventory index
                    _itemsOptions.Remove(itemOpt);

                    // Taking it out of _itemsOptions before destroying keeps the list from holding
                    // a destroyed object that later lookups by ItemIndex would return.
                    Destroy(itemOpt.gameObject); //remove it

                    //add the new item (if not null)
                    if (itemData != null)
                    {
                        CreateItemOptionAtIndex(itemData, i, ItemOptionReferences[i].ItemLives);
                    }
                }
                else if (itemData == itemOpt.AssignedItemData &&
                         itemOpt.ItemLives != ItemOptionReferences[i].ItemLives)
                {
                    itemOpt.SetLives(ItemOptionReferences[i].ItemLives);
                }
            }
        }
    }


    private void CreateItemOptionAtIndex(ItemData itemData, int atIndex, int itemLives)
    {
        // Instantiating with a parent treats the prefab's position as local to the anchor, so the
        // position is set below to put the item exactly on the anchor.
        Item item = Instantiate(itemData.itemObject, _itemOptionTransforms[atIndex]);
        // The index given here becomes the item's ItemIndex, which the change handlers and RPCs
        // use to match local items to slots.
        item.SetUpUnit(this, atIndex);
        item.SetLives(itemLives);

        item.transform.position = _itemOptionTransforms[atIndex].position;
        _itemsOptions.Add(item);
    }

    /// <summary>
    /// Same reconciliation for the inventory, except that items are also detached from their slot.
    /// There is no lives-only branch, so an item whose data still matches keeps its local lives
    /// even if the reference's lives changed.
    /// </summary>
    private void OnInventoryItemGUIDListChanged()
    {
        for (int i = 0; i < INVENTORYSLOTCOUNT; i++)
        {
            ItemData itemData = ItemManager.Instance.AvailableItems.FirstOrDefault(item =>
                item.GUID == InventoryItemReferences[i].ItemGUID.ToString());

            Item itemInInv = _itemsInInventory.FirstOrDefault(item => item.ItemIndex == i);

            if (itemInInv == null)
            {
                //No currently assigned item for local inventory list
                if (itemData != null)
                {
                    //create a new item for it
                    CreateInventoryItemAtIndex(itemData, i, InventoryItemReferences[i].ItemLives);
                }
            }
            else
            {
                //There is currently an assigned item for local inventory list..
                if (itemData == null || itemInInv.AssignedItemData != itemData)
                {
                    //..however it dosen't match the new item of the same inventory index
                    _itemsInInventory.Remove(itemInInv);
                    // Detaches the item from the slot at the same index before it is destroyed.
                    _inventorySlots[i].RemoveItem(itemInInv);

                    Destroy(itemInInv.gameObject); //remove it

                    //add the new item (if not null)
                    if (itemData != null)
                    {
                        CreateInventoryItemAtIndex(itemData, i, InventoryItemReferences[i].ItemLives);
                    }
                }
            }
        }
    }

    private void CreateInventoryItemAtIndex(ItemData itemData, int atIndex, int itemLives)
    {
        // No parent or position is set here, unlike tray items; the item is handed straight to its
        // slot.
        Item item = Instantiate(itemData.itemObject);
        item.SetUpUnit(this, atIndex);
        item.SetLives(itemLives);

        _itemsInInventory.Add(item);
        _inventorySlots[atIndex].AssignItem(item); //assign item to an inventory slot
    }

    /// <summary>
    /// Clears the slot only when the synced reference at the item's index still holds this item's
    /// GUID, so a stale Item whose slot was reassigned cannot clear the new occupant.
    /// </summary>
    public void TryRemoveSpecificItemFromInventory(Item chosenItem)
    {
        if (chosenItem != null)
        {
            var itemRef = InventoryItemReferences[chosenItem.ItemIndex];
            if (itemRef.ItemGUID.Value == chosenItem.AssignedItemData.GUID)
            {
                SetItemInventorySlot(null, chosenItem.ItemIndex, chosenItem.ItemLives);
            }
        }
    }

    /// <summary>
    /// Handles a pick from the tray. It clears the item's tray slot and copies the item into the
    /// first empty inventory slot if there is space. It then counts the pick and closes the tray
    /// after the second pick or once the inventory is full. Trace: with _numberOfItemsChosen at 0
    /// and room left, the first pick raises it to 1 and the tray stays open; the second pick raises
    /// it to 2 and sets destroyTray.
    /// </summary>
    public void AddItemFromOptionTray(Item chosenItem)
    {
        // Space is measured by the number of local Item objects, not by the synced references.
        var hasInventorySpace = _itemsInInventory.Count < INVENTORYSLOTCOUNT;
        var destroyTray = !hasInventorySpace;
        if (chosenItem.ItemIndex >= 0)
        {
            SetItemOptionTraySlot(null, chosenItem.ItemIndex, chosenItem.ItemLives);
        }

        if (hasInventorySpace)
        {
            var firstEmptyIndex = GetFirstEmptyInventoryIndex();
            if (firstEmptyIndex >= 0)
            {
                //add it
                SetItemInventorySlot(chosenItem.AssignedItemData, firstEmptyIndex, chosenItem.ItemLives);
            }

            _numberOfItemsChosen.Value++;
            _trayMaterialIndex.Value--;

            hasInventorySpace = _itemsInInventory.Count < INVENTORYSLOTCOUNT; //if inventory full, then, break
        }

        //No more than 2 items can be added from the tray and if inventory is full then break
        if (_numberOfItemsChosen.Value >= 2 || !hasInventorySpace)
        {
            destroyTray = true;
        }

        if (destroyTray)
        {
            // Marked as chosen before the coroutine that closes the tray and destroys the options
            // starts.
            _itemsHaveBeenChosen.Value = true;
            StartCoroutine(CloseTrayAndDestroyItemOptionsAfterDelay());

            //for the unit that chose the item
            _rerollItemTrayButton.SetRerollActive(false);
        }
    }


    /// <summary>
    /// Runs on this unit's owner, so another unit can have it write this unit's references. The
    /// GUID is resolved through ItemData.AllItemDatas; an unmatched GUID yields null, which clears
    /// the slot.
    /// </summary>
    [Rpc(SendTo.Owner)]
    private void SetItemInventorySlotRemotelyRPC(int inventoryIndex, FixedString64Bytes itemGuid, int itemLives)
    {
        var itemData = ItemData.AllItemDatas.FirstOrDefault(i => i.GUID == itemGuid.Value);
        SetItemInventorySlot(itemData, inventoryIndex, itemLives);
    }

    [Rpc(SendTo.Owner)]
    private void SetItemTraySlotRemotelyRPC(int trayIndex, FixedString64Bytes itemGuid, int itemLives)
    {
        var itemData = ItemData.AllItemDatas.FirstOrDefault(i => i.GUID == itemGuid.Value);
        SetItemOptionTraySlot(itemData, trayIndex, itemLives);
    }


    /// <summary>
    /// Passing null only clears _currentlyUsingItem. For an item, each ItemData flag that holds
    /// fires its own presentation RPC, so a single item can trigger several of them.
    /// </summary>
    public void SetCurrentlyUsingItem(Item item)
    {
        _currentlyUsingItem = item;
        if (item != null)
        {
            // The reference is read from this unit's inventory at the item's index, so the item
            // must be one of this unit's inventory items.
            var itemRef = InventoryItemReferences[item.ItemIndex];

            if (item.AssignedItemData.scaleWhenInUse)
            {
                TryScaleItemRPC(itemRef);
            }

            if (item.AssignedItemData.isTwoStepItem || item.AssignedItemData.needsToChooseTargetUnit)
            {
                PlaceItemOnPodiumRPC(itemRef);
            }

            if (item.AssignedItemData.isTwoStepItem && item.AssignedItemData == ItemData.CopyCat)
            {
                SetTrayOpen(true);
            }

            if (item.AssignedItemData == ItemData.PrescribedPill)
            {
                MovePrescribedPillItemRPC(itemRef);
            }
        }
    }

    public void PlayItemUseFeedBack(Item item)
    {
        StartItemUseFeedbackRPC(InventoryItemReferences[item.ItemIndex]);
    }

    /// <summary>
    /// Switches head IK to the item's mode and raises IsItemUseFeedbackPlaying. It then polls each
    /// frame until the feedback stops, and restores LerpFollowCursor afterwards.
    /// </summary>
    private IEnumerator ItemUseFeedback(Item item)
    {
        Debug.Log($"[UNIT] - {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"} - Item {item.name} feedback started");

        IK.SetHeadIKUpdateMode(item.AssignedItemData.headIKModeDuringUse);
        IsItemUseFeedbackPlaying = true;
        item.UseFeedback.PlayFeedbacks();
        while (item.UseFeedback.IsPlaying)
        {
            yield return null;
        }

        IsItemUseFeedbackPlaying = false;
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        Debug.Log($"[UNIT] - {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"} - Item {item.name} feedback ended");
    }
    
    /// <summary>
    /// Applies the same scaleWhenInUse check as SetCurrentlyUsingItem without the other use
    /// effects.
    /// </summary>
    public void TryScaleItem(Item useItem)
    {
        if (useItem.AssignedItemData.scaleWhenInUse)
        {
            TryScaleItemRPC(InventoryItemReferences[useItem.ItemIndex]);
        }
    }

    public void SetItemUseFinished()
    {
        StopUsingItemOnPodiumRPC();
    }

    /// <summary>
    /// Runs on every client; the spotlight is hidden only where one is assigned.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void StopUsingItemOnPodiumRPC()
    {
        if (ItemSpotLight != null)
        {
            ItemSpotLight.SetActive(false);
        }
    }

    /// <summary>
    /// Runs on every client so the break plays everywhere. It finds the item by index in the tray
    /// or inventory list, does nothing when there is no item or no BreakableProp in its children,
    /// and leaves the references unchanged.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    public void BreakApartItemRPC(int itemIndex, bool onItemTray)
    {
        Item item = null;
        if (onItemTray)
        {
            item = _itemsOptions.FirstOrDefault(i => i.ItemIndex == itemIndex);
        }
        else
        {
            item = _itemsInInventory.FirstOrDefault(i => i.ItemIndex == itemIndex);
        }

        if (item != null)
        {
            var breakableProp = item.GetComponentInChildren<BreakableProp>();
            if (breakableProp != null)
            {
                breakableProp.Break();
            }
        }
    }


    public void SwapWithItem(Item chosenItem)
    {
        StartCoroutine(SwapWithItemRoutine(chosenItem));
    }

    /// <summary>
    /// Exchanges my used item with the target's chosen item through both trays. The target receives
    /// my item with one life fewer, or zero with the DestroySwap passive, and the item breaks if it
    /// reaches zero. Example: my item with 2 lives returns to the target's inventory with 1; with 1
    /// life it breaks and the target's original slot stays empty.
    /// </summary>
    public IEnumerator SwapWithItemRoutine(Item chosenItem)
    {
        Debug.Log($"[UNIT] - {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"} - Item swap with {chosenItem.AssignedUnit.AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}'s {chosenItem.name} started");

        CurrentUnitTarget = chosenItem.AssignedUnit;

        CurrentUnitTarget.PlayItemChosenSoundRPC(CurrentUnitTarget.InventoryItemReferences[chosenItem.ItemIndex]);

        RoundManager.Instance.SetAnimationPlaying(true);

        // Data, index and lives are copied up front because clearing a slot leads the change
        // handlers to destroy the Item objects these fields come from.
        var SwapTargetItem = chosenItem.AssignedItemData;
        var SwapTargetIndex = chosenItem.ItemIndex;
        var SwapTargetLives = chosenItem.ItemLives;


        var MySwapItem = _currentlyUsingItem.AssignedItemData;
        var MySwapItemIndex = _currentlyUsingItem.ItemIndex;
        var MySwapItemLives = _currentlyUsingItem.ItemLives;


        //switch casams
        SetCameraTypeForUnitOwnerRPC(CameraManager.CameraType.ItemView, true);
        CurrentUnitTarget.SetCameraTypeForUnitOwnerRPC(CameraManager.CameraType.ItemView, true);

        //N.B. Hacker casam
        foreach (var unit in UnitManager.Instance.AllUnits)
        {
            if (unit != this && unit != CurrentUnitTarget)
            {
                // During the reveal, every other unit's owner points its enemy view at the target;
                // later steps point it at this unit and finally turn it off.
                unit.SetEnemyViewTargetForUnitOwnerRpc(CurrentUnitTarget, true);
            }
        }

        CurrentUnitTarget.SetTrayOpenRemotelyRPC(true);

        yield return new WaitForSeconds(0.75f);

        //switch the items
        SetItemInventorySlot(null, MySwapItemIndex, MySwapItemLives);
        // My item goes to my tray slot 0 while the owner RPC moves the target's chosen item into
        // its own tray slot 0.
        SetItemOptionTraySlot(MySwapItem, 0, MySwapItemLives);

        CurrentUnitTarget.MoveItemFromInventoryToFirstTraySlotRemotelyRPC(SwapTargetIndex);

        yield return new WaitForSeconds(0.25f);

        //close their tray
        CurrentUnitTarget.SetTrayOpenRemotelyRPC(false);
        SetTrayOpen(false);

        yield return new WaitForSeconds(0.75f);

        //switch casams
        foreach (var unit in UnitManager.Instance.AllUnits)
        {
            if (unit != this && unit != CurrentUnitTarget)
            {
                unit.SetEnemyViewTargetForUnitOwnerRpc(this, true);
            }
        }

        _trayMaterialIndex.Value = 1; //swap tray

        // The items cross over: my tray now shows the target's item, and the target's tray shows
        // mine with its original lives.
        SetItemOptionTraySlot(SwapTargetItem, 0, SwapTargetLives);

        CurrentUnitTarget.SetItemTraySlotRemotelyRPC(0, MySwapItem.GUID, MySwapItemLives);

        CurrentUnitTarget.SetTrayOpenRemotelyRPC(true);
        SetTrayOpen(true);

        yield return new WaitForSeconds(1.25f);

        var newLives = MySwapItemLives - 1;
        
        if (AssignedUnitPassives.HasSpecificPassive(PassiveData.DestroySwap_OnItemUse))
        {
            newLives = 0;
        }
        
        // Rewriting the same tray slot with the reduced lives keeps the same data, so the target's
        // tray handler only updates the lives shown.
        CurrentUnitTarget.SetItemTraySlotRemotelyRPC(0, MySwapItem.GUID, newLives);

        yield return new WaitForSeconds(0.25f);

        //if item swapped is out of lives.. break it
        if (newLives <= 0)
        {
            // Breaks whatever sits in the target's tray slot 0, which is my item at zero lives.
            CurrentUnitTarget.BreakApartItemRPC(0, true);
            yield return new WaitForSeconds(1.25f);
        }

        _trayMaterialIndex.Value = 0; //reset tray to normals

        // Clears my tray slot, whose lives argument is unused when the item is null.
        SetItemOptionTraySlot(null, 0, 0);

        // The target's item takes the inventory index my used item had, with the lives it had.
        SetItemInventorySlot(SwapTargetItem, MySwapItemIndex, SwapTargetLives);

        //restore the other unit
        if (newLives > 0)
        {
            // Only an item with lives left goes back into the target's inventory, at the index its
            // own chosen item had.
            CurrentUnitTarget.SetItemInventorySlotRemotelyRPC(SwapTargetIndex, MySwapItem.GUID, newLives);
        }

        CurrentUnitTarget.SetItemTraySlotRemotelyRPC(0, new FixedString64Bytes(), 0);

        yield return new WaitForSeconds(0.25f);

        //switch casams
        foreach (var unit in UnitManager.Instance.AllUnits)
        {
            if (unit != this && unit != CurrentUnitTarget)
            {
                unit.SetEnemyViewTargetForUnitOwnerRpc(this, false); //switch back default

            }
        }

        CurrentUnitTarget.SetTrayOpenRemotelyRPC(false);
        SetTrayOpen(false);

        if (_currentlyUsingItem != null)
        {
            _currentlyUsingItem.OnFinishedUsingItem();
        }

        yield return new WaitForSeconds(1.0f);

        //Tray Reset and cameras for either unit
        ResetAfterSwapRPC();

        RoundManager.Instance.SetAnimationPlaying(false);
    }

    /// <summary>
    /// On the owner, moves the local item at that inventory index to tray slot 0 with the same data
    /// and lives. It does nothing if no local item has that index.
    /// </summary>
    [Rpc(SendTo.Owner)]
    private void MoveItemFromInventoryToFirstTraySlotRemotelyRPC(int inventoryIndex)
    {
        var item = _itemsInInventory.FirstOrDefault(i => i.ItemIndex == inventoryIndex);

        if (item != null)
        {
            var itemData = item.AssignedItemData;
            var itemLives = item.ItemLives;

            SetItemInventorySlot(null, inventoryIndex, 0);
            SetItemOptionTraySlot(itemData, 0, itemLives);
        }
    }


    /// <summary>
    /// Each client returns to table view for its local participant's unit and to enemy view
    /// otherwise.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void ResetAfterSwapRPC()
    {
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView, null, false);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView, null, false);
        }
    }

    /// <summary>
    /// Copies the chosen item: removes my used item, fills tray slots 0 and 1 with the chosen
    /// item's data and lives, and after a pause moves each copy into the first empty inventory
    /// slot. A copy moves only while a free index is found.
    /// </summary>
    public IEnumerator CopyItemRoutine(Item chosenItem)
    {
        Debug.Log($"[UNIT] - {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"} - Item duplication of {chosenItem.AssignedUnit.AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}'s {chosenItem.name} started");

        RoundManager.Instance.SetAnimationPlaying(true);

        SetTargetUnit(chosenItem.AssignedUnit);

        // The camera is changed directly on the machine running this coroutine, not through an
        // RPC.
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.ItemView, null, false);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView,
                AssociatedRoundParticipant.AssociatedUnit, false);
        }

        // Tray material 2 is used for the copy and reset to 0 at the end.
        _trayMaterialIndex.Value = 2;

        var copiedItemData = chosenItem.AssignedItemData;
        var copiedItemLives = chosenItem.ItemLives;

        //remove the item
        SetItemInventorySlot(null, _currentlyUsingItem.ItemIndex, copiedItemLives);

        //create copies in tray
        int NumberOfCopiesToReceive = 2;

        // Writes tray slots 0 and 1; if ITEMOPTIONSLOTCOUNT is below 2, the bounds check drops the
        // second write.
        for (int i = 0; i < NumberOfCopiesToReceive; i++)
        {
            //add it
            SetItemOptionTraySlot(copiedItemData, i, copiedItemLives);
        }


        SetTrayOpen(true);

        yield return new WaitForSeconds(1.75f);

        for (int i = 0; i < NumberOfCopiesToReceive; i++)
        {
            var firstFreeIndex = GetFirstEmptyInventoryIndex();
            if (firstFreeIndex >= 0)
            {
                //add it
                SetItemOptionTraySlot(null, i, copiedItemLives);
                SetItemInventorySlot(copiedItemData, firstFreeIndex, copiedItemLives);
            }
        }

        SetTrayOpen(false);

        _trayMaterialIndex.Value = 0;

        if (_currentlyUsingItem != null)
        {
            _currentlyUsingItem.OnFinishedUsingItem();
        }

        yield return new WaitForSeconds(1f);

        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView, null, false);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView, AssociatedRoundParticipant.AssociatedUnit, false);
        }

        RoundManager.Instance.SetAnimationPlaying(false);
    }

    /// <summary>
    /// Pulls a random visible tooth from the current target. Then it lowers the target's tolerance
    /// by 1, or by 2 with the pliers passive, and waits for the target's tolerance and health
    /// updates before resetting cameras.
    /// </summary>
    public IEnumerator UsePliers()
    {
        RoundManager.Instance.SetAnimationPlaying(true);

        int teethIndex = -1;
        var visibleTeeth = CurrentUnitTarget.CharacterMorphs.Teeth.Where(t => t.IsVisible).ToList();
        if (visibleTeeth.Count > 0)
        {
            var tooth_RandomVisible = visibleTeeth.ChooseRandom();
            // The index refers to the full Teeth list, not the filtered one, so the target
            // resolves the same tooth; it stays -1 when no tooth is visible.
            teethIndex = CurrentUnitTarget.CharacterMorphs.Teeth.IndexOf(tooth_RandomVisible);
        }

        // The flag is set before the RPC, ahead of the wait that follows.
        _isWaitingForAllClientsToBeReadyForNextState = true;
        CurrentUnitTarget.SetupPliersAnimationOnTargetToothRPC(teethIndex);

        yield return WaitForAllClientsToBeReadyForNextState();

        yield return new WaitForSeconds(0.5f);

        int toleranceInfluenceValue = -1;
        if (AssignedUnitPassives.HasSpecificPassive(PassiveData.DoubleDMGPliers_OnItemUse))
        {
            toleranceInfluenceValue = -2;
        }

        CurrentUnitTarget.InfluenceTolerance(toleranceInfluenceValue, false); //animation does the actual damage as it is an animation event


        // Polls each frame until the target finishes both tolerance and health updates.
        while (CurrentUnitTarget.ToleranceIsUpdating || CurrentUnitTarget.HealthIsUpdating)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1.0f);

        ResetCamerasAfterPliersAnimationRPC();


        RoundManager.Instance.SetAnimationPlaying(false);
    }
}
