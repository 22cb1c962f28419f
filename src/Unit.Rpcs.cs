using System.Linq;
using Framework;
using UtilityModule;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The item-use RPCs that the other Unit parts call. Each finds its Item in this unit's inventory
/// by the reference's ItemIndex and does the work on every client (or on the owner).
/// </summary>
public partial class Unit : NetworkBehaviour
{
    [Rpc(SendTo.Everyone)]
    private void TryScaleItemRPC(NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (item != null)
        {
            item.ItemMeshParent.localScale = Vector3.one * item.AssignedItemData.scaleWhenInUseAmount;
        }
    }

    /// <summary>
    /// Puts the item on this unit's use position, turns it if its data says so, and lights the
    /// podium. StopUsingItemOnPodiumRPC turns the light off again.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void PlaceItemOnPodiumRPC(NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (item != null)
        {
            item.transform.position = UseItemPosition.position;
            item.transform.rotation = UseItemPosition.rotation;

            if (item.AssignedItemData.rotateItemInUse)
            {
                item.ItemMeshParent.localRotation = Quaternion.Euler(0f, item.AssignedItemData.rotateItemInUseAmount, 0f);
            }

            if (item.AssignedItemData.turnOnPodiumLight && ItemSpotLight != null)
            {
                ItemSpotLight.SetActive(true);
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    private void MovePrescribedPillItemRPC(NetworkItemReference itemReference) => MoveItemTo(itemReference, ItemMachineTransform);

    [Rpc(SendTo.Everyone)]
    private void StartItemUseFeedbackRPC(NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (item != null)
        {
            RoutineUtils.Assign(this, ref _itemUseFeedBackRoutine, ItemUseFeedback(item));
            StartCoroutine(_itemUseFeedBackRoutine);
        }
    }

    [Rpc(SendTo.Everyone)]
    private void PlayItemChosenSoundRPC(NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (item != null && item.ChooseItemSound != null)
        {
            item.ChooseItemSound.Play(item.transform.position);
        }
    }

    [Rpc(SendTo.Owner)]
    private void SetCameraTypeForUnitOwnerRPC(CameraManager.CameraType cameraType, bool lookAtEnemysTray)
    {
        CameraManager.Instance.ChangeCameraType(cameraType, null, lookAtEnemysTray);
    }

    [Rpc(SendTo.Everyone)]
    private void StartVaccineUseRPC(NetworkItemReference itemReference) => MoveItemTo(itemReference, VaccineTransform);

    [Rpc(SendTo.Everyone)]
    private void StartHealVaccineUseRPC(NetworkItemReference itemReference) => MoveItemTo(itemReference, VaccineTransform);

    [Rpc(SendTo.Everyone)]
    private void StartUsingSkipRPC(NetworkItemReference itemReference) => MoveItemTo(itemReference, UseItemPosition);

    /// <summary>
    /// The item in this unit's inventory at the reference's ItemIndex, or null.
    /// </summary>
    private Item InventoryItem(NetworkItemReference itemReference)
    {
        return _itemsInInventory.FirstOrDefault(i => i.ItemIndex == itemReference.ItemIndex);
    }

    /// <summary>
    /// Puts the referenced inventory item where place is.
    /// </summary>
    private void MoveItemTo(NetworkItemReference itemReference, Transform place)
    {
        var item = InventoryItem(itemReference);

        if (item != null)
        {
            item.transform.position = place.position;
            item.transform.rotation = place.rotation;
        }
    }

    [Rpc(SendTo.Everyone)]
    private void DestroyPillWithHammerRPC(NetworkBehaviourReference pillReference, NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (item != null && pillReference.TryGet(out Pill pill))
        {
            StartCoroutine(DestroyPillWithHammerRoutine(pill, item));
        }
    }

    /// <summary>
    /// The routine handles a missing item itself, so only the pill must resolve. The same holds
    /// for ChangePillRPC and DoublePillEffectsRPC.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void IdentifyPillRPC(NetworkBehaviourReference pillReference, NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (pillReference.TryGet(out Pill pill))
        {
            StartCoroutine(IdentifyPillRoutine(pill, item));
        }
    }

    [Rpc(SendTo.Everyone)]
    private void ForceFeedPillRPC(NetworkBehaviourReference pillReference, NetworkItemReference itemReference, NetworkBehaviourReference targetUnitReference)
    {
        var item = InventoryItem(itemReference);

        if (item != null && pillReference.TryGet(out Pill pill) && targetUnitReference.TryGet(out Unit targetUnit))
        {
            StartCoroutine(ForceFeedPillRoutine(pill, item, targetUnit));
        }
    }

    [Rpc(SendTo.Everyone)]
    private void ChangePillRPC(NetworkBehaviourReference pillReference, NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (pillReference.TryGet(out Pill pill))
        {
            StartCoroutine(ChangePillRoutine(pill, item));
        }
    }

    [Rpc(SendTo.Everyone)]
    private void DoublePillEffectsRPC(NetworkBehaviourReference pillReference, NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (pillReference.TryGet(out Pill pill))
        {
            StartCoroutine(DoublePillEffectsRoutine(pill, item));
        }
    }

    [Rpc(SendTo.Everyone)]
    private void UsePrescribedPillRPC(NetworkItemReference itemReference)
    {
        var item = InventoryItem(itemReference);

        if (item != null)
        {
            StartCoroutine(UsePrescribedPillRoutine(item));
        }
    }
}
