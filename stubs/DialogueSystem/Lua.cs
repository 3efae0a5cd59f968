// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): Lua, handed to the MoonSharp interpreter.
using System;
using System.Globalization;
using System.Reflection;
using Language.Lua;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        /// <summary>The result of running Lua code.</summary>
        public struct Result
        {
            public LuaValue luaValue;

            public Result(LuaValue luaValue) { this.luaValue = luaValue; }

            public bool hasReturnValue { get { return luaValue != null && !(luaValue is LuaNil); } }
            public bool isString { get { return luaValue is LuaString; } }
            public bool isBool { get { return luaValue is LuaBoolean; } }
            public bool isNumber { get { return luaValue is LuaNumber; } }
            public bool isTable { get { return luaValue is LuaTable; } }

            public string asString { get { return hasReturnValue ? luaValue.ToString() : string.Empty; } }

            public bool asBool
            {
                get
                {
                    if (luaValue is LuaBoolean) return ((LuaBoolean)luaValue).BoolValue;
                    bool b;
                    return bool.TryParse(asString, out b) && b;
                }
            }

            public float asFloat
            {
                get
                {
                    if (luaValue is LuaNumber) return (float)((LuaNumber)luaValue).Number;
                    float f;
                    return float.TryParse(asString, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
                }
            }

            public int asInt
            {
                get
                {
                    if (luaValue is LuaNumber) return (int)((LuaNumber)luaValue).Number;
                    int i;
                    return int.TryParse(asString, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
                }
            }

            public LuaTable asTable { get { return luaValue as LuaTable; } }
        }

        public static readonly Result NoResult = new Result(LuaNil.Nil);

        private static Script script;

        static Lua()
        {
            Engine.Resetting += () => { script = null; };
        }

        /// <summary>The interpreter, created with the four dialogue tables on first use (and after Engine.Reset).</summary>
        internal static Script Script
        {
            get
            {
                if (script == null)
                {
                    // This stub runs Lua in a MoonSharp script with the soft-sandbox core modules,
                    // whereas the add-on by default runs Lua in its own bundled interpreter
                    // (Language.Lua), which is not MoonSharp.
                    script = new Script(CoreModules.Preset_SoftSandbox);
                    script.Options.DebugPrint = s => Debug.Log(s);
                    foreach (var name in new[] { "Actor", "Item", "Variable", "Conversation" })
                        script.Globals[name] = new Table(script);
                    QuestLog.RegisterQuestLogFunctions();
                }
                return script;
            }
        }

        internal static Table Globals { get { return Script.Globals; } }

        internal static Table GetTable(string name)
        {
            var v = Globals.Get(name);
            if (v.Type == DataType.Table) return v.Table;
            var t = new Table(Script);
            Globals[name] = t;
            return t;
        }

        /// <summary>The global table.</summary>
        public static LuaTable Environment { get { return new LuaTable(Globals); } }

        public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            return new Result(RunRaw(luaCode, debug, allowExceptions));
        }

        public static LuaValue RunRaw(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCode)) return LuaNil.Nil;
            if (debug) Debug.Log(string.Format("{0}: Lua({1})", DialogueDebug.Prefix, luaCode));
            try
            {
                return LuaValue.From(Script.DoString(luaCode));
            }
            catch (Exception e)
            {
                if (allowExceptions) throw;
                var ie = e as InterpreterException;
                if (DialogueDebug.LogErrors)
                    Debug.LogError(string.Format("{0}: Lua code '{1}' threw exception '{2}'", DialogueDebug.Prefix, luaCode,
                        ie != null && !string.IsNullOrEmpty(ie.DecoratedMessage) ? ie.DecoratedMessage : e.Message));
                return LuaNil.Nil;
            }
        }

        /// <summary>True if the condition is blank or evaluates to something other than nil and false.</summary>
        public static bool IsTrue(string luaCondition, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCondition) || luaCondition.Trim().Length == 0) return true;
            var v = RunRaw("return " + luaCondition, debug, allowExceptions);
            if (v is LuaNil) return false;
            var b = v as LuaBoolean;
            return b == null || b.BoolValue;
        }

        /// <summary>Makes a C# method a Lua function; Lua numbers come in as the parameter's numeric type.</summary>
        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            if (string.IsNullOrEmpty(functionName) || method == null) return;
            var parameters = method.GetParameters();
            Globals[functionName] = DynValue.NewCallback((ctx, args) =>
            {
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    values[i] = ToClr(i < args.Count ? args[i] : DynValue.Nil, parameters[i].ParameterType);
                object result;
                try { result = method.Invoke(target, values); }
                catch (TargetInvocationException e) { throw e.InnerException ?? e; }
                return method.ReturnType == typeof(void) ? DynValue.Nil : ToDynValue(result);
            }, functionName);
        }

        public static void UnregisterFunction(string functionName)
        {
            if (string.IsNullOrEmpty(functionName)) return;
            Globals[functionName] = DynValue.Nil;
        }

        internal static object ToClr(DynValue v, Type type)
        {
            if (type == typeof(string)) return v.IsNil() ? null : (v.Type == DataType.String ? v.String : v.CastToString());
            if (type == typeof(bool)) return v.CastToBool();
            if (type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(long))
                return Convert.ChangeType(v.CastToNumber() ?? 0d, type, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, v.CastToString(), true);
            if (type == typeof(object)) return v.ToObject();
            return v.IsNil() ? null : v.ToObject(type);
        }

        internal static DynValue ToDynValue(object value)
        {
            if (value == null) return DynValue.Nil;
            if (value is LuaValue) return ((LuaValue)value).ToDynValue();
            if (value is string) return DynValue.NewString((string)value);
            if (value is bool) return DynValue.NewBoolean((bool)value);
            if (value is Enum) return DynValue.NewString(value.ToString());
            if (value is IConvertible) return DynValue.NewNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return DynValue.FromObject(Script, value);
        }
    }
}
