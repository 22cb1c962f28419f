using Framework;
using UnityEngine;

[CreateAssetMenu( menuName = "Side Effects/App Info" )]
public class SideEffectsAppInfo : ScriptableObject
{
    public static EPlatform[] AllPlatforms = ( EPlatform[] )System.Enum.GetValues( typeof( EPlatform ) );
    private const string c_DisableSteamWorks = "DISABLESTEAMWORKS";
    
    public EBuildMode BuildMode;
    public EPlatform Platform;
    public ELanguage StandaloneDefaultLanguage;
    public float versionNumber;
    public bool multiplayerModeReady = false;
    public string BuildServerVersionName;
    /// <summary>
    /// BuildMode is tested as flags, so any build mode that includes the Demo bit counts as a demo.
    /// </summary>
    public bool IsDemo { get { return BuildMode.HasFlag( EBuildMode.Demo ); } }
    /// <summary>
    /// For example, versionNumber 1.2 with BuildServerVersionName "b7" gives "v: 1.2(b7)". An empty
    /// or null name gives "v: 1.2".
    /// </summary>
    public string VersionString => $"v: {versionNumber}{( BuildServerVersionName.IsNullOrEmpty() ? "" : "(" + BuildServerVersionName + ")" )}";
    /// <summary>
    /// Demo builds always hide the multiplayer button, even when multiplayer is ready.
    /// </summary>
    public bool ShowMultiplayerButton => multiplayerModeReady && !IsDemo;

    private bool ShowStandaloneLanguage()
    {
        return Platform == EPlatform.Standalone;
    }
}
