/*
 * A serializable UnityEvent<int>, so int events show in the inspector.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class UnityEventWithInt : UnityEvent<int>
{
}
