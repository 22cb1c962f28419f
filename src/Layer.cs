/// <summary>
/// Holds integer layer indices 0 to 10. LayerName copies each value, so editing one here changes
/// the matching enum member too.
/// </summary>
public static class Layer
{
    public const int Default = 0;
    public const int TransparentFX = 1;
    public const int IgnoreRaycast = 2;
    public const int IgnoreAll = 3;
    public const int Water = 4;
    public const int UI = 5;
    public const int HealthUI = 6;
    public const int ToleranceUI = 7;
    public const int CursorButNoPhysics = 8;
    public const int InFront = 9;
    public const int Patient_Character = 10;
}
