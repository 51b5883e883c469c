// Stand-in for NodeCanvas.Framework: tasks and action tasks, blackboards and the blackboard-bound
// BBParameter<T>, and the GraphOwner base of the behaviour-tree owner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public enum Status { Failure = 0, Success = 1, Running = 2, Resting = 3 }

    // Marks a BBParameter field that must be bound to a blackboard variable.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class BlackboardOnlyAttribute : Attribute { }

    // Named variables. Each component keeps its own (Instantiate does not share them); a missing variable reads as default.
    public class Blackboard : MonoBehaviour
    {
        [NonSerialized] readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        public T GetValue<T>(string varName)
        {
            return variables.TryGetValue(varName, out var v) && v is T t ? t : default(T);
        }

        public void SetValue(string varName, object value) { variables[varName] = value; }
    }

    public abstract class BBParameter
    {
        // The blackboard variable this parameter reads and writes; with no name (or no blackboard) it holds its own value.
        public string name;
        [NonSerialized] public Blackboard bb;

        public bool isBound { get { return bb != null && !string.IsNullOrEmpty(name); } }

        internal abstract BBParameter Copy();
    }

    public class BBParameter<T> : BBParameter
    {
        T localValue;

        public BBParameter() { }

        public BBParameter(string name) { this.name = name; }

        public T value
        {
            get { return isBound ? bb.GetValue<T>(name) : localValue; }
            set
            {
                if (isBound) bb.SetValue(name, value);
                else localValue = value;
            }
        }

        internal override BBParameter Copy() { return new BBParameter<T> { name = name, localValue = localValue }; }
    }

    public abstract class Task
    {
        [NonSerialized] Component agentValue;
        [NonSerialized] MonoBehaviour ownerValue;
        [NonSerialized] internal bool initialized, initFailed;

        public Component agent { get { return agentValue; } }

        public Blackboard blackboard { get; private set; }

        // Runs on the graph owner, so the owner's StopAllCoroutines stops it.
        public Coroutine StartCoroutine(IEnumerator routine) { return ownerValue.StartCoroutine(routine); }

        protected virtual string OnInit() { return null; }

        // Binds the BBParameter fields to the owner's blackboard (a field left null gets a parameter named after
        // the field), sets the agent to the owner's transform and calls OnInit once. False when OnInit reports an error.
        internal bool Initialize(GraphOwner owner)
        {
            if (initialized) return !initFailed;
            initialized = true;
            ownerValue = owner;
            agentValue = owner.transform;
            blackboard = owner.blackboard;
            for (Type t = GetType(); t != null && t != typeof(Task); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(BBParameter).IsAssignableFrom(f.FieldType)) continue;
                    var p = (BBParameter)f.GetValue(this);
                    if (p == null && !f.FieldType.IsAbstract)
                    {
                        p = (BBParameter)Activator.CreateInstance(f.FieldType);
                        p.name = f.Name;
                        f.SetValue(this, p);
                    }
                    if (p != null) p.bb = owner.blackboard;
                }
            string error = null;
            try { error = OnInit(); }
            catch (Exception e) { Debug.LogException(e); error = e.Message; }
            if (error != null)
            {
                Debug.LogError("Task " + GetType().Name + " failed to initialize: " + error);
                initFailed = true;
            }
            return !initFailed;
        }

        // A copy for one owner: own BBParameter objects, nothing initialized.
        internal Task Clone()
        {
            var copy = (Task)MemberwiseClone();
            copy.initialized = copy.initFailed = false;
            copy.agentValue = null;
            copy.ownerValue = null;
            copy.blackboard = null;
            for (Type t = GetType(); t != null && t != typeof(Task); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(BBParameter).IsAssignableFrom(f.FieldType) && f.GetValue(this) is BBParameter p)
                        f.SetValue(copy, p.Copy());
            return copy;
        }
    }

    public abstract class ActionTask : Task
    {
        [NonSerialized] float startTime;
        [NonSerialized] Status status = Status.Resting;

        public bool isRunning { get { return status == Status.Running; } }

        public float elapsedTime { get { return isRunning ? Time.time - startTime : 0f; } }

        protected virtual void OnExecute() { }

        protected virtual void OnUpdate() { }

        public void EndAction(bool success)
        {
            if (status != Status.Running) return;
            status = success ? Status.Success : Status.Failure;
        }

        // One tick: OnExecute when entered, then OnUpdate each tick while running (the first one included).
        internal Status Tick()
        {
            try
            {
                if (status == Status.Resting)
                {
                    status = Status.Running;
                    startTime = Time.time;
                    OnExecute();
                    if (status == Status.Running) OnUpdate();
                }
                else if (status == Status.Running) OnUpdate();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                status = Status.Failure;
            }
            Status result = status;
            if (result != Status.Running) status = Status.Resting;
            return result;
        }

        internal void Interrupt() { status = Status.Resting; }
    }

    public abstract class GraphOwner : MonoBehaviour
    {
        // The variables of the graph; when unset, the Blackboard on this object (added if there is none).
        public Blackboard blackboard;

        public abstract bool isRunning { get; }

        public abstract void StartBehaviour();

        public abstract void StopBehaviour();
    }
}
