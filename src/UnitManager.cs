using System.Collections.Generic;
using System.Linq;
using Framework;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Owns the scene's units, matches them to round participants and removes the unmatched ones.
/// </summary>
public class UnitManager : SingletonBehaviour<UnitManager>
{
    private List<Unit> _allUnits;

    public List<Unit> AllUnits
    {
        get
        {
            if (_allUnits == null)
            {
                // The list is built once on first access and includes inactive units, ordered by
                // UnitIndex. It is never rebuilt, so units created later are not listed.
                _allUnits = FindObjectsByType<Unit>(FindObjectsInactive.Include, FindObjectsSortMode.None).OrderBy(u => u.UnitIndex).ToList();
            }
            return _allUnits;
        }
    }

    public bool AnyoneIsChoosingEnemy()
    {
        return AllUnits.Any(u => u.IsChoosingEnemy);
    }
    
    public List<Unit> GetUnitsExcluding(Unit excludedUnit, bool mustBeAlive = true)
    {
        return AllUnits.Where(u => u != excludedUnit && (!mustBeAlive || u.IsAlive)).ToList();
    }

    public void AssignUnitsFromRoundParticipants(List<IRoundParticipant> participants)
    {
        // This copy lets assigned units be removed without altering AllUnits mid-loop.
        List<Unit> unassignedUnits = AllUnits.ToList();

        Debug.Log($"[UNITMANAGER] - Assigning {AllUnits.Count} Units to {participants.Count} Participants");
        
        for (int i = 0; i < participants.Count; i++)
        {
            // Participant i gets the unit whose UnitIndex is i. If none exists, that participant
            // gets no unit.
            Unit unit = unassignedUnits.FirstOrDefault(u => u.UnitIndex == i);
            if (unit != null)
            {
                unit.AssignAssociatedRoundParticipant(participants[i]);
                unassignedUnits.Remove(unit);

                // NOTE: Right now I'm manually spawning each unit from host, as well as
                // setting their ownership to the appropriate player so that they are able to control
                // the pose of their own units. An issue that will arise when we get into replays is
                // this process will by default destroy player ownership from the host, which is not
                // what we want for replays. An approach that we'll likely need to take is sending this
                // information upon host spawn scene change from the GameState, so that persistence from
                // previoys data can be destroyed in weird circumstances like this one.
                if (NetworkManager.Singleton.IsHost && participants[i].AssociatedPlayer != null)
                {
                    if (!unit.NetworkObject.IsSpawned)
                    {
                        unit.NetworkObject.Spawn(true);
                    }
                    // Ownership lets that player's client write the owner-only IK weights in
                    // UnitIK.
                    unit.NetworkObject.ChangeOwnership(unit.AssociatedRoundParticipant.AssociatedPlayer.OwnerClientId);
                }
                
                Debug.Log($"[UNITMANAGER] - Assigned Unit {unit.name} to Participant {participants[i].AssociatedPlayer?.PlayerIndex} \"{participants[i].AssociatedPlayer?.PlayerName ?? "AI"}\"");
            }
        }

        foreach (Unit unit in unassignedUnits)
        {
            if (AllUnits.Contains(unit))
            {
                AllUnits.Remove(unit);
            }
            
            // NOTE: As the NetworkObject has now been destroyed, but won't by default
            // notify clients, we're calling despawn on the server host so that clients will
            // also handle the destroy.
            if (NetworkManager.Singleton.IsServer && unit.NetworkObject.IsSpawned)
            {
                // Despawning first makes clients remove the object as well. Destroy alone would
                // only remove it locally.
                unit.NetworkObject.Despawn(true);
            }
            Destroy(unit.gameObject);
        }

        // Each assigned unit targets the first other remaining unit in UnitIndex order. With two
        // units they target each other, and a lone unit gets no target.
        foreach (Unit unit in AllUnits)
        {
            if (unit.AssociatedRoundParticipant != null)
            {
                Unit otherUnit = AllUnits.FirstOrDefault(u => u != unit);
                if (otherUnit != null)
                {
                    unit.SetTargetUnit(otherUnit);
                }
            }
        }
    }
}
