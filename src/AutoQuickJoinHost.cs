/*
 * Declares two host choices, MainPlayer at 0 and VirtualPlayer at 1.
 */
using UnityEngine;

public enum AutoQuickJoinHost {
 MainPlayer,
 VirtualPlayer
}
