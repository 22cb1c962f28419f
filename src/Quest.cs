using UnityEngine;

public class Quest : ScriptableObject
{
    /// <summary>
    /// Stored as a plain string; nothing here checks it is unique.
    /// </summary>
    public string questGUID;

    public bool isAchievementQuest;
    /// <summary>
    /// Steam API Name for this quest
    /// </summary>
    public string achievementSteamAPIName; 
}
