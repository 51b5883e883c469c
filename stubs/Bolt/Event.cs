// Stand-in for Photon Bolt's events, protocol tokens and ids. This process is the server with no clients:
// Send() queues the event and Bolt's poll delivers it here (global events to every enabled GlobalEventListener,
// entity events to the enabled listeners of that attached entity), as Bolt raises them on the sender too.
using System;
using UnityEngine;

namespace Bolt
{
    public abstract class Event
    {
        [NonSerialized] internal bool toEntity;
        [NonSerialized] internal BoltEntity target;

        /// <summary>
        /// This is always true here, whereas in Bolt it is false for an event received from another
        /// connection.
        /// </summary>
        public bool FromSelf { get { return true; } }

        public void Send() { BoltInternal.BoltCore.events.Enqueue(this); }
    }

    public abstract class GlobalEvent<T> : Event where T : GlobalEvent<T>, new()
    {
        public static T Create() { return new T(); }
    }

    public abstract class EntityEvent<T> : Event where T : EntityEvent<T>, new()
    {
        public static T Create(BoltEntity entity)
        {
            if (entity == null || !entity.isAttached) Debug.LogWarning("Bolt: " + typeof(T).Name + " created for an entity that is not attached; it goes nowhere");
            return new T { toEntity = true, target = entity };
        }
    }

    public interface IProtocolToken
    {
        void Read(UdpKit.UdpPacket packet);
        void Write(UdpKit.UdpPacket packet);
    }

    public struct PrefabId : IEquatable<PrefabId>
    {
        public readonly int Value;

        public PrefabId(int value) { Value = value; }

        public bool Equals(PrefabId other) { return Value == other.Value; }

        public override bool Equals(object obj) { return obj is PrefabId other && Equals(other); }

        public override int GetHashCode() { return Value; }

        public static bool operator ==(PrefabId a, PrefabId b) { return a.Value == b.Value; }

        public static bool operator !=(PrefabId a, PrefabId b) { return a.Value != b.Value; }

        public override string ToString() { return "[PrefabId:" + Value + "]"; }
    }

    // An attached entity's id (0 = none), for tokens that carry an entity.
    public struct NetworkId : IEquatable<NetworkId>
    {
        public readonly ulong PackedValue;

        public NetworkId(ulong packedValue) { PackedValue = packedValue; }

        public bool Equals(NetworkId other) { return PackedValue == other.PackedValue; }

        public override bool Equals(object obj) { return obj is NetworkId other && Equals(other); }

        public override int GetHashCode() { return PackedValue.GetHashCode(); }

        public override string ToString() { return "[NetworkId:" + PackedValue + "]"; }
    }
}
