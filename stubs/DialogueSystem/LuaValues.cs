// Stand-in for the dialogue add-on's Lua values (Language.Lua): thin wrappers over MoonSharp values.
using System.Collections.Generic;
using System.Globalization;
using MoonSharp.Interpreter;

namespace Language.Lua
{
    /// <summary>A Lua value as the save code walks it.</summary>
    public abstract class LuaValue
    {
        /// <summary>The plain value: null, bool, double, string, or the wrapper itself for tables and functions.</summary>
        public abstract object Value { get; }

        /// <summary>
        /// Here every value is a thin wrapper that converts to and from a MoonSharp DynValue, and
        /// tables stay live views of a MoonSharp Table; in the add-on these Language.Lua classes
        /// are the value types of its own interpreter, with no MoonSharp behind them.
        /// </summary>
        internal abstract DynValue ToDynValue();

        internal static LuaValue From(DynValue v)
        {
            if (v == null) return LuaNil.Nil;
            if (v.Type == DataType.Tuple) v = v.Tuple.Length > 0 ? v.Tuple[0] : DynValue.Nil;
            switch (v.Type)
            {
                case DataType.Boolean: return v.Boolean ? LuaBoolean.True : LuaBoolean.False;
                case DataType.Number: return new LuaNumber(v.Number);
                case DataType.String: return new LuaString(v.String);
                case DataType.Table: return new LuaTable(v.Table);
                case DataType.Function:
                case DataType.ClrFunction: return new LuaFunction(v);
                case DataType.UserData: return new LuaUserdata(v);
                default: return LuaNil.Nil;
            }
        }
    }

    public class LuaNil : LuaValue
    {
        public static readonly LuaNil Nil = new LuaNil();
        private LuaNil() { }
        public override object Value { get { return null; } }
        internal override DynValue ToDynValue() { return DynValue.Nil; }
        public override string ToString() { return "nil"; }
    }

    public class LuaBoolean : LuaValue
    {
        public static readonly LuaBoolean True = new LuaBoolean(true);
        public static readonly LuaBoolean False = new LuaBoolean(false);
        public bool BoolValue { get; private set; }
        public LuaBoolean(bool value) { BoolValue = value; }
        public override object Value { get { return BoolValue; } }
        internal override DynValue ToDynValue() { return DynValue.NewBoolean(BoolValue); }
        public override string ToString() { return BoolValue ? "true" : "false"; }
        public override bool Equals(object obj) { var o = obj as LuaBoolean; return o != null && o.BoolValue == BoolValue; }
        public override int GetHashCode() { return BoolValue.GetHashCode(); }
    }

    public class LuaNumber : LuaValue
    {
        public double Number { get; private set; }
        public LuaNumber(double number) { Number = number; }
        public override object Value { get { return Number; } }
        internal override DynValue ToDynValue() { return DynValue.NewNumber(Number); }
        public override string ToString() { return Number.ToString(CultureInfo.InvariantCulture); }
        public override bool Equals(object obj) { var o = obj as LuaNumber; return o != null && o.Number.Equals(Number); }
        public override int GetHashCode() { return Number.GetHashCode(); }
    }

    public class LuaString : LuaValue
    {
        public string Text { get; private set; }
        public LuaString(string text) { Text = text ?? string.Empty; }
        public override object Value { get { return Text; } }
        internal override DynValue ToDynValue() { return DynValue.NewString(Text); }
        public override string ToString() { return Text; }
        public override bool Equals(object obj) { var o = obj as LuaString; return o != null && o.Text == Text; }
        public override int GetHashCode() { return Text.GetHashCode(); }
    }

    /// <summary>A live view of an interpreter table: the array part (keys 1..n) and the other pairs.</summary>
    public class LuaTable : LuaValue
    {
        internal readonly Table table;
        internal LuaTable(Table table) { this.table = table; }

        public override object Value { get { return this; } }
        internal override DynValue ToDynValue() { return DynValue.NewTable(table); }

        /// <summary>Number of consecutive values from key 1 on.</summary>
        public int Length
        {
            get
            {
                int n = 0;
                while (!table.Get(n + 1).IsNil()) n++;
                return n;
            }
        }

        /// <summary>Number of values in the table.</summary>
        public int Count
        {
            get { int n = 0; foreach (var p in table.Pairs) if (!p.Value.IsNil()) n++; return n; }
        }

        /// <summary>The values at keys 1..Length, in order.</summary>
        public IEnumerable<LuaValue> ListValues
        {
            get
            {
                var list = new List<LuaValue>();
                int n = Length;
                for (int i = 1; i <= n; i++) list.Add(From(table.Get(i)));
                return list;
            }
        }

        /// <summary>Every pair not in ListValues.</summary>
        public Dictionary<LuaValue, LuaValue> KeyValuePairs
        {
            get
            {
                int n = Length;
                var dict = new Dictionary<LuaValue, LuaValue>();
                foreach (var pair in table.Pairs)
                {
                    if (pair.Value.IsNil()) continue;
                    if (pair.Key.Type == DataType.Number)
                    {
                        double k = pair.Key.Number;
                        if (k >= 1 && k <= n && k == System.Math.Floor(k)) continue;
                    }
                    dict[From(pair.Key)] = From(pair.Value);
                }
                return dict;
            }
        }

        public LuaValue GetValue(string name) { return From(table.Get(name)); }
        public LuaValue GetValue(int index) { return From(table.Get(index)); }
        public LuaValue GetValue(LuaValue key) { return From(table.Get(key.ToDynValue())); }
        public void SetNameValue(string name, LuaValue value) { table.Set(name, value == null ? DynValue.Nil : value.ToDynValue()); }

        public override bool Equals(object obj) { var o = obj as LuaTable; return o != null && ReferenceEquals(o.table, table); }
        public override int GetHashCode() { return table.GetHashCode(); }
        public override string ToString() { return "Table"; }
    }

    public class LuaFunction : LuaValue
    {
        private readonly DynValue function;
        internal LuaFunction(DynValue function) { this.function = function; }
        public override object Value { get { return this; } }
        internal override DynValue ToDynValue() { return function; }
        public override string ToString() { return "Function"; }
    }

    public class LuaUserdata : LuaValue
    {
        private readonly DynValue userdata;
        internal LuaUserdata(DynValue userdata) { this.userdata = userdata; }
        public override object Value { get { return userdata.UserData != null ? userdata.UserData.Object : null; } }
        internal override DynValue ToDynValue() { return userdata; }
        public override string ToString() { var v = Value; return v != null ? v.ToString() : "nil"; }
    }
}
