/*
 * Plain data that GameSaveDataController saves as JSON: settings, counters and lists of unlock
 * names. Json.NET writes the public fields, and the empty constructor lets it build instances on
 * load.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MainGameData
{
    //Serialised
    public ELanguage Language;
    //Serialised
    public bool HasAutoDetectedLanguageOnce = false;

    public float SFXVolume = 1.0f;
    public float MusicVolume = 1.0f;

    
    public int TotalGamesWon = 0;
    public List<string> AlreadyUnlockedUnlocks = new List<string> ();
    public int TotalPillsEaten = 0;

    public List<string> AllUnlocksThatCanBeSetToActive = new List<string>();
    public List<string> UnlocksActiveInSinglePlayerMatch = new List<string>();
    public List<string> UnlocksActiveInMultiplayerPlayerMatch = new List<string>();

    public MainGameData()
    { }

    /// <summary>
    /// Resets every field, replacing the lists with new empty ones; any outside reference to an old
    /// list keeps that list's contents.
    /// </summary>
    public void InitialiseMainData()
    {
        Language = ELanguage.English;
        HasAutoDetectedLanguageOnce = false;
        SFXVolume = 1.0f;
        MusicVolume = 1.0f;
        TotalGamesWon = 0;
        AlreadyUnlockedUnlocks = new List<string>();
        TotalPillsEaten = 0;
        AllUnlocksThatCanBeSetToActive = new List<string>();
        UnlocksActiveInSinglePlayerMatch = new List<string>();
        UnlocksActiveInMultiplayerPlayerMatch = new List<string>();
    }

    public void ClearThisSave()
    {
        // Changes only the in-memory object; nothing reaches disk until a save runs.
        InitialiseMainData();
    }

}
