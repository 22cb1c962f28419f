/*
 * Static editor preference fields, each tagged with an EditorPreference category string: "Config"
 * for the player name and player counts, "Testing" for auto quick join, virtual player join delay
 * and mouse pause, and "Logging" for the network log level. Both player-count settings start at 2.
 */
using Unity.Netcode;
using UnityEngine;

public static class EditorPreferences
{
    [EditorPreference("Config")] 
    public static string MultiplayerUserName;

    [EditorPreference("Testing")]
    public static AutoQuickJoinMode AutoQuickJoin;

    [EditorPreference("Testing")]
    public static AutoQuickJoinHost AutoQuickJoinHost;

    [EditorPreference("Testing")]
    public static float VirtualPlayerJoinDelay;

    [EditorPreference("Testing")] 
    public static bool EnableMouseFourPause;

    [EditorPreference("Logging")]
    public static LogLevel NetworkLogLevel;

    [EditorPreference("Config")]
    public static int NumberOfPlayersTotalInOfflineMode = 2;

    [EditorPreference("Config")]
    public static int ExpectedNumberOfVirtualPlayersDuringQuickJoin = 2;
}
