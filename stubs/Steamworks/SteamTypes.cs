// Stand-in for Steamworks.NET (Steamworks, AOT): handle types, enums, callback structs and the warning hook delegate.
using System;
using System.Text;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public static bool operator ==(CSteamID x, CSteamID y)
        {
            return x.m_SteamID == y.m_SteamID;
        }

        public static bool operator !=(CSteamID x, CSteamID y)
        {
            return x.m_SteamID != y.m_SteamID;
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID id && Equals(id);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        /// <summary>The 64-bit id in decimal, e.g. "109775241000000001".</summary>
        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public static explicit operator AppId_t(uint value)
        {
            return new AppId_t(value);
        }
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }
    }

    /// <summary>
    /// Only k_EResultOK is declared; Steamworks.NET names every result code.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1
    }

    public enum ELobbyType
    {
        k_ELobbyTypePublic = 2
    }

    public enum ELobbyComparison
    {
        k_ELobbyComparisonEqual = 0
    }

    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    /// <summary>
    /// Holds only the lobby id; the Steamworks.NET struct also carries m_eResult.
    /// </summary>
    public struct LobbyCreated_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
        public CSteamID m_steamIDFriend;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public CSteamID m_steamIDFriend;
        public string m_rgchConnect;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
    }
}
