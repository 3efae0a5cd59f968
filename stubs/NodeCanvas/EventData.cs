// Stand-in for NodeCanvas (ParadoxNotion): an event sent to a graph, by name, with or without a value.
namespace ParadoxNotion
{
    public class EventData
    {
        public string name;
        public object value { get { return GetValue(); } }
        public EventData(string name) { this.name = name; }
        protected virtual object GetValue() { return null; }
    }

    public class EventData<T> : EventData
    {
        public new T value;
        public EventData(string name, T value) : base(name) { this.value = value; }
        protected override object GetValue() { return value; }
    }
}
