// Stand-in for Photon Bolt's entity state runtime (IState, property callbacks, triggers, arrays, objects,
// NetworkTransform, Mecanim push): the base that the project's hand-written schema in src/Bolt builds on.
// Changes and triggers are kept until Bolt's poll at the start of the next fixed step, which fires each trigger's
// OnX once, pushes changed values and triggers to the animator's declared parameters, then runs the callbacks.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Bolt
{
    public delegate void PropertyCallbackSimple();

    public delegate void AddCallback(Action callback);

    public interface IState
    {
        void AddCallback(string path, PropertyCallbackSimple callback);
        void RemoveCallback(string path, PropertyCallbackSimple callback);
        void RemoveAllCallbacks();
        void SetTransforms(NetworkTransform transform, Transform simulate);
        void SetTransforms(NetworkTransform transform, Transform simulate, Transform render);
        void SetAnimator(Animator animator);
    }

    // Keeps the transforms set on it; this process owns every entity, so there is nothing to sync or smooth.
    public class NetworkTransform
    {
        public Transform simulate;
        public Transform render;
    }

    // A group of properties (a state, an object property or an array element). Properties live in a table by name;
    // a change is reported to the state under "name", "object.name" (and "object"), or "array[].name" (and "array[]").
    public abstract class NetworkObject
    {
        [NonSerialized] internal NetworkState root;
        [NonSerialized] internal string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal bool TryGetValue(string name, out object value) { return values.TryGetValue(name, out value); }

        protected T Get<T>([CallerMemberName] string name = null)
        {
            if (values.TryGetValue(name, out object v)) return (T)v;
            return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            if (Equals(Get<T>(name), value)) return;
            values[name] = value;
            root.Changed(path == null ? name : path + "." + name);
            if (path != null) root.Changed(path);
        }

        protected void Fire(Func<Action> handlers, [CallerMemberName] string name = null) { root.Pend(name, handlers); }

        protected T Child<T>([CallerMemberName] string name = null) where T : NetworkObject, new()
        {
            if (!values.TryGetValue(name, out object v)) values[name] = v = new T { root = root, path = Path(name) };
            return (T)v;
        }

        protected NetworkArray_Objects<T> Objects<T>(int length, [CallerMemberName] string name = null) where T : NetworkObject, new()
        {
            if (!values.TryGetValue(name, out object v)) values[name] = v = new NetworkArray_Objects<T>(root, Path(name) + "[]", length);
            return (NetworkArray_Objects<T>)v;
        }

        protected NetworkArray_Integer Integers(int length, [CallerMemberName] string name = null)
        {
            if (!values.TryGetValue(name, out object v)) values[name] = v = new NetworkArray_Integer(root, Path(name) + "[]", length);
            return (NetworkArray_Integer)v;
        }

        string Path(string name) { return path == null ? name : path + "." + name; }
    }

    public class NetworkArray_Objects<T> where T : NetworkObject, new()
    {
        readonly T[] items;

        internal NetworkArray_Objects(NetworkState root, string path, int length)
        {
            items = new T[length];
            for (int i = 0; i < length; i++) items[i] = new T { root = root, path = path };
        }

        public int Length { get { return items.Length; } }

        public T this[int index] { get { return items[index]; } }
    }

    public class NetworkArray_Integer
    {
        readonly NetworkState root;
        readonly string path;
        readonly int[] items;

        internal NetworkArray_Integer(NetworkState root, string path, int length)
        {
            this.root = root;
            this.path = path;
            items = new int[length];
        }

        public int Length { get { return items.Length; } }

        public int this[int index]
        {
            get { return items[index]; }
            set
            {
                if (items[index] == value) return;
                items[index] = value;
                root.Changed(path);
            }
        }
    }

    // The state of one entity: its properties plus the callbacks, pending changes and triggers.
    public abstract class NetworkState : NetworkObject, IState
    {
        [NonSerialized] internal BoltEntity entity;
        [NonSerialized] internal bool queued;
        Animator animator;
        readonly Dictionary<string, List<PropertyCallbackSimple>> callbacks = new Dictionary<string, List<PropertyCallbackSimple>>();
        readonly List<string> changed = new List<string>();
        readonly List<KeyValuePair<string, Func<Action>>> triggers = new List<KeyValuePair<string, Func<Action>>>();

        protected NetworkState() { root = this; }

        public void AddCallback(string path, PropertyCallbackSimple callback)
        {
            if (!callbacks.TryGetValue(path, out var list)) callbacks[path] = list = new List<PropertyCallbackSimple>();
            list.Add(callback);
        }

        public void RemoveCallback(string path, PropertyCallbackSimple callback)
        {
            if (callbacks.TryGetValue(path, out var list)) list.Remove(callback);
        }

        public void RemoveAllCallbacks() { callbacks.Clear(); }

        public void SetTransforms(NetworkTransform transform, Transform simulate) { SetTransforms(transform, simulate, null); }

        public void SetTransforms(NetworkTransform transform, Transform simulate, Transform render)
        {
            // The transforms are only stored and nothing here moves the object from them, whereas
            // Bolt's NetworkTransform reads and writes the position each step; the two-argument
            // overload leaves render null.
            transform.simulate = simulate;
            transform.render = render;
        }

        public void SetAnimator(Animator animator) { this.animator = animator; }

        internal void Changed(string path)
        {
            if (!changed.Contains(path)) changed.Add(path);
            Queue();
        }

        internal void Pend(string name, Func<Action> handlers)
        {
            if (!triggers.Exists(t => t.Key == name)) triggers.Add(new KeyValuePair<string, Func<Action>>(name, handlers));
            Queue();
        }

        void Queue()
        {
            if (queued) return;
            queued = true;
            BoltInternal.BoltCore.dirty.Add(this);
        }

        internal void ClearPending()
        {
            changed.Clear();
            triggers.Clear();
        }

        internal void Flush()
        {
            var fired = triggers.ToArray();
            var paths = changed.ToArray();
            ClearPending();
            foreach (var t in fired)
            {
                try { t.Value()?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                Animate(t.Key, null);
            }
            foreach (string p in paths)
                if (TryGetValue(p, out object v)) Animate(p, v);
            foreach (string p in paths)
            {
                if (!callbacks.TryGetValue(p, out var list)) continue;
                foreach (PropertyCallbackSimple cb in list.ToArray())
                {
                    try { cb(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        // Mecanim: only the parameters that the animator declares, by the property's name.
        void Animate(string name, object value)
        {
            if (animator == null) return;
            // Unlike Bolt, where each property's Mecanim link is configured in the Bolt asset,
            // this stub pushes any property or trigger whose name matches a parameter the animator
            // declares, and does nothing until SetAnimator has been called.
            foreach (AnimatorControllerParameter p in animator.parameters)
            {
                if (p.name != name) continue;
                if (p.type == AnimatorControllerParameterType.Trigger && value == null) animator.SetTrigger(name);
                else if (p.type == AnimatorControllerParameterType.Float && value is float f) animator.SetFloat(name, f);
                else if (p.type == AnimatorControllerParameterType.Int && value is int i) animator.SetInteger(name, i);
                else if (p.type == AnimatorControllerParameterType.Bool && value is bool b) animator.SetBool(name, b);
            }
        }
    }
}
