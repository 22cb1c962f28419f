/*
 * Starts the Steam API once per session and keeps it alive across scene loads. It restarts through
 * Steam or quits when the library cannot load. Once started, it pumps Steam callbacks every frame
 * and shuts the API down on destroy. If the API did not start, OnEnable, Update and OnDestroy do
 * nothing. It also maps between Steam language codes and the game's language enum in both
 * directions.
 */
using Framework;
using Steamworks;
using System.Text;
using UnityEngine;

/// <summary>
/// This GameObject needs a SteamManager so that the Steamworks API's can be called within this scene.
/// </summary>
/// 
[DisallowMultipleComponent]
public class SteamController : SingletonBehaviour<SteamController>
{
    /// <summary>
    /// App ID given to RestartAppIfNecessary.
    /// </summary>
    const uint SIDEFFECTSAPPID = 3799100;
    
    /// <summary>
    /// Static, so it outlives any single instance. A second controller's Awake in the same session
    /// throws instead of initialising the API again.
    /// </summary>
    static protected bool s_EverInitialized = false;

    protected bool m_bInitialized = false;
    protected SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

    public static ELanguage GetLanguageForSteamLanguageString(string steamLanguageString)
    {
        // Compares exact lowercase Steam codes and expects a non-null string. Unmapped codes fall
        // through to English.
        if(steamLanguageString.Equals("english"))
        {
            return ELanguage.English;
        }
        
        if (steamLanguageString.Equals("schinese"))
        {
            return ELanguage.zhCN;
        }

        if (steamLanguageString.Equals("french"))
        {
            return ELanguage.frFR;
        }

        if (steamLanguageString.Equals("german"))
        {
            return ELanguage.deDE;
        }

        if (steamLanguageString.Equals("spanish"))
        {
            return ELanguage.esES;
        }

        if (steamLanguageString.Equals("brazilian"))
        {
            return ELanguage.ptBR;
        }

        if (steamLanguageString.Equals("italian"))
        {
            return ELanguage.itIT;
        }

        if (steamLanguageString.Equals("russian"))
        {
            return ELanguage.ruRU;
        }

        if (steamLanguageString.Equals("japanese"))
        {
            return ELanguage.JP;
        }

        if (steamLanguageString.Equals("koreana"))
        {
            return ELanguage.KOR;
        }

        return ELanguage.English;
    }

    public static string GetSteamLanguageStringForLanguage(ELanguage language)
    {
        // The reverse mapping of GetLanguageForSteamLanguageString; languages without a case map
        // to "english".
        switch (language)
        {
            case ELanguage.English: return "english";
            case ELanguage.zhCN: return "schinese";
            case ELanguage.frFR: return "french";
            case ELanguage.deDE: return "german";
            case ELanguage.esES: return "spanish";
            case ELanguage.ptBR: return "brazilian";
            case ELanguage.itIT: return "italian";
            case ELanguage.ruRU: return "russian";
            case ELanguage.JP: return "japanese";
            case ELanguage.KOR: return "koreana";
        }
        return "english";
    }


    public static bool Initialized
    {
        get
        {
            // Reads the field through the singleton instance, so this reports only whether this
            // instance's SteamAPI.Init succeeded.
            return Instance.m_bInitialized;
        }
    }

    [AOT.MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
    protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void InitOnPlayMode()
    {
        // Ensure that Steam is restarted when re-entering play mode
        s_EverInitialized = false;
        // Runs before the scene loads on each play-mode entry. It resets the static flag and the
        // singleton's stored instance, so the API can start again in the editor when domain reload
        // is off.
        _instance = null;
    }

	protected override void Awake()
	{
        base.Awake();

		if (s_EverInitialized)
		{
			// Thrown after base.Awake, so a second controller never reaches SteamAPI.Init.
			throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

        // Kept across scene loads because the API must stay initialised, and callbacks must keep
        // running, for the whole session.
        DontDestroyOnLoad(gameObject);

        //
        //
        if (!Packsize.Test())
        {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
        }

        try
        {
            // When this returns true, the game was not launched through Steam and Steam will
            // relaunch it, so this copy quits.
            if (SteamAPI.RestartAppIfNecessary((AppId_t)SIDEFFECTSAPPID))
            {
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        { // We catch this exception here, as it will be the first occurence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

            Application.Quit();
            return;
        }
        
        // On failure the flag stays false, which disables OnEnable, Update and OnDestroy, and the
        // once-per-session flag stays unset.
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
            return;
        }

		s_EverInitialized = true;
	}

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	protected virtual void OnEnable()
    {
        if (!m_bInitialized)
            return;

        // The hook is kept in a field so the delegate stays referenced while native code holds it.
        if (m_SteamAPIWarningMessageHook == null)
        {
            // Set up our callback to recieve warning messages from Steam.
            // You must launch with "-debug_steamapi" in the launch args to recieve warnings.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (!m_bInitialized)
            return;
        
        // Shut down only if Init succeeded, matching the guard in every other lifecycle method.
        SteamAPI.Shutdown();
    }

    protected virtual void Update()
    {
        if (!m_bInitialized)
            return;

        // Run Steam client callbacks
        SteamAPI.RunCallbacks();
    }

    public string GetSteamAuthTicket()
    {
        // Builds the same hex string as the networking component: the ticket trimmed to its
        // reported size, two lowercase hex digits per byte.
        var data = new byte[1024];

        uint ticketSize;

        var authSessionHandle = SteamUser.GetAuthSessionTicket(data, 1024, out ticketSize);

        System.Array.Resize(ref data, (int)ticketSize);

        var stringBuilder = new System.Text.StringBuilder();
        foreach (var dataByte in data)
        {
            stringBuilder.AppendFormat("{0:x2}", dataByte);
        }

        return stringBuilder.ToString();
    }
}
