// Stand-in for Voxel Busters Runtime Serialization (VoxelBusters.RuntimeSerialization): RSManager and RuntimeSerializationInfo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VoxelBusters.RuntimeSerialization
{
    // Objects to text and back. The text is JSON: an object whose runtime type differs from the declared one is
    // written as {"$type": name, "$value": data}; lists and arrays as arrays; dictionaries as arrays of [key, value];
    // enums by name; DateTime in round-trip form; a Sprite as its rectangle, pivot, scale and texture (pixels as PNG);
    // other engine objects (UnityEngine.Object) that are not IRuntimeSerializable are not data and are left out. Values are written in full (no shared references).
    public static class RSManager
    {
        public static string Serialize(object value)
        {
            return Writer.Write(value, typeof(object)).ToString(Formatting.None);
        }

        // Reads the data into targetObject when one is given (an IRuntimeSerializable reads through its own
        // ReadSerializationData; a dictionary keeps its entries' objects and fills them), else into a new object.
        // key names the data in the engine's store; the stand-in keeps no store and does not use it.
        public static T DeserializeData<T>(string serializationData, string key = null, T targetObject = default(T))
        {
            if (serializationData == null) return targetObject;
            JToken token;
            using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(serializationData)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                token = JToken.ReadFrom(reader);
            }
            object result = Reader.Read(token, typeof(T), targetObject);
            return result == null ? default(T) : (T)result;
        }
    }

    // The values an IRuntimeSerializable writes and reads by name.
    public class RuntimeSerializationInfo
    {
        readonly Dictionary<string, JToken> m_Values;

        internal RuntimeSerializationInfo(Type objectType, Dictionary<string, JToken> values)
        {
            ObjectType = objectType;
            m_Values = values;
        }

        public Type ObjectType { get; private set; }

        internal Dictionary<string, JToken> Values { get { return m_Values; } }

        // rebuildObjectReference is accepted; every value is written in full.
        public void AddValue<T>(string name, T value, bool rebuildObjectReference = false)
        {
            m_Values[name] = Writer.Write(value, typeof(T));
        }

        // Gives default(T) when no value has that name.
        public T GetValue<T>(string name, bool rebuildObjectReference = false)
        {
            JToken token;
            if (!m_Values.TryGetValue(name, out token)) return default(T);
            object result = Reader.Read(token, typeof(T), null);
            return result == null ? default(T) : (T)result;
        }

        public bool ContainsValue(string name) { return m_Values.ContainsKey(name); }
    }

    static class Members
    {
        const string TypeKey = "$type";
        const string ValueKey = "$value";

        internal static string TypeName(Type type) { return type.FullName + ", " + type.Assembly.GetName().Name; }

        internal static Type ResolveType(string name)
        {
            Type type = Type.GetType(name, false);
            if (type != null) return type;
            int comma = name.LastIndexOf(", ", StringComparison.Ordinal);
            string fullName = comma > 0 ? name.Substring(0, comma) : name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName, false);
                if (type != null) return type;
            }
            throw new InvalidOperationException("RuntimeSerialization: unknown type " + name);
        }

        internal static JObject Wrap(Type type, JToken value)
        {
            JObject o = new JObject();
            o[TypeKey] = TypeName(type);
            o[ValueKey] = value;
            return o;
        }

        internal static bool IsWrapped(JToken token, out Type type, out JToken value)
        {
            JObject o = token as JObject;
            if (o != null && o.Count == 2 && o[TypeKey] != null && o.Property(ValueKey) != null)
            {
                type = ResolveType((string)o[TypeKey]);
                value = o[ValueKey];
                return true;
            }
            type = null;
            value = null;
            return false;
        }

        internal static bool IsEngineObject(Type type)
        {
            if (type == typeof(UnityEngine.Sprite)) return false;
            for (Type t = type; t != null; t = t.BaseType)
                if (t.FullName == "UnityEngine.Object") return true;
            return false;
        }

        internal static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        internal static Type ListElementType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        internal static Type[] DictionaryTypes(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return type.GetGenericArguments();
            return null;
        }

        // The fields that are saved for a type that is not IRuntimeSerializable.
        internal static List<FieldInfo> SavedFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            RuntimeSerializableAttribute attribute = (RuntimeSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(RuntimeSerializableAttribute), false);
            // A plain struct (the engine's value types) keeps every field.
            bool everyField = attribute == null && type.IsValueType;
            bool saveFields = attribute == null || attribute.SaveFields;
            bool saveBaseClasses = attribute == null || attribute.SaveBaseClasses;
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (t != type && (!saveBaseClasses || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal)))) break;
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    bool marked = field.IsDefined(typeof(RuntimeSerializeFieldAttribute), true);
                    bool unityField = field.IsPublic || IsDefinedByName(field, "UnityEngine.SerializeField");
                    if (everyField || marked || (saveFields && unityField)) fields.Add(field);
                }
            }
            return fields;
        }

        static bool IsDefinedByName(FieldInfo field, string attributeName)
        {
            foreach (object a in field.GetCustomAttributes(true))
                if (a.GetType().FullName == attributeName) return true;
            return false;
        }

        // Saved fields by key: the field's name, or "Type.name" for a base class field of a name already taken.
        internal static List<KeyValuePair<string, FieldInfo>> KeyedFields(Type type)
        {
            List<KeyValuePair<string, FieldInfo>> keyed = new List<KeyValuePair<string, FieldInfo>>();
            HashSet<string> taken = new HashSet<string>();
            foreach (FieldInfo field in SavedFields(type))
            {
                string key = taken.Contains(field.Name) ? field.DeclaringType.Name + "." + field.Name : field.Name;
                taken.Add(key);
                keyed.Add(new KeyValuePair<string, FieldInfo>(key, field));
            }
            return keyed;
        }

        internal static object NewInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    static class Writer
    {
        internal static JToken Write(object value, Type declaredType)
        {
            if (value == null) return JValue.CreateNull();
            Type type = value.GetType();
            if (Members.IsEngineObject(type) && !(value is IRuntimeSerializable)) return JValue.CreateNull();
            JToken data = WriteData(value, type);
            if (type != declaredType && !(Nullable.GetUnderlyingType(declaredType) == type)) return Members.Wrap(type, data);
            return data;
        }

        static JToken WriteData(object value, Type type)
        {
            if (type.IsEnum) return new JValue(value.ToString());
            if (type == typeof(DateTime)) return new JValue(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
            if (Members.IsSimple(type)) return new JValue(value);

            UnityEngine.Sprite sprite = value as UnityEngine.Sprite;
            if (sprite != null)
            {
                UnityEngine.Rect r = sprite.rect;
                return new JObject(
                    new JProperty("rect", new JArray(r.x, r.y, r.width, r.height)),
                    new JProperty("pivot", new JArray(sprite.pivot.x / r.width, sprite.pivot.y / r.height)),
                    new JProperty("pixelsPerUnit", sprite.pixelsPerUnit),
                    new JProperty("texture", sprite.texture != null ? Convert.ToBase64String(sprite.texture.EncodeToPNG()) : null));
            }

            IRuntimeSerializable serializable = value as IRuntimeSerializable;
            if (serializable != null)
            {
                RuntimeSerializationInfo info = new RuntimeSerializationInfo(type, new Dictionary<string, JToken>());
                serializable.WriteSerializationData(info);
                JObject o = new JObject();
                foreach (KeyValuePair<string, JToken> pair in info.Values) o[pair.Key] = pair.Value;
                return o;
            }

            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JArray array = new JArray();
                foreach (object item in (Array)value) array.Add(Write(item, element));
                return array;
            }

            Type listElement = Members.ListElementType(type);
            if (listElement != null)
            {
                JArray array = new JArray();
                foreach (object item in (IList)value) array.Add(Write(item, listElement));
                return array;
            }

            Type[] dictionaryTypes = Members.DictionaryTypes(type);
            if (dictionaryTypes != null)
            {
                JArray array = new JArray();
                foreach (DictionaryEntry entry in (IDictionary)value)
                    array.Add(new JArray(Write(entry.Key, dictionaryTypes[0]), Write(entry.Value, dictionaryTypes[1])));
                return array;
            }

            JObject fields = new JObject();
            foreach (KeyValuePair<string, FieldInfo> field in Members.KeyedFields(type))
            {
                object fieldValue = field.Value.GetValue(value);
                if (fieldValue != null && Members.IsEngineObject(fieldValue.GetType()) && !(fieldValue is IRuntimeSerializable)) continue;
                fields[field.Key] = Write(fieldValue, field.Value.FieldType);
            }
            return fields;
        }
    }

    static class Reader
    {
        internal static object Read(JToken token, Type declaredType, object existing)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            Type type = declaredType;
            Type wrappedType;
            JToken data;
            if (Members.IsWrapped(token, out wrappedType, out data)) type = wrappedType;
            else data = token;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) type = underlying;
            if (existing != null && !type.IsInstanceOfType(existing)) existing = null;
            return ReadData(data, type, existing);
        }

        static object ReadData(JToken data, Type type, object existing)
        {
            if (data.Type == JTokenType.Null) return null;
            if (type.IsEnum) return Enum.Parse(type, (string)data);
            if (type == typeof(DateTime)) return DateTime.Parse((string)data, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (Members.IsSimple(type)) return data.ToObject(type);

            if (type == typeof(UnityEngine.Sprite))
            {
                JArray r = (JArray)data["rect"], pivot = (JArray)data["pivot"];
                UnityEngine.Texture2D texture = null;
                if (data["texture"].Type != JTokenType.Null)
                {
                    texture = new UnityEngine.Texture2D(2, 2);
                    texture.LoadImage(Convert.FromBase64String((string)data["texture"]));
                }
                return UnityEngine.Sprite.Create(texture, new UnityEngine.Rect((float)r[0], (float)r[1], (float)r[2], (float)r[3]),
                    new UnityEngine.Vector2((float)pivot[0], (float)pivot[1]), (float)data["pixelsPerUnit"]);
            }

            if (typeof(IRuntimeSerializable).IsAssignableFrom(type))
            {
                Dictionary<string, JToken> values = new Dictionary<string, JToken>();
                foreach (KeyValuePair<string, JToken> pair in (JObject)data) values[pair.Key] = pair.Value;
                RuntimeSerializationInfo info = new RuntimeSerializationInfo(type, values);
                object instance = existing;
                if (instance == null && typeof(IRuntimeSerializableActivator).IsAssignableFrom(type))
                {
                    MethodInfo create = type.GetMethod("CreateInstance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy,
                        null, new[] { typeof(RuntimeSerializationInfo) }, null);
                    if (create != null) instance = create.Invoke(null, new object[] { info });
                }
                if (instance == null) instance = Members.NewInstance(type);
                object read = ((IRuntimeSerializable)instance).ReadSerializationData(info);
                return read ?? instance;
            }

            if (type.IsArray)
            {
                JArray items = (JArray)data;
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Read(items[i], element, null), i);
                return array;
            }

            Type listElement = Members.ListElementType(type);
            if (listElement != null)
            {
                IList list = (IList)(existing ?? Activator.CreateInstance(type));
                list.Clear();
                foreach (JToken item in (JArray)data) list.Add(Read(item, listElement, null));
                return list;
            }

            Type[] dictionaryTypes = Members.DictionaryTypes(type);
            if (dictionaryTypes != null)
            {
                IDictionary dictionary = (IDictionary)(existing ?? Activator.CreateInstance(type));
                foreach (JToken item in (JArray)data)
                {
                    object key = Read(item[0], dictionaryTypes[0], null);
                    object current = dictionary.Contains(key) ? dictionary[key] : null;
                    bool fill = current != null && !current.GetType().IsValueType && !(current is string);
                    dictionary[key] = Read(item[1], dictionaryTypes[1], fill ? current : null);
                }
                return dictionary;
            }

            object target = existing ?? Members.NewInstance(type);
            JObject fields = (JObject)data;
            foreach (KeyValuePair<string, FieldInfo> field in Members.KeyedFields(type))
            {
                JToken value = fields[field.Key];
                if (value == null) continue;
                field.Value.SetValue(target, Read(value, field.Value.FieldType, null));
            }
            return target;
        }
    }
}
