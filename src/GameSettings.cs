/*
 * Persists one settings object across scene loads and exposes the app info asset. Once the
 * platform's user data is initialised, it passes the platform user name to the network game state
 * as the local player name.
 */
using System.Collections;
using Framework;
using UnityEngine;

public class GameSettings : SingletonBehaviour<GameSettings>
{
	[SerializeField] private SideEffectsAppInfo _appInfo;
	
	public static SideEffectsAppInfo AppInfo
	{
		get
		{
			// With no instance, or an unset field, the getter loads the SideEffectsAppInfo asset
			// from Resources, so it works before this object exists.
			return HasInstance && Instance._appInfo != null
				? Instance._appInfo
				: LoadSafe<SideEffectsAppInfo>("SideEffectsAppInfo");
		}
	}
	
	private static T LoadSafe<T>(string path) where T : Object
    {
	    return Resources.Load(path, typeof(T)) as T;
    }

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}

	private IEnumerator Start()
	{
		// Polls once per frame until the platform exists and reports its user data initialised.
		while (Platform.HasInstance == false || Platform.Instance.UserData.Initialised == false)
		{
			yield return null;
		}
		
		NetworkGameState.SetLocalPlayerName(Platform.Instance.UserData.PlatformUserName);
	}
}
