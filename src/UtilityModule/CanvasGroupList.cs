/*
 * Serializable wrapper holding a list of CanvasGroup references.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UtilityModule
{
    [System.Serializable]
    public class CanvasGroupList 
    {
        public List<CanvasGroup> CanvasGroups; 
    }
}
