/*
 * Serializable UnityEvent carrying one int argument.
 */
using UnityEngine.Events;

namespace UtilityModule
{
    [System.Serializable]
    public class UnityEventWithInt: UnityEvent<int>
    {
    }
}
