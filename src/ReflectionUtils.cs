/*
 * Reflection helpers for copying matching members between objects and for reading or writing
 * single fields by name. CopyPropsTo gathers the properties and then the fields of both runtime
 * types. It filters source members by readability and by whether they are indexers, then finds
 * each destination member by a case-insensitive name. It writes each value through a boxed copy,
 * so struct destinations are updated too. The field helpers resolve one field by its exact name,
 * including static and non-public fields, and by default throw when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static class ReflectionUtils
{
    /// <summary>
    /// Copies every readable property or field of source onto the destination member whose name
    /// matches ignoring case. Members missing from the destination, or not writable there, are
    /// skipped, and so are indexers. Runtime types are used, so members of derived types take
    /// part. The ref parameter lets a struct destination keep the copied values.
    /// </summary>
    public static void CopyPropsTo<T1, T2>(this T1 source, ref T2 destination)
    {
        var sourceProperties = GetMembers(source.GetType());
        var destProperties = GetMembers(destination.GetType());

        foreach (var sourceProperty in sourceProperties)
        {
            if (!CanRead(sourceProperty)) continue;
            if (!ShouldCopy(sourceProperty)) continue;

            // check whether that property is present in destination
            var targetProperty = destProperties.FirstOrDefault(x => x.Name.ToLower() == sourceProperty.Name.ToLower());

            if (targetProperty == null) continue;
            if (!CanWrite(targetProperty)) continue;

            SetObjectValue(ref destination, targetProperty, GetMemberValue(source, sourceProperty));
        }
    }
    
    /// <summary>
    /// Boxes obj so that reflection writes into one shared instance, then unboxes it back; for a
    /// struct, a write made straight to obj would only change a temporary copy.
    /// </summary>
    private static void SetObjectValue<T>(ref T obj, MemberInfo member, object value)
    {
        object target = obj;
        SetMemberValue(ref target, member, value);
        obj = (T)target;
    }
    
    private static void SetMemberValue<T>(ref T obj, MemberInfo member, object value)
    {
        if (IsProperty(member))
        {
            var property = (PropertyInfo)member;
            // A property with no setter is passed over without any error.
            if (property.SetMethod != null)
                property.SetValue(obj, value);
                 
        }
        else if (IsField(member))
        {
            ((FieldInfo)member).SetValue(obj, value);
        }
    }

    private static object GetMemberValue(object obj, MemberInfo member)
    {
        object value = null;

        if (IsProperty(member))
        {
            var property = (PropertyInfo)member;
            object[] index = null;
            // A one-parameter indexer is read with a single null index argument, and any other
            // property is read with no index.
            if (property.GetIndexParameters().Count() == 1)
                index = new object[1];
            value = property.GetValue(obj, index);
        }
        else if (IsField(member))
        {
            value = ((FieldInfo)member).GetValue(obj);
        }

        return value;
    }

    private static bool CanWrite(MemberInfo member)
    {
        // Fields count as writable, and any other kind of member yields false.
        return IsProperty(member)
            ? ((PropertyInfo)member).CanWrite
            : IsField(member) || false;
    }

    private static bool CanRead(MemberInfo member)
    {
        return IsProperty(member)
            ? ((PropertyInfo)member).CanRead
            : IsField(member) || false;
    }

    private static bool ShouldCopy(MemberInfo member)
    {
        // An indexer has no single value to copy.
        return !IsProperty(member) || ((PropertyInfo)member).GetIndexParameters().Length == 0;
    }

    private static bool IsProperty(MemberInfo member)
    {
        // The member's runtime class is tested, so the subclasses the runtime hands out also
        // match.
        return IsType(member.GetType(), typeof(PropertyInfo));
    }

    private static bool IsField(MemberInfo member)
    {
        return IsType(member.GetType(), typeof(FieldInfo));
    }

    private static bool IsType(Type type, Type targetType)
    {
        return type.Equals(targetType) || type.IsSubclassOf(targetType);
    }

    /// <summary>
    /// Lists public and non-public instance members, but these calls do not return private members
    /// declared on base types.
    /// </summary>
    private static List<MemberInfo> GetMembers(Type type)
    {
        const BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;

        var members = new List<MemberInfo>();


        members.AddRange(type.GetProperties(bindingFlags));
        members.AddRange(type.GetFields(bindingFlags));
        return members;
    }

    
    
    public static T GetFieldValue<T>(this object obj, string fieldName)
    {
        // The cast throws if the stored value is not a T, and a missing field throws from
        // FindField first.
        return (T) FindField(obj.GetType(), fieldName).GetValue(obj);
    }

    public static void SetFieldValue(this object obj, string fieldName, object value)
    {
        FindField(obj.GetType(), fieldName).SetValue(obj, value);
    }

    /// <summary>
    /// Searches instance and static, public and non-public fields by exact name; when none is found
    /// it throws MissingFieldException, or returns null if throwNotFound is false.
    /// </summary>
    public static FieldInfo FindField(this Type type, string fieldName, bool throwNotFound = true)
    {
        if (type == null) throw new ArgumentNullException("type");
        var fieldInfo = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        if (fieldInfo == null && throwNotFound) throw new MissingFieldException(type.FullName, fieldName);
        return fieldInfo;
    }
}
