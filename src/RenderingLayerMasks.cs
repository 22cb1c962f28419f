using UnityEngine;

/// <summary>
/// These are bit flags where light layer n is bit n, so LightLayer3 is 1 &lt;&lt; 3 = 8. Combine
/// them with |.
/// </summary>
public static class RenderingLayerMasks
{
	public static readonly RenderingLayerMask ALL_LAYERS = ~0;
	public static readonly RenderingLayerMask NO_LAYERS = 0;
	public static readonly RenderingLayerMask Default = 1;
	public static readonly RenderingLayerMask LightLayer1 = 2;
	public static readonly RenderingLayerMask LightLayer2 = 4;
	public static readonly RenderingLayerMask LightLayer3 = 8;
	public static readonly RenderingLayerMask LightLayer4 = 16;
	public static readonly RenderingLayerMask LightLayer5 = 32;
	public static readonly RenderingLayerMask LightLayer6 = 64;
	public static readonly RenderingLayerMask LightLayer7 = 128;
}
