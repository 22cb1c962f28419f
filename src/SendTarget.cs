/*
 * Static shortcuts that build an RpcParams whose Send.Target is one of NetworkManager.Singleton's
 * RpcTarget objects, ready to pass as an RPC's parameters. Every property and method goes through
 * GetParams, so each access creates a fresh RpcParams and needs a live NetworkManager. The
 * Player-based overloads turn Player objects into their OwnerClientId values before building the
 * target.
 */
using System.Collections.Generic;
using Unity.Netcode;

// This class is simply for shortcutting typing of RPCParams
// It must be named SendTarget, otherwise RPCParams > Send property won't work correctly by itself
public static class SendTarget
{
    // Owner specific
    public static RpcParams Owner { get => GetParams(NetworkManager.Singleton.RpcTarget.Owner); }
    public static RpcParams NotOwner { get => GetParams(NetworkManager.Singleton.RpcTarget.NotOwner); }

    // Server specific
    public static RpcParams Server { get => GetParams(NetworkManager.Singleton.RpcTarget.Server); }
    public static RpcParams NotServer { get => GetParams(NetworkManager.Singleton.RpcTarget.NotServer); }

    // Sender specific
    public static RpcParams Me { get => GetParams(NetworkManager.Singleton.RpcTarget.Me); }
    public static RpcParams NotMe { get => GetParams(NetworkManager.Singleton.RpcTarget.NotMe); }

    // General targets
    public static RpcParams Everyone { get => GetParams(NetworkManager.Singleton.RpcTarget.Everyone); }
    public static RpcParams ClientsAndHost { get => GetParams(NetworkManager.Singleton.RpcTarget.ClientsAndHost); }
    public static RpcParams Authority { get => GetParams(NetworkManager.Singleton.RpcTarget.Authority); }
    public static RpcParams NotAuthority { get => GetParams(NetworkManager.Singleton.RpcTarget.NotAuthority); }

    // Legacy: Mimics Photon naming for backwards compatiblity
    public static RpcParams LocalPlayer { get => GetParams(NetworkManager.Singleton.RpcTarget.Me); }
    /// <summary>
    /// Temp targets are shared and overwritten by the next Temp request, so use these params for
    /// the immediate RPC call and don't store them.
    /// </summary>
    public static RpcParams Player(Player player) => GetParams(NetworkManager.Singleton.RpcTarget.Single(player.OwnerClientId, RpcTargetUse.Temp));
    public static RpcParams Player(ulong clientID) => GetParams(NetworkManager.Singleton.RpcTarget.Single(clientID, RpcTargetUse.Temp));
    public static RpcParams Players(IEnumerable<Player> players) => GetParams(NetworkManager.Singleton.RpcTarget.Group(GetIDs(players), RpcTargetUse.Temp));
    public static RpcParams Players(IEnumerable<ulong> playerIDs) => GetParams(NetworkManager.Singleton.RpcTarget.Group(playerIDs, RpcTargetUse.Temp));
    public static RpcParams Players(params Player[] players) => GetParams(NetworkManager.Singleton.RpcTarget.Group(GetIDs(players), RpcTargetUse.Temp));
    public static RpcParams Players(params ulong[] playerIDs) => GetParams(NetworkManager.Singleton.RpcTarget.Group(playerIDs, RpcTargetUse.Temp));
    /// <summary>
    /// Not targets every client except the listed IDs.
    /// </summary>
    public static RpcParams EveryoneExcept(IEnumerable<Player> players) => GetParams(NetworkManager.Singleton.RpcTarget.Not(GetIDs(players), RpcTargetUse.Temp));
    public static RpcParams EveryoneExcept(IEnumerable<ulong> playerIDs) => GetParams(NetworkManager.Singleton.RpcTarget.Not(playerIDs, RpcTargetUse.Temp));

    // Utility
    static RpcParams GetParams(BaseRpcTarget target)
    {
        RpcParams rpcParams = new RpcParams();
        rpcParams.Send.Target = target;
        return rpcParams;
    }
    /// <summary>
    /// Keeps the input order, including duplicates; an empty sequence gives an empty list, and a
    /// null element throws when its OwnerClientId is read.
    /// </summary>
    static List<ulong> GetIDs(IEnumerable<Player> players)
    {
        List<ulong> ids = new List<ulong>();
        foreach(Player player in players)
        {
            ids.Add(player.OwnerClientId);
        }
        return ids;
    }
}
