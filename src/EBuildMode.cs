/*
 * Defines bit flags where None is 0, Normal is 1 and Demo is 2, so Normal|Demo is 3.
 */
using System;

[Flags, Serializable]
public enum EBuildMode
{
    None,
    Normal,
    Demo
}
