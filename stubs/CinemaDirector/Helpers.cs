// Stand-in for the cutscene add-on (CinemaDirector.Helpers): revertable items and their saved state.
using System;
using System.Reflection;
using UnityEngine;

namespace CinemaDirector.Helpers
{
    public interface IRevertable
    {
        RevertInfo[] CacheState();
        RevertMode EditorRevertMode { get; set; }
        RevertMode RuntimeRevertMode { get; set; }
    }

    // One saved value: Revert sets the field or property named MemberName on Instance, or calls the method of that
    // name with Value (an object[] value gives the arguments one by one).
    public class RevertInfo
    {
        public MonoBehaviour MonoBehaviour { get; private set; }
        public object Instance { get; private set; }
        public string MemberName { get; private set; }
        public object Value { get; private set; }

        public RevertInfo(MonoBehaviour monoBehaviour, object obj, string memberName, object value)
        {
            MonoBehaviour = monoBehaviour;
            Instance = obj;
            MemberName = memberName;
            Value = value;
        }

        public void Revert()
        {
            if (Instance == null) return;
            var unityObject = Instance as UnityEngine.Object;
            if (!ReferenceEquals(unityObject, null) && unityObject == null) return;

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var args = Value as object[] ?? new object[] { Value };
            for (Type t = Instance.GetType(); t != null; t = t.BaseType)
            {
                var property = t.GetProperty(MemberName, flags);
                if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(Instance, Value, null);
                    return;
                }
                var field = t.GetField(MemberName, flags);
                if (field != null)
                {
                    field.SetValue(Instance, Value);
                    return;
                }
                foreach (var method in t.GetMethods(flags))
                {
                    if (method.Name != MemberName || method.IsGenericMethodDefinition) continue;
                    if (method.GetParameters().Length != args.Length) continue;
                    method.Invoke(Instance, args);
                    return;
                }
            }
            Debug.LogWarning("RevertInfo: no member " + MemberName + " on " + Instance.GetType().FullName);
        }
    }
}
