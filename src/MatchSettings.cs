/*
 * Keeps unlock settings in the main save data. Each unlocked ID can be active in the single-player
 * list, the multiplayer list, both or neither. PopulateNewMatchSettingUnlocks adds each new unlock
 * to both lists the first time it is seen, and IsUnlockedAndIsInMatch runs it before every check.
 * GetMatchSettingStatus folds this into a three-way status. The lobby code publishes that status
 * as integers keyed by unlock GUID, either as a dictionary for a new session or as public
 * properties on the hosted session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using static UnlockData;
using Sirenix.Utilities;
using System.Linq;
using Framework;
using TMPro;

public static class MatchSettings
{
    public enum EMatchSettingStatus
    {
        /// <summary>
        /// Values are sent as integers: Redacted 0, Activated 1, Deactivated 2. Reordering these
        /// changes what the session properties mean.
        /// </summary>
        Redacted,
        Activated,
        Deactivated
    }

    public static void PopulateNewMatchSettingUnlocks()
    {
        // Any preferences for unlocks should be added after this function and updated locally and on server if multiplayer session
        MainGameData mainData = GameSaveDataController.GetMainData();

        // Iterates a copy of the unlocked IDs, so changes to that list during the loop don't
        // disturb the enumeration.
        foreach (string unlockID in mainData.AlreadyUnlockedUnlocks.ToList())
        {
            // AllUnlocksThatCanBeSetToActive records IDs already seen. A user who later
            // deactivates an unlock isn't overridden on the next call, because the ID is skipped.
            if (!mainData.AllUnlocksThatCanBeSetToActive.Contains(unlockID))
            {
                mainData.AllUnlocksThatCanBeSetToActive.Add(unlockID);
                mainData.UnlocksActiveInSinglePlayerMatch.Add(unlockID);
                mainData.UnlocksActiveInMultiplayerPlayerMatch.Add(unlockID);

                // Saves once per newly seen ID; when nothing is new, nothing is written.
                GameSaveDataController.Instance.PerformSave();
            }
        }
    }

    /// <summary>
    /// Flips the unlock's name in one list, either multiplayer or single-player, and always saves
    /// afterwards.
    /// </summary>
    public static void ToggleUnlockActive(UnlockData requiredUnlock, bool forMultiplayer = false)
    {
        MainGameData mainData = GameSaveDataController.GetMainData();

        if (forMultiplayer)
        {
            if (mainData.UnlocksActiveInMultiplayerPlayerMatch.Contains(requiredUnlock.name))
            {
                mainData.UnlocksActiveInMultiplayerPlayerMatch.Remove(requiredUnlock.name);
            }
            else
            {
                mainData.UnlocksActiveInMultiplayerPlayerMatch.Add(requiredUnlock.name);
            }
        }
        else
        {
            if (mainData.UnlocksActiveInSinglePlayerMatch.Contains(requiredUnlock.name))
            {
                mainData.UnlocksActiveInSinglePlayerMatch.Remove(requiredUnlock.name);
            }
            else
            {
                mainData.UnlocksActiveInSinglePlayerMatch.Add(requiredUnlock.name);
            }
        }
 
        GameSaveDataController.Instance.PerformSave();
    }

    /// <summary>
    /// Moves the list to the requested state without saving, and reports whether anything changed.
    /// Asking for the state already held returns false.
    /// </summary>
    public static bool SetUnlockActive(UnlockData unlock, bool shouldSetActive, bool forMultiplayer = false)
    {
        MainGameData saveData = GameSaveDataController.GetMainData();

        bool smthChanged = false;

        if (forMultiplayer)
        {
        
            if (shouldSetActive)
            {
                if (!saveData.UnlocksActiveInMultiplayerPlayerMatch.Contains(unlock.name))
                {
                    saveData.UnlocksActiveInMultiplayerPlayerMatch.Add(unlock.name);
                    smthChanged = true;
                }
            }
            else
            {
                if (saveData.UnlocksActiveInMultiplayerPlayerMatch.Contains(unlock.name))
                {
                    saveData.UnlocksActiveInMultiplayerPlayerMatch.Remove(unlock.name);
                    smthChanged = true;
                }
            }
        } 
        else 
        {
            if (shouldSetActive)
            {
                if (!saveData.UnlocksActiveInSinglePlayerMatch.Contains(unlock.name))
                {
                    saveData.UnlocksActiveInSinglePlayerMatch.Add(unlock.name);
                    smthChanged = true;
                }
            }
            else
            {
                if (saveData.UnlocksActiveInSinglePlayerMatch.Contains(unlock.name))
                {
                    saveData.UnlocksActiveInSinglePlayerMatch.Remove(unlock.name);
                    smthChanged = true;
                }
            }
        }

        // True only when an add or remove actually happened, so the caller can decide whether to
        // save or sync.
        return smthChanged;
    }

    // Any checks if unlock ids are contained down the line should be using this function
    public static bool IsUnlockedAndIsInMatch(UnlockData requiredUnlock, bool forMultiplayer = false)
    {
        // Runs first, so an unlock gained since the last check already counts as active in both
        // lists.
        PopulateNewMatchSettingUnlocks();

        // A false forMultiplayer doesn't force the single-player list: during a multiplayer round
        // the multiplayer list is still used.
        if (forMultiplayer || RoundManager.IsMultiplayer)
        {
            if (GameSaveDataController.GetMainData().UnlocksActiveInMultiplayerPlayerMatch.Contains(requiredUnlock.name))
            {
                return true;
            }
        }
        else
        {
            if (GameSaveDataController.GetMainData().UnlocksActiveInSinglePlayerMatch.Contains(requiredUnlock.name))
            {
                return true;
            }
        }

        return false;
    }

    public static EMatchSettingStatus GetMatchSettingStatus(MainGameData saveData, UnlockData requiredUnlock, bool forMultiplayer = false)
    {
        // Checked against the given save data; the active check below reads the main save data
        // directly.
        if (!requiredUnlock.CanBeUnlocked(saveData))
        {
            return EMatchSettingStatus.Redacted;
        }

        // Example: an unlock that can be unlocked and is listed as active gives Activated, sent as
        // 1.
        if (IsUnlockedAndIsInMatch(requiredUnlock, forMultiplayer))
        {
            return EMatchSettingStatus.Activated;
        }

        return EMatchSettingStatus.Deactivated;
    }

    public static Dictionary<string, object> CreateSessionPropertiesForUnlockData(bool forMultiplayer = false)
    {
        MainGameData saveData = GameSaveDataController.GetMainData();

        Dictionary<string, object> newSessionProperties = new Dictionary<string, object>();

        IEnumerable<UnlockData> editableUnlocks = UnlockData.AllUnlockDatas.Where(u => u.canBeEditedInMultiplayerLobby);

        foreach (UnlockData editableUnlock in editableUnlocks)
        {
            // Dictionary.Add throws on a repeated key, so each editable unlock needs a distinct
            // GUID.
            newSessionProperties.Add(editableUnlock.GUID, ((int)MatchSettings.GetMatchSettingStatus(saveData, editableUnlock, forMultiplayer)));
        }

        return newSessionProperties;
    }

    public static void UpdateMultiplayerSessionPropertiesForUnlocks()
    {
        MainGameData saveData = GameSaveDataController.GetMainData();

        foreach(UnlockData unlock in UnlockData.AllUnlockDatas.Where(u => u.canBeEditedInMultiplayerLobby))
        {
            // Each value is the status integer as a string, such as "2" for Deactivated, visible
            // to every player in the session.
            NetworkGameState.SessionManager.CurrentSession.AsHost().SetProperty(unlock.GUID, new SessionProperty(((int)GetMatchSettingStatus(saveData, unlock, true)).ToString(), VisibilityPropertyOptions.Public));
        }

        // Starts an asynchronous save of the properties set above; this method returns without
        // waiting for it.
        NetworkGameState.SessionManager.CurrentSession.AsHost().SavePropertiesAsync();
    }
}
