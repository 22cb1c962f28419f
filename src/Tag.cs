/// <summary>
/// Holds string constants equal to seven tag names, for use wherever a tag string is compared.
/// </summary>
public static class Tag
{
 public const string Untagged = "Untagged";
 public const string Respawn = "Respawn";
 public const string Finish = "Finish";
 public const string EditorOnly = "EditorOnly";
 public const string MainCamera = "MainCamera";
 public const string Player = "Player";
 public const string GameController = "GameController";
}
