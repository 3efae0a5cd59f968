using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.Dev.UniqueIdentifier
{
    /// <summary>
    /// The save half of the unique-identifier test object: its plain values go into the scene's save data.
    /// </summary>
    public partial class internalID
    {
        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            _info.AddValue<int>("a", a);
            _info.AddValue<float>("d", d);
            _info.AddValue<float>("td", td);
        }

        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            a = _info.GetValue<int>("a");
            d = _info.GetValue<float>("d");
            td = _info.GetValue<float>("td");
            return this;
        }
    }
}
