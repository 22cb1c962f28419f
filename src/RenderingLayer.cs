/// <summary>
/// Holds rendering layer indices: Default is 0, and LightLayer1 to LightLayer7 are 1 to 7.
/// </summary>
public static class RenderingLayer
{
    public const int Default = 0;

    public const int LightLayer1 = 1;

    public const int LightLayer2 = 2;

    public const int LightLayer3 = 3;

    public const int LightLayer4 = 4;

    public const int LightLayer5 = 5;

    public const int LightLayer6 = 6;

    public const int LightLayer7 = 7;
}
