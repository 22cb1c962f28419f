/*
 * Serializable settings for tiling: a flag, a parameter name and a per-point amount.
 */
using UnityEngine;

namespace UtilityModule
{
    [System.Serializable]
    public class LineRendererTilingSettings
    {
        [Tooltip("This only tiles aonly the X-Axis")]
        public bool Tiles;
        
        public string TileParameter; 
        public float TilePerPoint;
    }
}
