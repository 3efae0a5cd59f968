// Stand-in for NodeCanvas (NodeCanvas.Framework): blackboard variables, the Blackboard component and BBParameter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    // A named value on a blackboard.
    [Serializable]
    public abstract class Variable
    {
        [SerializeField] string _name;

        public string name { get { return _name; } set { _name = value; } }
        public object value { get { return objectValue; } set { objectValue = value; } }
        public abstract Type varType { get; }
        protected abstract object objectValue { get; set; }

        // value as the given type: the same object when it is one, a converted number or string otherwise.
        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
            {
                if (type.IsValueType) result = Activator.CreateInstance(type);
                return true;
            }
            if (type.IsInstanceOfType(value)) { result = value; return true; }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
            {
                try { result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture); return true; }
                catch (Exception) { }
            }
            return false;
        }
    }

    [Serializable]
    public class Variable<T> : Variable
    {
        [SerializeField] T _value;

        public Variable() { }
        public Variable(string name, T value) { this.name = name; _value = value; }

        public new T value { get { return _value; } set { _value = value; } }
        public override Type varType { get { return typeof(T); } }

        protected override object objectValue
        {
            get { return _value; }
            set
            {
                object converted;
                if (TryConvert(value, typeof(T), out converted)) _value = (T)converted;
                else Debug.LogError("Blackboard variable '" + name + "' of type " + typeof(T).Name + " can't take a value of type " + value.GetType().Name);
            }
        }
    }

    public interface IBlackboard
    {
        string name { get; set; }
        Variable GetVariable(string varName);
        Variable<T> GetVariable<T>(string varName);
        T GetValue<T>(string varName);
        Variable SetValue(string varName, object value);
        Variable AddVariable(string varName, object value);
        Variable AddVariable(string varName, Type type);
    }

    // The blackboard component: variables by name.
    public class Blackboard : MonoBehaviour, IBlackboard
    {
        [SerializeField] List<Variable> _variables = new List<Variable>();

        // Null when there is no variable of that name.
        public Variable GetVariable(string varName)
        {
            for (int i = 0; i < _variables.Count; i++)
                if (_variables[i].name == varName) return _variables[i];
            return null;
        }

        public Variable<T> GetVariable<T>(string varName) { return GetVariable(varName) as Variable<T>; }

        // default(T) when there is no variable of that name.
        public T GetValue<T>(string varName)
        {
            var v = GetVariable(varName);
            object result;
            if (v == null || !Variable.TryConvert(v.value, typeof(T), out result)) return default(T);
            return (T)result;
        }

        // Sets the variable's value, adding the variable when there is none of that name.
        public Variable SetValue(string varName, object value)
        {
            var v = GetVariable(varName);
            if (v == null) return AddVariable(varName, value);
            v.value = value;
            return v;
        }

        public Variable AddVariable(string varName, object value)
        {
            var v = AddVariable(varName, value != null ? value.GetType() : typeof(object));
            v.value = value;
            return v;
        }

        // A variable of that name and type is given back as it is; one of another type is replaced.
        public Variable AddVariable(string varName, Type type)
        {
            var old = GetVariable(varName);
            if (old != null)
            {
                if (old.varType == type) return old;
                _variables.Remove(old);
            }
            var v = (Variable)Activator.CreateInstance(typeof(Variable<>).MakeGenericType(type));
            v.name = varName;
            _variables.Add(v);
            return v;
        }
    }

    // A task or node field that holds its own value or is bound, by name, to a blackboard variable.
    [Serializable]
    public abstract class BBParameter
    {
        [SerializeField] string _name;
        [NonSerialized] IBlackboard _bb;

        // The bound variable's name: null when not bound, empty when bound to none.
        public string name { get { return _name; } set { _name = value; } }
        public IBlackboard bb { get { return _bb; } set { _bb = value; } }
        public bool useBlackboard
        {
            get { return _name != null; }
            set { if (!value) _name = null; else if (_name == null) _name = string.Empty; }
        }
        public bool isNone { get { return _name == string.Empty; } }
        public bool isNull { get { var v = value; return v == null || (v is UnityEngine.Object && (UnityEngine.Object)v == null); } }
        public Variable varRef { get { return _name != null && _name.Length > 0 && _bb != null ? _bb.GetVariable(_name) : null; } }
        public object value { get { return objectValue; } set { objectValue = value; } }
        public abstract Type varType { get; }
        protected abstract object objectValue { get; set; }

        protected bool writesBlackboard { get { return _name != null && _name.Length > 0 && _bb != null; } }

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        // Gives the BBParameter fields of a task or node an instance when null (create) and binds them to bb.
        internal static void SetBBFields(object owner, IBlackboard bb, bool create)
        {
            var type = owner.GetType();
            FieldInfo[] fields;
            if (!s_fields.TryGetValue(type, out fields))
            {
                var list = new List<FieldInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(flags))
                        if (typeof(BBParameter).IsAssignableFrom(f.FieldType)) list.Add(f);
                fields = list.ToArray();
                s_fields[type] = fields;
            }
            foreach (var f in fields)
            {
                var p = (BBParameter)f.GetValue(owner);
                if (p == null)
                {
                    if (!create || f.FieldType.IsAbstract) continue;
                    p = (BBParameter)Activator.CreateInstance(f.FieldType);
                    f.SetValue(owner, p);
                }
                p._bb = bb;
            }
        }
    }

    [Serializable]
    public class BBParameter<T> : BBParameter
    {
        [SerializeField] protected T _value;

        public BBParameter() { }
        public BBParameter(T value) { _value = value; }

        // The bound variable's value when bound to an existing variable, else the parameter's own value.
        public new T value
        {
            get
            {
                var v = varRef;
                if (v == null) return _value;
                object result;
                return Variable.TryConvert(v.value, typeof(T), out result) ? (T)result : default(T);
            }
            set
            {
                // A bound parameter writes its blackboard, adding the variable when absent.
                if (writesBlackboard) bb.SetValue(name, value);
                else _value = value;
            }
        }

        public override Type varType { get { return typeof(T); } }

        protected override object objectValue
        {
            get { return value; }
            set
            {
                object converted;
                if (Variable.TryConvert(value, typeof(T), out converted)) this.value = (T)converted;
                else throw new InvalidCastException("Can't set a " + value.GetType().Name + " to a BBParameter<" + typeof(T).Name + ">");
            }
        }

        public static implicit operator BBParameter<T>(T value) { return new BBParameter<T>(value); }

        public override string ToString()
        {
            if (isNone) return "NONE";
            if (useBlackboard) return "$" + name;
            var v = value;
            return isNull ? "NULL" : v.ToString();
        }
    }
}

namespace NodeCanvas.Framework.Internal
{
    // A BBParameter of any type (object).
    [Serializable]
    public class BBObjectParameter : BBParameter<object>
    {
        public BBObjectParameter() { }
        public BBObjectParameter(object value) : base(value) { }
    }
}
