/*
 * Waits for Steam to start, then registers stats and achievement callbacks and requests the
 * current stats. It counts as initialised only after the first stats reply. Achievements are
 * marked locally when a quest completes and uploaded in batches from Update, at most one upload
 * every two seconds. PlatformNetworking polls Initialised, so networking also waits for that first
 * stats reply.
 */
using Steamworks;
using System.Collections;
using UnityEngine;

public class PlatformUser : MonoBehaviour, IPlatformUser
{
    protected Callback<UserStatsReceived_t> _userStatsReceivedCallback;

    protected Callback<UserAchievementStored_t> _userAchievementStoredCallback;

    /// <summary>
    /// Set on the first stats reply whatever its result, so a failed fetch still counts as
    /// initialised.
    /// </summary>
    bool _statsReceivedOnce = false;
    bool _achievementsNeedSyncingFlag = false;
    float _achievementSyncCounter = 0f;
    /// <summary>
    /// Seconds between upload checks, counted in unscaled time so a paused timescale does not stall
    /// uploads.
    /// </summary>
    float _achievementSyncCheckInterval = 2f;

    public bool Initialised => 
        SteamController.HasInstance && 
        SteamController.Initialized == true &&
        _statsReceivedOnce == true;

    public string PlatformUserName
    {
        get
        {
            // Falls back to a fixed placeholder name when Steam is not initialised.
            if (SteamController.Initialized)
            {
                var userName = SteamFriends.GetPersonaName();

                return userName;
            }
            
            Debug.LogWarning("Steam user is not valid or Steamworks is not initialized.");
            return "Unknown User";
        }
    }

    public ELanguage UserLanguage
    {
        get 
        {
            var userLanguage = SteamApps.GetCurrentGameLanguage();
            // Steam language codes that have no mapping resolve to English.
            var languageEnum = SteamController.GetLanguageForSteamLanguageString(userLanguage);
            return languageEnum; 
        }
    }

    public void InitialiseUserData()
    {
        _userStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        _userAchievementStoredCallback = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);

        // The reply arrives through OnUserStatsReceived, and only after that does Initialised
        // become true.
        SteamUserStats.RequestCurrentStats();
    }

    public void SetAchievementQuestComplete(Quest achievementQuest)
    {
        if (Initialised == false)
        {
            Debug.LogWarning("[PLATFORMUSER] - is not initialized. Cannot set achievement quest complete.");
            return;
        }

        if(achievementQuest != null && 
            achievementQuest.achievementSteamAPIName != null && 
            achievementQuest.achievementSteamAPIName != string.Empty)
        {
            if(SteamUserStats.SetAchievement(achievementQuest.achievementSteamAPIName))
            {
                Debug.Log($"[PLATFORMUSER] - Set achievement {achievementQuest.achievementSteamAPIName} as complete.");
            }
            else
            {
                Debug.Log($"[PLATFORMUSER] - Failed to set achievement {achievementQuest.achievementSteamAPIName} as complete.");
            }

			// Set even when SetAchievement fails, so the next sync still calls StoreStats.
			_achievementsNeedSyncingFlag = true;
        }
        else 
        {
            Debug.Log($"[PLATFORMUSER] - Achievement quest is null or has no valid API name.");
        }
    }

    public void ClearAchievementsProgress()
    {
        if (Initialised == false)
        {
            Debug.LogWarning("[PLATFORMUSER] - is not initialized. Cannot clear achievements progress.");
            return;
        }

        // Passing true also resets achievements along with stats.
        SteamUserStats.ResetAllStats(true);
    }

    private IEnumerator Start()
    {
        while (SteamController.HasInstance == false || SteamController.Initialized == false)
        {
            yield return null;
        }

        InitialiseUserData();
    }

    private void Update()
    {
        if (Initialised == false)
        {
            return;
        }

        // Counts down between checks, so a change made right after a check waits up to two
        // seconds. For example, with a check at 0 s and an achievement set at 0.5 s, the upload
        // happens at 2.0 s.
        if(_achievementSyncCounter > 0f)
        {
            _achievementSyncCounter -= Time.unscaledDeltaTime;
            return;
        }

        _achievementSyncCounter = _achievementSyncCheckInterval;

        if(_achievementsNeedSyncingFlag)
        {
            // Cleared before storing, so several achievements set within one interval share a
            // single StoreStats call.
            _achievementsNeedSyncingFlag = false;

            if(SteamController.Initialized)
            {
                SteamUserStats.StoreStats();
            }
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        _statsReceivedOnce = true;
        Debug.Log($"[PLATFORMUSER] - OnUserStatsReceived: {pCallback.m_eResult}");

        if (pCallback.m_eResult == EResult.k_EResultOK)
        {
            Debug.Log($"[PLATFORMUSER] - User stats received successfully for user: {pCallback.m_nGameID}");
        }
        else
        {
            Debug.Log($"[PLATFORMUSER] - Failed to receive user stats: {pCallback.m_eResult}");
        }
    }

    private void OnUserAchievementStored(UserAchievementStored_t pCallback) 
    {
        Debug.Log($"[PLATFORMUSER] - OnUserAchievementStored: {pCallback.m_rgchAchievementName} - {pCallback.m_nCurProgress}");
    }
}
