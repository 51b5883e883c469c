// Stand-in for Photon Bolt's BoltEntity and its behaviour bases (EntityBehaviour, EntityEventListenerBase<TState>,
// GlobalEventListenerBase). Every entity is owned here, so isControllerOrOwner is true;
// source is null. The state object is made on first use, from the schema class that implements TState.
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoltEntity : MonoBehaviour
{
    public Bolt.PrefabId prefabId;
    public bool persistThroughSceneLoads;
    public bool sceneObject;
    [NonSerialized] internal bool attached;
    [NonSerialized] internal Bolt.NetworkState state;
    [NonSerialized] internal Bolt.IProtocolToken token;
    [NonSerialized] internal Bolt.NetworkId id;
    [NonSerialized] internal Bolt.EntityBehaviour[] behaviours = new Bolt.EntityBehaviour[0];

    public bool isAttached { get { return attached; } }

    /// <summary>
    /// This is always true in this stub, whereas Bolt returns true only on the peer that owns the
    /// entity.
    /// </summary>
    public bool isOwner { get { return true; } }

    public bool isControllerOrOwner { get { return true; } }

    public BoltConnection source { get { return null; } }

    public Bolt.IProtocolToken attachToken { get { return token; } }

    public Bolt.NetworkId networkId { get { return id; } }

    public TState GetState<TState>()
    {
        if (state == null)
        {
            state = BoltInternal.BoltCore.CreateState(typeof(TState));
            state.entity = this;
        }
        return (TState)(object)state;
    }

    public static implicit operator GameObject(BoltEntity entity) { return entity == null ? null : entity.gameObject; }

    // Destroyed without BoltNetwork.Destroy: Bolt forces the detach.
    void OnDestroy()
    {
        if (attached) BoltInternal.BoltCore.Detach(this);
    }
}

namespace Bolt
{
    public abstract class EntityBehaviour : MonoBehaviour
    {
        [NonSerialized] BoltEntity entityValue;

        public BoltEntity entity
        {
            get
            {
                if (entityValue == null) entityValue = GetComponentInParent<BoltEntity>();
                return entityValue;
            }
            set { entityValue = value; }
        }

        public virtual void Attached() { }

        public virtual void Detached() { }
    }
}

namespace BoltInternal
{
    // Base of the schema's Bolt.EntityEventListener<TState>, which declares one OnEvent overload per entity event.
    public abstract class EntityEventListenerBase<TState> : Bolt.EntityBehaviour
    {
        public TState state { get { return entity.GetState<TState>(); } }
    }

    // Base of the schema's Bolt.GlobalEventListener, which declares one OnEvent overload per global event.
    // Every instance is a listener while it is enabled on an active object (Bolt registers it in OnEnable).
    public abstract class GlobalEventListenerBase : MonoBehaviour
    {
        protected GlobalEventListenerBase() { BoltCore.listeners.Add(this); }

        public virtual void BoltStartBegin() { }

        public virtual void BoltStartDone() { }

        public virtual void BoltShutdownBegin(Bolt.AddCallback registerDoneCallback) { }

        public virtual void SceneLoadLocalBegin(string scene) { }

        public virtual void SceneLoadLocalDone(string scene) { }

        public virtual void SceneLoadRemoteDone(BoltConnection connection) { }

        public virtual void Connected(BoltConnection connection) { }

        public virtual void Disconnected(BoltConnection connection) { }

        public virtual void EntityAttached(BoltEntity entity) { }

        public virtual void EntityDetached(BoltEntity entity) { }

        public virtual void SessionListUpdated(Dictionary<Guid, UdpKit.UdpSession> sessionList) { }
    }
}
