/*
 * Serializable UnityEvent carrying one bool argument.
 */
using UnityEngine.Events;

namespace UtilityModule
{
    [System.Serializable]
    public class UnityEventWithBool : UnityEvent<bool>
    {
    }
}
