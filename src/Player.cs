/*
 * Keeps a static list of every networked player object spawned on this client and remembers which
 * one this client owns. When the owning client's player spawns, it copies its name, session ID and
 * player index from NetworkGameState into owner-writable NetworkVariables, and Netcode syncs these
 * to the other clients. Static lookups and the round-participant members read this shared state,
 * so they only hold once OnNetworkSpawn has run for the player concerned.
 */
using System.Collections.Generic;
using Framework;
using Unity.Cinemachine;
using Unity.Collections;
using Unity.Services.Multiplayer;
using UnityEngine;
using Unity.Netcode;
using MoreMountains.Feedbacks;
using UnityEngine.Rendering;
using System.Linq;
using SoundManager;
using UnityEngine.AI;
using UnityEngine.Serialization;

public class Player : NetworkBehaviour, IRoundParticipant
{
    // --- Singleton Access ---
    
    private static Player _localPlayer;
    /// <summary>
    /// Only OnNetworkSpawn adds to this list and only OnNetworkDespawn removes from it, so it holds
    /// the currently spawned players in spawn order.
    /// </summary>
    private static List<Player> _allPlayers;
    /// <summary>
    /// These accessors read _localPlayer directly. Before the local player spawns, Position and
    /// LocalClientID dereference null.
    /// </summary>
    public static Vector3 Position => _localPlayer.transform.position;
    public static Player LocalPlayer => _localPlayer;
    public static ulong LocalClientID => _localPlayer.OwnerClientId;
    public static List<Player> AllPlayers => _allPlayers;
    public static int PlayerCount => _allPlayers.Count;
    
    // --- NetworkVariables ---
    
    private NetworkVariable<FixedString64Bytes> _playerName = new(
        writePerm: NetworkVariableWritePermission.Owner 
    ); 
    [field:SerializeField]
    public string PlayerName => _playerName.Value.ToString();
    private NetworkVariable<FixedString64Bytes> _playerID = new(
        writePerm: NetworkVariableWritePermission.Owner 
    ); 
    [field:SerializeField]
    public string PlayerId => _playerID.Value.ToString();
    /// <summary>
    /// Stays at -1 until the owner writes it in SetAsLocalPlayer. That method falls back to 0 when
    /// there is no session manager or no local session player.
    /// </summary>
    private NetworkVariable<int> _playerIndex = new(
        -1,
        writePerm: NetworkVariableWritePermission.Owner 
    ); 
    [field:SerializeField]
    public int PlayerIndex => _playerIndex.Value;
    
    // --- IRoundParticipant Implementation ---
    
    public IReadOnlyPlayer AssociatedSessionPlayer => NetworkGameState.SessionManager.CurrentSession.Players.FirstOrDefault(p => p.Id == _playerID.Value.ToString());
    public bool IsAI => false;
    public bool IsLocalParticipant => AssociatedPlayer == LocalPlayer;
    public Player AssociatedPlayer => this;

    public bool ShouldSkipNextTurn { get; set; }
    [field: SerializeField]
    public Unit AssociatedUnit { get; set; }
    public bool IsAlive => AssociatedUnit?.IsAlive ?? false;
    
    /// <summary>
    /// Runs at the start of play, before the first scene loads. It clears the static registry and
    /// the local reference so that entries from an earlier play session don't carry over.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Init()
    {
        _localPlayer = null;
        _allPlayers = new List<Player>();
    }

    /// <summary>
    /// Does a linear scan by owning client ID. Returns null when no spawned player has that ID.
    /// </summary>
    public static Player Get(ulong clientID)
    {
        for (int i = 0; i < _allPlayers.Count; i++)
        {
            if (_allPlayers[i].OwnerClientId == clientID)
            {
                return _allPlayers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Must run on the owning client, because all three NetworkVariables allow only owner writes.
    /// OnNetworkSpawn calls it only when IsLocalPlayer is true.
    /// </summary>
    public void SetAsLocalPlayer()
    {
        _localPlayer = this;
        _playerName.Value = NetworkGameState.LocalPlayerName;
        _playerID.Value = NetworkGameState.SessionManager?.LocalPlayer?.Id ?? "NotOnline";
        _playerIndex.Value = NetworkGameState.SessionManager?.LocalPlayer?.GetProperty<int>(PlayerPropertyType.PlayerIndex) ?? 0;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        _allPlayers.Add(this);
        if (IsLocalPlayer)
        {
            SetAsLocalPlayer();
            name = "Player " + NetworkObject.OwnerClientId + " - LOCAL";
        }
        else
        {
            name = "Player " + NetworkObject.OwnerClientId;
        }
        Debug.Log("[PLAYER] - Player " + name + " spawned");
        
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        _allPlayers.Remove(this);
    }

    private void LateUpdate()
    {
    }

    

}
