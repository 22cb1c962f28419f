/*
 * Defines a serializable platform choice where Standalone is 0 and STEAM is 1.
 */
using System;

[Serializable]
public enum EPlatform
{
    Standalone,
    STEAM
}
