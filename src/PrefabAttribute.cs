/*
 * Class attribute that records a prefab name and two flags, persistent and child of singleton.
 * Inherited is true, so subclasses of a marked class carry it too.
 */
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class PrefabAttribute : System.Attribute
{
    private string _name;
    private bool _persistent;
    private bool _childOfSingleton;

    /// <summary>
    /// The parameterless form gives an empty name with both flags false.
    /// </summary>
    public PrefabAttribute()
    {
        _name = string.Empty;
        _persistent = false;
        _childOfSingleton = false;
    }

    public PrefabAttribute(string name, bool persistent = false, bool childofSingleton = false)
    {
        _name = name;
        _persistent = persistent;
        _childOfSingleton = childofSingleton;
    }

    public string Name { get { return _name; } }
    public bool Persintent { get { return _persistent; } }
    public bool ChildOfSingleton { get { return _childOfSingleton; } }
}
