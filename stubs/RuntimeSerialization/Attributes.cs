// Stand-in for Voxel Busters Runtime Serialization (VoxelBusters.RuntimeSerialization): attributes and interfaces.
using System;

namespace VoxelBusters.RuntimeSerialization
{
    // Marks a type whose data RSManager saves. saveFields: the public fields and the fields marked
    // [SerializeField] or [RuntimeSerializeField] (when false: only [RuntimeSerializeField] fields);
    // saveBaseClasses: the fields declared by base classes too. Types that implement IRuntimeSerializable
    // are saved through their own WriteSerializationData/ReadSerializationData instead.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    public sealed class RuntimeSerializableAttribute : Attribute
    {
        public RuntimeSerializableAttribute(bool saveFields = true, bool saveBaseClasses = true, bool saveChildren = true,
            bool useParameterlessConstructor = false)
        {
            SaveFields = saveFields;
            SaveBaseClasses = saveBaseClasses;
            SaveChildren = saveChildren;
            UseParameterlessConstructor = useParameterlessConstructor;
        }

        public RuntimeSerializableAttribute(Type objectType, bool saveFields, bool saveBaseClasses)
        {
            ObjectType = objectType;
            SaveFields = saveFields;
            SaveBaseClasses = saveBaseClasses;
            SaveChildren = true;
        }

        public Type ObjectType { get; private set; }
        public bool SaveFields { get; private set; }
        public bool SaveBaseClasses { get; private set; }
        public bool SaveChildren { get; private set; }
        public bool UseParameterlessConstructor { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RuntimeSerializeFieldAttribute : Attribute { }

    // An object that writes and reads its own data.
    public interface IRuntimeSerializable
    {
        string UniqueID { get; }
        void WriteSerializationData(RuntimeSerializationInfo _info);
        object ReadSerializationData(RuntimeSerializationInfo _info);
    }

    // A type that gives the instance to read into through a static method
    // `public static object CreateInstance(RuntimeSerializationInfo info)`, found by reflection.
    public interface IRuntimeSerializableActivator { }
}
