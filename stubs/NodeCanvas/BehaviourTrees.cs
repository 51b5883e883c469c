// Stand-in for NodeCanvas.BehaviourTrees: a behaviour tree of Sequencer/Selector composites and ActionNode
// leaves, and BehaviourTreeOwner, which runs its own copy of the tree, one tick per Update, repeating it.
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees
{
    public abstract class BTNode
    {
        internal abstract Status Tick();
        internal abstract void Reset();
        internal abstract void Initialize(GraphOwner owner);
        internal abstract BTNode Clone();
    }

    public abstract class BTComposite : BTNode
    {
        public List<BTNode> children;
        [NonSerialized] protected int current;

        protected BTComposite(BTNode[] children) { this.children = new List<BTNode>(children); }

        internal override void Reset()
        {
            current = 0;
            foreach (BTNode child in children) child.Reset();
        }

        internal override void Initialize(GraphOwner owner)
        {
            foreach (BTNode child in children) child.Initialize(owner);
        }

        internal override BTNode Clone()
        {
            var copy = (BTComposite)MemberwiseClone();
            copy.current = 0;
            copy.children = children.ConvertAll(c => c.Clone());
            return copy;
        }
    }

    // Runs its children in order until one fails (Failure) or all succeed (Success).
    public class Sequencer : BTComposite
    {
        public Sequencer(params BTNode[] children) : base(children) { }

        internal override Status Tick()
        {
            for (; current < children.Count; current++)
            {
                Status s = children[current].Tick();
                if (s == Status.Running) return s;
                if (s == Status.Failure) { current = 0; return s; }
            }
            current = 0;
            return Status.Success;
        }
    }

    // Runs its children in order until one succeeds (Success) or all fail (Failure).
    public class Selector : BTComposite
    {
        public Selector(params BTNode[] children) : base(children) { }

        internal override Status Tick()
        {
            for (; current < children.Count; current++)
            {
                Status s = children[current].Tick();
                if (s == Status.Running) return s;
                if (s == Status.Success) { current = 0; return s; }
            }
            current = 0;
            return Status.Failure;
        }
    }

    // A leaf running one ActionTask: a task whose OnInit reported an error fails.
    public class ActionNode : BTNode
    {
        public ActionTask action;
        [NonSerialized] bool ready;

        public ActionNode(ActionTask action) { this.action = action; }

        internal override Status Tick() { return ready ? action.Tick() : Status.Failure; }

        internal override void Reset() { action.Interrupt(); }

        internal override void Initialize(GraphOwner owner) { ready = action.Initialize(owner); }

        internal override BTNode Clone()
        {
            var copy = (ActionNode)MemberwiseClone();
            copy.ready = false;
            copy.action = (ActionTask)action.Clone();
            return copy;
        }
    }

    public class BehaviourTree
    {
        public BTNode primeNode;
        // Start again from the root after it completes; otherwise the owner stops.
        public bool repeat = true;

        public BehaviourTree(BTNode primeNode) { this.primeNode = primeNode; }

        internal BehaviourTree Clone() { return new BehaviourTree(primeNode.Clone()) { repeat = repeat }; }
    }

    // Ticks the tree in Update while enabled. Its tree (behaviour) is a template: each owner runs its own copy
    // (so a prefab's owner can hold it), with its tasks bound to this owner and its blackboard.
    public class BehaviourTreeOwner : GraphOwner
    {
        public BehaviourTree behaviour;

        [NonSerialized] BehaviourTree instance;
        [NonSerialized] BehaviourTree instanceSource;
        [NonSerialized] bool stopped;

        public Status lastStatus { get; private set; } = Status.Resting;

        public override bool isRunning { get { return !stopped && behaviour != null && isActiveAndEnabled; } }

        public override void StartBehaviour() { stopped = false; }

        public override void StopBehaviour()
        {
            stopped = true;
            instance?.primeNode.Reset();
        }

        void OnDisable() { instance?.primeNode.Reset(); }

        void Update()
        {
            if (stopped || behaviour == null || behaviour.primeNode == null) return;
            if (instance == null || instanceSource != behaviour)
            {
                instance?.primeNode.Reset();
                if (blackboard == null) blackboard = GetComponent<Blackboard>() ?? gameObject.AddComponent<Blackboard>();
                instanceSource = behaviour;
                instance = behaviour.Clone();
                instance.primeNode.Initialize(this);
            }
            lastStatus = instance.primeNode.Tick();
            if (lastStatus != Status.Running)
            {
                instance.primeNode.Reset();
                if (!instance.repeat) stopped = true;
            }
        }
    }
}
