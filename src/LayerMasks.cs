using UnityEngine;

/// <summary>
/// Each mask has bit n set for layer n, so masks combine with | and are tested with &amp;.
/// </summary>
public static class LayerMasks
{
	public static readonly LayerMask ALL_LAYERS = ~0;
	public static readonly LayerMask NO_LAYERS = 0;
	public static readonly LayerMask Default = 1;
	public static readonly LayerMask TransparentFX = 2;
	public static readonly LayerMask IgnoreRaycast = 4;
	public static readonly LayerMask IgnoreAll = 8;
	public static readonly LayerMask Water = 16;
	public static readonly LayerMask UI = 32;
	public static readonly LayerMask HealthUI = 64;
	public static readonly LayerMask ToleranceUI = 128;
	public static readonly LayerMask CursorButNoPhysics = 256;
	public static readonly LayerMask InFront = 512;
	public static readonly LayerMask Patient_Character = 1024;
}
