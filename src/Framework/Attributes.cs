using System;

namespace Framework
{
    /// <summary>
    /// Inspector hint: show the field only when the named member is true. No effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExposeIfAttribute : Attribute
    {
        public ExposeIfAttribute(string memberName)
        {
        }
    }

    /// <summary>
    /// Inspector hint: keep a serialized field out of the inspector. No effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideFieldAttribute : Attribute
    {
    }
}
