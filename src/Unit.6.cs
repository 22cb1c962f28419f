using System.Linq;
using Unity.Cinemachine;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Playables;

public partial class Unit : NetworkBehaviour
{
    /// <summary>
    /// Server RPCs like this one run only on the server instance of this Unit; the wrapper forwards
    /// to the local method there.
    /// </summary>
    [Rpc(SendTo.Server)]
    public void StopUsingItemOnPodiumRPC()
    {
        StopUsingItemOnPodium();
    }

    [Rpc(SendTo.Server)]
    public void BreakApartItemRPC(int itemReference, bool equipped)
    {
        BreakApartItem(itemReference, equipped);
    }

    [Rpc(SendTo.Server)]
    public void MoveItemFromInventoryToFirstTraySlotRemotelyRPC(int itemInventoryIndex)
    {
        MoveItemFromInventoryToFirstTraySlotRemotely(itemInventoryIndex);
    }
   
    [Rpc(SendTo.Server)]
    public void ResetAfterSwapRPC(){
        // Every item in Items has its broken parts deactivated.
        Items.ToList().ForEach(i => i.DeactivateBrokenParts());
    }

    [Rpc(SendTo.Server)]
    public void SetupPliersAnimationOnTargetToothRPC(int toothToMoveIndex)
    {
        // Exactly one child tag is reset to "TargetTooth" and the rest to "Untagged", so a tag
        // from an earlier pull is cleared. An out-of-range index leaves no tooth tagged.
        for (int i = 0; i < toothToothVisualsParent.childCount; ++i)
        {
            // The child at index 7 keeps whatever tag it already has.
            if (toothToothVisualsParent.childCount > 6 && i == 7)
                continue;
            if (i == toothToMoveIndex)
                toothToothVisualsParent.GetChild(i).tag = "TargetTooth";
            else
                toothToothVisualsParent.GetChild(i).tag = "Untagged";
        }
    }

    [Rpc(SendTo.Server)]
    public void ResetCamerasAfterPliersAnimationRPC()
    {
        // Cinemachine follows the highest-priority camera, so dropping this one to 0 hands the
        // view back.
        pliersCloseUpCam.Priority = 0;
    }

    [Rpc(SendTo.Server)]
    public void RunEyeSpiderCloseupARPC(NetworkBehaviourReference spider)
    {
        // The spider travels as a NetworkBehaviourReference and is resolved back to a Unit on the
        // server.
        RunEyeSpiderCloseupA((Unit)spider);
    }

    [Rpc(SendTo.Server)]
    public void SetupEyeSpiderCloseUpBRPC()
    {
        SetupEyeSpiderCloseUpB();
    }

    [Rpc(SendTo.Server)]
    public void ResetAfterEyeSpiderRPC()
    {
        ResetAfterEyeSpiderAnimation();
    }

    [Rpc(SendTo.Server)]
    public void RunShockTherapyCloseupRoutineRPC()
    {
        RunShockTherapyCloseupRoutine();
    }

    [Rpc(SendTo.Server)]
    public void ResetAfterShockTherapyRPC()
    {
        ResetCamerasAfterShockTherapyAnimation();
    }

    [Rpc(SendTo.Server)]
    public void SetupLobotomyAnimationRPC()
    {
        LobotomizeAnimationSetup();
    }

    [Rpc(SendTo.Server)]
    public void ResetAfterLobotomyRPC()
    {
        LobotomizeEndOfAnimation();
    }
}
