// Stand-in for NodeCanvas (NodeCanvas.Framework): graphs, nodes, connections and the graph owner behaviour.
using System;
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Framework
{
    // A graph's data: its named nodes, the connections between them and its prime (start) node. Graphs are
    // assets in the add-on; here a test or the host adds the nodes (AddNode, ConnectNodes).
    [Serializable]
    public abstract class Graph
    {
        [SerializeField] string _name;
        [SerializeField] List<Node> _nodes = new List<Node>();
        [SerializeField] Node _primeNode;
        [NonSerialized] Component _agent;
        [NonSerialized] IBlackboard _blackboard;
        [NonSerialized] bool _running;
        [NonSerialized] bool _paused;
        [NonSerialized] List<EventData> _receivedEvents;

        public string name { get { return _name; } set { _name = value; } }
        public List<Node> allNodes { get { return _nodes; } }
        public Node primeNode { get { return _primeNode; } set { _primeNode = value; } }
        public Component agent { get { return _agent; } }
        public IBlackboard blackboard { get { return _blackboard; } }
        public bool isRunning { get { return _running; } }
        public bool isPaused { get { return _paused; } }

        // Own API (not the add-on's): the events the graph got while running, oldest first.
        public List<EventData> receivedEvents
        {
            get { if (_receivedEvents == null) _receivedEvents = new List<EventData>(); return _receivedEvents; }
        }

        // Own API: adds a node of that name; the first node added becomes the prime node.
        public T AddNode<T>(string name) where T : Node, new()
        {
            var node = new T();
            node.name = name;
            node.graph = this;
            _nodes.Add(node);
            if (_primeNode == null) _primeNode = node;
            return node;
        }

        public Connection ConnectNodes(Node sourceNode, Node targetNode)
        {
            var c = new Connection { sourceNode = sourceNode, targetNode = targetNode };
            sourceNode.outConnections.Add(c);
            targetNode.inConnections.Add(c);
            return c;
        }

        // The first node of type T with that name, or null.
        public T GetNodeWithName<T>(string name) where T : Node
        {
            foreach (var n in _nodes)
            {
                var t = n as T;
                if (t != null && t.name == name) return t;
            }
            return null;
        }

        // Starts the graph, or resumes it when paused.
        public void StartGraph(Component agent, IBlackboard blackboard)
        {
            if (_running) return;
            _agent = agent;
            _blackboard = blackboard;
            _running = true;
            if (_paused)
            {
                _paused = false;
                return;
            }
            OnGraphStarted();
        }

        public void Pause()
        {
            if (!_running) return;
            _running = false;
            _paused = true;
        }

        public void Stop(bool success = true)
        {
            if (!_running && !_paused) return;
            _running = false;
            _paused = false;
            OnGraphStoped();
        }

        // An event reaches the graph only while it runs.
        public void SendEvent(EventData eventData)
        {
            if (!_running || eventData == null) return;
            receivedEvents.Add(eventData);
        }

        protected virtual void OnGraphStarted() { }
        protected virtual void OnGraphStoped() { }
    }

    [Serializable]
    public abstract class Node
    {
        [SerializeField] string _name;
        [SerializeField] Graph _graph;
        [SerializeField] List<Connection> _in = new List<Connection>();
        [SerializeField] List<Connection> _out = new List<Connection>();
        Status _status = Status.Resting;

        // Null BBParameter fields get an instance, as the editor gives them.
        protected Node() { BBParameter.SetBBFields(this, null, true); }

        public string name
        {
            get
            {
                if (!string.IsNullOrEmpty(_name)) return _name;
                var a = (NameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NameAttribute));
                return a != null ? a.name : GetType().Name;
            }
            set { _name = value; }
        }

        public Graph graph { get { return _graph; } set { _graph = value; } }
        public List<Connection> inConnections { get { return _in; } }
        public List<Connection> outConnections { get { return _out; } }
        public Status status { get { return _status; } protected set { _status = value; } }

        // Binds the node's BBParameter fields to the blackboard and runs OnExecute; the result is the node's status.
        public Status Execute(Component agent, IBlackboard blackboard)
        {
            BBParameter.SetBBFields(this, blackboard, false);
            _status = OnExecute(agent, blackboard);
            return _status;
        }

        // Back to Resting (OnReset), and the nodes below it when recursively.
        public void Reset(bool recursively = true)
        {
            if (_status == Status.Resting) return;
            _status = Status.Resting;
            OnReset();
            if (recursively)
                foreach (var c in _out) c.Reset(recursively);
        }

        protected virtual Status OnExecute(Component agent, IBlackboard blackboard) { return _status; }
        protected virtual void OnReset() { }
    }

    [Serializable]
    public class Connection
    {
        public Node sourceNode;
        public Node targetNode;
        Status _status = Status.Resting;

        public Status status { get { return _status; } set { _status = value; } }

        public Status Execute(Component agent, IBlackboard blackboard)
        {
            _status = targetNode.Execute(agent, blackboard);
            return _status;
        }

        public void Reset(bool recursively = true)
        {
            if (_status == Status.Resting) return;
            _status = Status.Resting;
            if (recursively) targetNode.Reset(recursively);
        }
    }

    // The behaviour that owns a graph and runs it on this object, with the Blackboard component of this object.
    public abstract class GraphOwner : MonoBehaviour
    {
        IBlackboard _blackboard;
        bool _started;

        public abstract Graph graph { get; set; }

        // The Blackboard component on this object unless one was set.
        public IBlackboard blackboard
        {
            get
            {
                if (_blackboard == null || (_blackboard is UnityEngine.Object && (UnityEngine.Object)_blackboard == null))
                    _blackboard = GetComponent(typeof(Blackboard)) as Blackboard;
                return _blackboard;
            }
            set { _blackboard = value; }
        }

        public bool isRunning { get { return graph.isRunning; } }
        public bool isPaused { get { return graph.isPaused; } }

        public void StartBehaviour() { graph.StartGraph(this, blackboard); }
        public void StopBehaviour() { graph.Stop(); }
        public void PauseBehaviour() { graph.Pause(); }

        public void SendEvent(string eventName) { graph.SendEvent(new EventData(eventName)); }
        public void SendEvent<T>(string eventName, T eventValue) { graph.SendEvent(new EventData<T>(eventName, eventValue)); }

        // The graph starts at the first Start, again on each later enable, and stops on disable.
        protected void Start()
        {
            _started = true;
            StartBehaviour();
        }

        protected void OnEnable()
        {
            if (_started) StartBehaviour();
        }

        protected void OnDisable() { StopBehaviour(); }
        protected void OnDestroy() { StopBehaviour(); }
    }

    public abstract class GraphOwner<T> : GraphOwner where T : Graph, new()
    {
        [SerializeField] T _graph;

        public override Graph graph
        {
            get { if (_graph == null) _graph = new T(); return _graph; }
            set { _graph = (T)value; }
        }
    }
}
