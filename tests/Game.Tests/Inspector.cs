using System;
using System.Reflection;

/// <summary>
/// Reads and writes a field or auto-property of any access level, declared on the object's type or a base type,
/// the way the inspector or a prefab would.
/// </summary>
static class Inspector
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    static FieldInfo Field(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, Any) ?? t.GetField("<" + name + ">k__BackingField", Any);
            if (f != null) return f;
        }
        throw new MissingMemberException(target.GetType().Name, name);
    }

    public static void Set(object target, string name, object value) { Field(target, name).SetValue(target, value); }

    public static object Get(object target, string name) { return Field(target, name).GetValue(target); }
}
