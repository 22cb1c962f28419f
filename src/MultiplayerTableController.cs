/*
 * Drives the table lights over the network. Each public call sends an RPC to every client,
 * including the caller, and each client updates every light in the serialized array. The unit
 * travels as a network reference, so each client resolves its own instance.
 */
using Framework;
using Unity.Netcode;
using UnityEngine;

public class MultiplayerTableController : NetworkSingletonBehaviour<MultiplayerTableController>
{
    [SerializeField]
    private MultiplayerTableLight[] _multiplayerTableLights;
    
    
    public void SetUnitHighlighted(Unit unit)
    {
        SetUnitHighlightedRPC(unit);
    }

    [Rpc(SendTo.Everyone)]
    private void SetUnitHighlightedRPC(NetworkBehaviourReference unitReference)
    {
        // Ignored unless the NetworkManager exists and is listening.
        if(NetworkManager == null || NetworkManager.IsListening == false) return;

        // A reference that cannot be resolved on this client leaves the lights unchanged.
        if(unitReference.TryGet(out Unit unitToHighlight) == false) return;
        
        foreach (var tableLight in _multiplayerTableLights)
        {
            tableLight.SetUnitHighlighted(unitToHighlight, true);
        }
    }
    
    public void DisableAllLights()
    {
        DisableAllLightsRPC();
    }

    [Rpc(SendTo.Everyone)]
    private void DisableAllLightsRPC()
    {
        if(NetworkManager == null || NetworkManager.IsListening == false) return;

        foreach (var tableLight in _multiplayerTableLights)
        {
            tableLight.SetUnitHighlighted(null, false);
        }
    }
}
