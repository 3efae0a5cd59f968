using System;
using UnityEngine;

/// <summary>A child object with its components, as a prefab or scene holds it (shared by the test kits).</summary>
static class Parts
{
    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    public static GameObject Child(Transform parent, string name) { return Child(parent.gameObject, name); }
}
