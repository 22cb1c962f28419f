using UnityEngine;

public static class CollisionMatrix
{
    public static readonly LayerMask ALL_LAYERS = ~0;
    public static readonly LayerMask NO_LAYERS = 0;

	/// <summary>
	/// -1801 is ~1800, so it includes every layer except IgnoreAll (8), CursorButNoPhysics (256),
	/// InFront (512) and Patient_Character (1024).
	/// </summary>
	public static readonly LayerMask DefaultCollisionMask = -1801;
	public static readonly LayerMask TransparentFXCollisionMask = -1801;
	public static readonly LayerMask IgnoreRaycastCollisionMask = -1801;
	/// <summary>
	/// -2048 is ~2047, which clears bits 0 to 10, so this layer collides with none of the layers
	/// named in LayerMasks.
	/// </summary>
	public static readonly LayerMask IgnoreAllCollisionMask = -2048;
	public static readonly LayerMask WaterCollisionMask = -1801;
	public static readonly LayerMask UICollisionMask = -1801;
	public static readonly LayerMask HealthUICollisionMask = -1801;
	public static readonly LayerMask ToleranceUICollisionMask = -1801;
	public static readonly LayerMask CursorButNoPhysicsCollisionMask = -2048;
	public static readonly LayerMask InFrontCollisionMask = -2048;
	public static readonly LayerMask Patient_CharacterCollisionMask = -2048;
}
