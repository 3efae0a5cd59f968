// Stand-in for NodeCanvas (NodeCanvas.BehaviourTrees): the behaviour tree graph, its nodes, decorators and owner.
using System;
using NodeCanvas.Framework;

namespace NodeCanvas.BehaviourTrees
{
    [Serializable]
    public class BehaviourTree : Graph { }

    [Serializable]
    public abstract class BTNode : Node { }

    // A node with one child: the node connected below it.
    [Serializable]
    public abstract class BTDecorator : BTNode
    {
        protected Connection decoratedConnection { get { return outConnections.Count > 0 ? outConnections[0] : null; } }
        protected Node decoratedNode { get { var c = decoratedConnection; return c != null ? c.targetNode : null; } }
    }

    public class BehaviourTreeOwner : GraphOwner<BehaviourTree> { }
}
