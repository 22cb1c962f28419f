// Stand-in for Unity Gaming Services Multiplayer SDK (Unity.Services.Multiplayer): options, properties, filters, enums, exceptions.
using System;
using System.Collections.Generic;

namespace Unity.Services.Multiplayer
{
    public enum SessionState
    {
        Connected,
        Left,
        Deleted
    }

    public enum VisibilityPropertyOptions
    {
        Public
    }

    public enum PropertyIndex
    {
        None,
        String1,
        String2
    }

    /// <summary>A session property: text value, who may see it, and an optional query index.</summary>
    public class SessionProperty
    {
        public SessionProperty(string value, VisibilityPropertyOptions visibility = VisibilityPropertyOptions.Public, PropertyIndex index = PropertyIndex.None)
        {
            Value = value;
            Visibility = visibility;
            Index = index;
        }

        public string Value { get; }
        public VisibilityPropertyOptions Visibility { get; }
        public PropertyIndex Index { get; }
    }

    /// <summary>A player property: text value and who may see it.</summary>
    public class PlayerProperty
    {
        public PlayerProperty(string value, VisibilityPropertyOptions visibility = VisibilityPropertyOptions.Public)
        {
            Value = value;
            Visibility = visibility;
        }

        public string Value { get; }
        public VisibilityPropertyOptions Visibility { get; }
    }

    public class SessionOptions
    {
        public int MaxPlayers { get; set; }
        public string Name { get; set; }
        public bool IsLocked { get; set; }
        public bool IsPrivate { get; set; }
        public string Password { get; set; }
        public string Type { get; set; }
        public Dictionary<string, SessionProperty> SessionProperties { get; set; } = new Dictionary<string, SessionProperty>();
        public Dictionary<string, PlayerProperty> PlayerProperties { get; set; } = new Dictionary<string, PlayerProperty>();

        // Set by WithRelayNetwork: the service starts Netcode (host on create, client on join).
        internal bool UsesRelayNetwork;
    }

    public static class SessionOptionsExtensions
    {
        public static SessionOptions WithRelayNetwork(this SessionOptions options)
        {
            options.UsesRelayNetwork = true;
            return options;
        }
    }

    public class JoinSessionOptions
    {
        public Dictionary<string, PlayerProperty> PlayerProperties { get; set; } = new Dictionary<string, PlayerProperty>();
    }

    public class ReconnectSessionOptions
    {
    }

    public class MatchmakerOptions
    {
    }

    public class QuickJoinOptions
    {
    }

    public enum FilterField
    {
        AvailableSlots,
        IsLocked,
        IsPrivate
    }

    public enum FilterOperation
    {
        Equal,
        GreaterOrEqual
    }

    public class FilterOption
    {
        public FilterOption(FilterField field, string value, FilterOperation operation)
        {
            Field = field;
            Value = value;
            Operation = operation;
        }

        public FilterField Field { get; }
        public string Value { get; }
        public FilterOperation Operation { get; }
    }

    public enum SortOrder
    {
        Descending
    }

    public enum SortField
    {
        PlayerCount,
        AvailableSlots
    }

    public class SortOption
    {
        public SortOption(SortOrder order, SortField field)
        {
            Order = order;
            Field = field;
        }

        public SortOrder Order { get; }
        public SortField Field { get; }
    }

    public class QuerySessionsOptions
    {
        public int Count { get; set; } = 100;
        public List<FilterOption> FilterOptions { get; set; } = new List<FilterOption>();
        public List<SortOption> SortOptions { get; set; } = new List<SortOption>();
    }

    public class QuerySessionsResults
    {
        // The SDK builds results itself; LocalNetworkService.cs calls this by reflection with 5 arguments.
        internal QuerySessionsResults(List<ISessionInfo> sessions, string continuationToken, QuerySessionsOptions options, string nextPageToken, string requestId)
        {
            Sessions = sessions ?? new List<ISessionInfo>();
        }

        public IList<ISessionInfo> Sessions { get; }
    }

    public class SessionException : Exception
    {
        public SessionException(string message) : base(message)
        {
        }
    }
}
