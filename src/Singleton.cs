using System;
using UnityEngine;

/// <summary>
/// Base of the game's singletons. Instance finds the object, else instantiates the [Prefab] prefab, else makes a
/// new object; a [Prefab] marked persistent survives scene loads, and one marked child of singleton is parented
/// under "Singletons". Declares no engine messages: subclasses keep their own Awake and OnDestroy.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T _instance = null;

    public static T Instance {
        get {
            Type t = typeof(T);

            if(_instance == null) {
                _instance = (T)FindObjectOfType(t);
                if(_instance == null) {
                    PrefabAttribute attribute = (PrefabAttribute)Attribute.GetCustomAttribute(t, typeof(PrefabAttribute));
                    GameObject instanceGO = GameObject.Find(t.ToString());
                    if(instanceGO == null && attribute != null && attribute.Name != string.Empty) {
                        UnityEngine.Object prefab = Resources.Load(attribute.Name, typeof(GameObject));
                        if(prefab != null) {
                            instanceGO = (GameObject)Instantiate(prefab);
                            // The clone's name ends with "(Clone)": drop it, as GameManager does.
                            instanceGO.name = instanceGO.name.Remove(instanceGO.name.Length - 7, 7);
                        }
                        else {
                            Debug.LogError("Singleton: no prefab " + attribute.Name + " for " + t.Name);
                        }
                    }
                    if(instanceGO == null) {
                        instanceGO = new GameObject(t.ToString());
                    }
                    _instance = instanceGO.GetComponent<T>();
                    if(_instance == null) {
                        _instance = instanceGO.AddComponent<T>();
                    }
                    if(attribute != null && attribute.ChildOfSingleton) {
                        GameObject singletonObject = GameObject.Find("Singletons");
                        if(singletonObject == null) {
                            singletonObject = new GameObject("Singletons");
                            DontDestroyOnLoad(singletonObject);
                        }
                        _instance.transform.SetParent(singletonObject.transform);
                    }
                    else if(attribute != null && attribute.Persintent) {
                        DontDestroyOnLoad(_instance.gameObject);
                    }
                }
                else {
                    int nrOfInstances = FindObjectsOfType(t).Length;
                    if(nrOfInstances > 1) {
                        Debug.LogError("Singleton: there are " + nrOfInstances + " of " + t.Name);
                        throw new Exception("Too many (" + nrOfInstances + ") prefab singletons of type: " + t.Name);
                    }
                }
            }
            return _instance;
        }
    }
}
