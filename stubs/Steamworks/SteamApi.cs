// Stand-in for Steamworks.NET (Steamworks): SteamAPI, SteamFriends, SteamMatchmaking, SteamUser, SteamUserStats, SteamApps,
// SteamClient, Packsize, DllCheck, answering for the local user that SteamStandIn describes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>Always false: the game already runs under the platform. Remembers the app id (SteamStandIn.AppId).</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            SteamStandIn.AppId = unOwnAppID.m_AppId;
            return false;
        }

        public static bool Init()
        {
            return true;
        }

        public static void Shutdown()
        {
        }

        public static void RunCallbacks()
        {
            CallbackQueue.Run();
        }
    }

    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t WarningMessageHook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
            WarningMessageHook = pFunction;
        }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage()
        {
            return SteamStandIn.Language;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamStandIn.PersonaName;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            if (steamIDFriend.m_SteamID == SteamStandIn.SteamId)
            {
                return SteamStandIn.PersonaName;
            }
            return SteamStandIn.FriendNames.TryGetValue(steamIDFriend.m_SteamID, out string name) ? name : "[unknown]";
        }

        /// <summary>An empty value removes the key.</summary>
        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            if (string.IsNullOrEmpty(pchValue))
            {
                SteamStandIn.RichPresence.Remove(pchKey);
            }
            else
            {
                SteamStandIn.RichPresence[pchKey] = pchValue;
            }
            return true;
        }

        public static void ClearRichPresence()
        {
            SteamStandIn.RichPresence.Clear();
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
            SteamStandIn.LastInviteDialogLobby = steamIDLobby;
            Console.Out.WriteLine("[Steam overlay] Invite friends to lobby " + steamIDLobby);
        }
    }

    public static class SteamMatchmaking
    {
        static readonly List<KeyValuePair<string, string>> s_listFilters = new List<KeyValuePair<string, string>>();
        static List<CSteamID> s_lastList = new List<CSteamID>();

        /// <summary>Result LobbyCreated_t for this call, then a LobbyEnter_t callback; the local user owns and is in it.</summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            SteamAPICall_t call = CallbackQueue.NewCall();
            SteamStandIn.Lobby lobby = SteamStandIn.AddLobby(new CSteamID(SteamStandIn.SteamId), eLobbyType, cMaxMembers);
            CallbackQueue.QueueCallResult(call, () => new LobbyCreated_t { m_ulSteamIDLobby = lobby.Id.m_SteamID });
            CallbackQueue.QueueCallback(new LobbyEnter_t { m_ulSteamIDLobby = lobby.Id.m_SteamID });
            return call;
        }

        /// <summary>Result LobbyEnter_t for this call (also for a lobby that no longer exists, as the platform does).</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamAPICall_t call = CallbackQueue.NewCall();
            CallbackQueue.QueueCallResult(call, () =>
            {
                if (SteamStandIn.Lobbies.TryGetValue(steamIDLobby.m_SteamID, out SteamStandIn.Lobby lobby)
                    && !lobby.Members.Contains(new CSteamID(SteamStandIn.SteamId))
                    && lobby.Members.Count < lobby.MaxMembers)
                {
                    lobby.Members.Add(new CSteamID(SteamStandIn.SteamId));
                }
                return new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID };
            });
            return call;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamStandIn.RemoveMember(steamIDLobby, new CSteamID(SteamStandIn.SteamId));
        }

        /// <summary>Only the owner may set lobby data.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            if (!SteamStandIn.Lobbies.TryGetValue(steamIDLobby.m_SteamID, out SteamStandIn.Lobby lobby) || lobby.Owner.m_SteamID != SteamStandIn.SteamId)
            {
                return false;
            }
            lobby.Data[pchKey] = pchValue ?? "";
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            if (SteamStandIn.Lobbies.TryGetValue(steamIDLobby.m_SteamID, out SteamStandIn.Lobby lobby) && lobby.Data.TryGetValue(pchKey, out string value))
            {
                return value;
            }
            return "";
        }

        /// <summary>Applies to the next RequestLobbyList only.</summary>
        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
        {
            s_listFilters.Add(new KeyValuePair<string, string>(pchKeyToMatch, pchValueToMatch));
        }

        /// <summary>Result LobbyMatchList_t: public lobbies whose data equals every filter; then GetLobbyByIndex.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            List<KeyValuePair<string, string>> filters = new List<KeyValuePair<string, string>>(s_listFilters);
            s_listFilters.Clear();
            SteamAPICall_t call = CallbackQueue.NewCall();
            CallbackQueue.QueueCallResult(call, () =>
            {
                s_lastList = SteamStandIn.Lobbies.Values
                    .Where(l => l.Type == ELobbyType.k_ELobbyTypePublic)
                    .Where(l => filters.All(f => l.Data.TryGetValue(f.Key, out string value) && value == f.Value))
                    .Select(l => l.Id)
                    .ToList();
                return new LobbyMatchList_t { m_nLobbiesMatching = (uint)s_lastList.Count };
            });
            return call;
        }

        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            return iLobby >= 0 && iLobby < s_lastList.Count ? s_lastList[iLobby] : CSteamID.Nil;
        }

        internal static void Reset()
        {
            s_listFilters.Clear();
            s_lastList = new List<CSteamID>();
        }
    }

    public static class SteamUser
    {
        static uint s_lastTicket;

        /// <summary>Fills pTicket with a made-up ticket (the user's id and the ticket number).</summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            s_lastTicket++;
            byte[] ticket = new byte[12];
            BitConverter.GetBytes(SteamStandIn.SteamId).CopyTo(ticket, 0);
            BitConverter.GetBytes(s_lastTicket).CopyTo(ticket, 8);
            int size = Math.Min(Math.Min(ticket.Length, cbMaxTicket), pTicket.Length);
            Array.Copy(ticket, pTicket, size);
            pcbTicket = (uint)size;
            return new HAuthTicket(s_lastTicket);
        }

        internal static void Reset()
        {
            s_lastTicket = 0;
        }
    }

    public static class SteamUserStats
    {
        internal static bool StatsRequested;

        /// <summary>Queues UserStatsReceived_t (k_EResultOK, the app id) for the next RunCallbacks.</summary>
        public static bool RequestCurrentStats()
        {
            StatsRequested = true;
            CallbackQueue.QueueCallback(new UserStatsReceived_t { m_nGameID = SteamStandIn.AppId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        /// <summary>False until RequestCurrentStats has been called.</summary>
        public static bool SetAchievement(string pchName)
        {
            if (!StatsRequested || string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            SteamStandIn.AchievementSet.Add(pchName);
            return true;
        }

        /// <summary>Uploads: every achievement set since the last store gets a UserAchievementStored_t.</summary>
        public static bool StoreStats()
        {
            if (!StatsRequested)
            {
                return false;
            }
            foreach (string name in SteamStandIn.AchievementSet.Where(a => !SteamStandIn.StoredAchievementSet.Contains(a)).ToList())
            {
                SteamStandIn.StoredAchievementSet.Add(name);
                CallbackQueue.QueueCallback(new UserAchievementStored_t { m_rgchAchievementName = name, m_nCurProgress = 0 });
            }
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!StatsRequested)
            {
                return false;
            }
            if (bAchievementsToo)
            {
                SteamStandIn.AchievementSet.Clear();
                SteamStandIn.StoredAchievementSet.Clear();
            }
            return true;
        }
    }
}
