/*
 * Serializable UnityEvent carrying one float argument.
 */
using UnityEngine.Events;

namespace UtilityModule
{
    [System.Serializable]
    public class UnityEventWithFloat : UnityEvent<float>
    {
    }
}
