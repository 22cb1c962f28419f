/// <summary>
/// Describes a platform user with initialisation, name and language, plus quest-driven achievement
/// updates and clearing.
/// </summary>
public interface IPlatformUser
{
    public bool Initialised { get; }
    public string PlatformUserName { get; }
    public ELanguage UserLanguage { get; }

    public void SetAchievementQuestComplete(Quest achievementQuest);
    public void ClearAchievementsProgress();
}
