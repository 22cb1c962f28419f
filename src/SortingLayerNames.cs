/// <summary>
/// Gives the Default sorting layer both as int constant 0 and as a matching enum member.
/// </summary>
public static class SortingLayer
{
    public const int Default = 0;
}

public enum SortingLayerName
{
    Default
}
