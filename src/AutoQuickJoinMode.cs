/*
 * Declares five modes: Off at 0, then online and local public/private variants.
 */
using UnityEngine;

public enum AutoQuickJoinMode
{
    Off,
    OnlinePublic,
    OnlinePrivate,
    LocalPublic,
    LocalPrivate
}
