using System;

/// <summary>
/// Marks a static field of EditorPreferences as an editor preference in the given category. No
/// effect at run time: the build uses the fields' initial values.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EditorPreferenceAttribute : Attribute
{
    public EditorPreferenceAttribute(string category)
    {
    }
}
