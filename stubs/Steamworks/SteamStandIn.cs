// Stand-in for Steamworks.NET (Steamworks): SteamStandIn, stand-in-only settings and state of the platform (the local user,
// friends, lobbies, rich presence, achievements) for the start and tests.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    /// <summary>Stand-in only: who the local platform user is, and what the platform holds, in this process.</summary>
    public static class SteamStandIn
    {
        public const ulong DefaultSteamId = 76561197960265729UL;
        const ulong FirstFriendId = 76561197960265800UL;
        const ulong FirstLobbyId = 109775241000000001UL;

        /// <summary>The local user's name (SteamFriends.GetPersonaName).</summary>
        public static string PersonaName = "Player";
        /// <summary>The Steam language name (SteamApps.GetCurrentGameLanguage), e.g. "english", "french", "schinese".</summary>
        public static string Language = "english";
        /// <summary>The local user's 64-bit Steam id.</summary>
        public static ulong SteamId = DefaultSteamId;
        /// <summary>The app id: set by SteamAPI.RestartAppIfNecessary; the game id in UserStatsReceived_t.</summary>
        public static uint AppId;
        /// <summary>The lobby of the last ActivateGameOverlayInviteDialog (Nil if none).</summary>
        public static CSteamID LastInviteDialogLobby;

        internal static readonly Dictionary<ulong, string> FriendNames = new Dictionary<ulong, string>();
        internal static readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();
        internal static readonly HashSet<string> AchievementSet = new HashSet<string>();
        internal static readonly HashSet<string> StoredAchievementSet = new HashSet<string>();
        internal static readonly Dictionary<ulong, Lobby> Lobbies = new Dictionary<ulong, Lobby>();
        static ulong s_nextFriendId = FirstFriendId;
        static ulong s_nextLobbyId = FirstLobbyId;

        internal sealed class Lobby
        {
            public CSteamID Id;
            public CSteamID Owner;
            public ELobbyType Type;
            public int MaxMembers;
            public readonly List<CSteamID> Members = new List<CSteamID>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        /// <summary>Achievements uploaded by StoreStats.</summary>
        public static IReadOnlyCollection<string> StoredAchievements => StoredAchievementSet.ToList();

        /// <summary>The local user's rich presence value for key ("" if not set).</summary>
        public static string GetRichPresence(string key)
        {
            return RichPresence.TryGetValue(key, out string value) ? value : "";
        }

        /// <summary>Another platform user, known by name (SteamFriends.GetFriendPersonaName).</summary>
        public static CSteamID AddFriend(string personaName)
        {
            CSteamID id = new CSteamID(s_nextFriendId++);
            FriendNames[id.m_SteamID] = personaName;
            return id;
        }

        /// <summary>A public lobby owned by another user (e.g. a friend from AddFriend), with its lobby data.</summary>
        public static CSteamID CreateLobbyAs(CSteamID owner, IDictionary<string, string> data, int maxMembers = 4)
        {
            Lobby lobby = AddLobby(owner, ELobbyType.k_ELobbyTypePublic, maxMembers);
            if (data != null)
            {
                foreach (KeyValuePair<string, string> pair in data)
                {
                    lobby.Data[pair.Key] = pair.Value;
                }
            }
            return lobby.Id;
        }

        public static IReadOnlyList<CSteamID> GetLobbyMembers(CSteamID lobby)
        {
            return Lobbies.TryGetValue(lobby.m_SteamID, out Lobby found) ? found.Members.ToList() : new List<CSteamID>();
        }

        /// <summary>As if the user accepted friend's invite to lobby in the overlay: GameLobbyJoinRequested_t on the
        /// next RunCallbacks. friend Nil: the lobby's owner.</summary>
        public static void RaiseLobbyJoinRequest(CSteamID lobby, CSteamID friend = default)
        {
            if (friend == CSteamID.Nil && Lobbies.TryGetValue(lobby.m_SteamID, out Lobby found))
            {
                friend = found.Owner;
            }
            CallbackQueue.QueueCallback(new GameLobbyJoinRequested_t { m_steamIDLobby = lobby, m_steamIDFriend = friend });
        }

        /// <summary>Back to a fresh platform: settings to defaults, no handlers, queue, lobbies, presence or
        /// achievements.</summary>
        public static void Reset()
        {
            PersonaName = "Player";
            Language = "english";
            SteamId = DefaultSteamId;
            AppId = 0;
            LastInviteDialogLobby = CSteamID.Nil;
            FriendNames.Clear();
            RichPresence.Clear();
            AchievementSet.Clear();
            StoredAchievementSet.Clear();
            Lobbies.Clear();
            s_nextFriendId = FirstFriendId;
            s_nextLobbyId = FirstLobbyId;
            SteamUserStats.StatsRequested = false;
            SteamClient.SetWarningMessageHook(null);
            SteamMatchmaking.Reset();
            SteamUser.Reset();
            CallbackQueue.Reset();
        }

        internal static Lobby AddLobby(CSteamID owner, ELobbyType type, int maxMembers)
        {
            Lobby lobby = new Lobby { Id = new CSteamID(s_nextLobbyId++), Owner = owner, Type = type, MaxMembers = maxMembers };
            lobby.Members.Add(owner);
            Lobbies[lobby.Id.m_SteamID] = lobby;
            return lobby;
        }

        internal static void RemoveMember(CSteamID lobbyId, CSteamID member)
        {
            if (!Lobbies.TryGetValue(lobbyId.m_SteamID, out Lobby lobby) || !lobby.Members.Remove(member))
            {
                return;
            }
            if (lobby.Members.Count == 0)
            {
                Lobbies.Remove(lobbyId.m_SteamID);
            }
            else if (lobby.Owner == member)
            {
                lobby.Owner = lobby.Members[0];
            }
        }
    }
}
