/// <summary>
/// Mirrors Layer as an enum: each member takes its Layer constant, so casting a member to int gives
/// that index.
/// </summary>
public enum LayerName
{
    Default = Layer.Default,
    TransparentFX = Layer.TransparentFX,
    IgnoreRaycast = Layer.IgnoreRaycast,
    IgnoreAll = Layer.IgnoreAll,
    Water = Layer.Water,
    UI = Layer.UI,
    HealthUI = Layer.HealthUI,
    ToleranceUI = Layer.ToleranceUI,
    CursorButNoPhysics = Layer.CursorButNoPhysics,
    InFront = Layer.InFront,
    Patient_Character = Layer.Patient_Character
}
