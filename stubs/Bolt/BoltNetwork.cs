// Stand-in for Photon Bolt's BoltNetwork, BoltLauncher and BoltConnection, and its core (BoltInternal.BoltCore):
// this process is the server with no clients. Instantiate clones the prefab registered for the id and attaches it
// (Attached runs before it returns); Destroy detaches then destroys; LoadScene drops the entities that do not persist
// and loads the scene through Engine.LoadScene. Bolt's poll runs at the start of every fixed step (Engine.beforeFixedUpdate):
// start callbacks, then state triggers and callbacks, then the queued events in order (events sent by handlers included).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bolt;
using BoltInternal;
using UnityEngine;

public static class BoltNetwork
{
    public static bool isRunning { get { return BoltCore.running; } }

    public static bool isServer { get { return BoltCore.running && BoltCore.server; } }

    public static bool isClient { get { return BoltCore.running && !BoltCore.server; } }

    public static bool IsSinglePlayer { get { return BoltCore.running && BoltCore.singlePlayer; } }

    /// <summary>
    /// Always empty in this stub, whereas Bolt lists the open connections.
    /// </summary>
    public static IEnumerable<BoltConnection> connections { get { return new BoltConnection[0]; } }

    /// <summary>
    /// A new empty dictionary on every read here, whereas Bolt returns the sessions it has found.
    /// </summary>
    public static Dictionary<Guid, UdpKit.UdpSession> SessionList { get { return new Dictionary<Guid, UdpKit.UdpSession>(); } }

    // The list is always empty here, so no session is ever there to join.
    public static void Connect(UdpKit.UdpSession session) { }

    // The stand-in's prefab table, filled by the host with prefabs built between Engine.BeginAsset and EndAsset.
    public static void RegisterPrefab(PrefabId id, GameObject prefab)
    {
        if (prefab.GetComponent<BoltEntity>() == null) prefab.AddComponent<BoltEntity>();
        prefab.GetComponent<BoltEntity>().prefabId = id;
        BoltCore.prefabs[id] = prefab;
    }

    /// <summary>
    /// Does nothing in this stub, whereas Bolt registers the token class so that tokens of that
    /// type can be sent.
    /// </summary>
    public static void RegisterTokenClass<T>() where T : IProtocolToken, new() { }

    /// <summary>
    /// Ignored here, whereas Bolt publishes the server's name and token.
    /// </summary>
    public static void SetHostInfo(string serverName, IProtocolToken token) { }

    public static BoltEntity Instantiate(PrefabId id) { return BoltCore.Instantiate(id, null, null, null); }

    public static BoltEntity Instantiate(PrefabId id, IProtocolToken token) { return BoltCore.Instantiate(id, token, null, null); }

    public static BoltEntity Instantiate(PrefabId id, Vector3 position, Quaternion rotation) { return BoltCore.Instantiate(id, null, position, rotation); }

    public static BoltEntity Instantiate(PrefabId id, IProtocolToken token, Vector3 position, Quaternion rotation) { return BoltCore.Instantiate(id, token, position, rotation); }

    public static void Destroy(GameObject gameObject)
    {
        if (gameObject == null) return;
        BoltEntity entity = gameObject.GetComponent<BoltEntity>();
        if (entity != null && entity.attached) BoltCore.Detach(entity);
        UnityEngine.Object.Destroy(gameObject);
    }

    public static BoltEntity FindEntity(NetworkId id)
    {
        return id.PackedValue == 0 ? null : BoltCore.entities.FirstOrDefault(e => e.id.Equals(id));
    }

    public static void LoadScene(string scene)
    {
        foreach (BoltEntity entity in BoltCore.entities.ToArray())
            if (!entity.persistThroughSceneLoads) Destroy(entity.gameObject);
        BoltCore.loadingScene = scene;
        BoltCore.Listeners(l => l.SceneLoadLocalBegin(scene));
        Engine.LoadScene(scene);
    }

    public static void Shutdown()
    {
        if (!BoltCore.running) return;
        var done = new List<Action>();
        BoltCore.Listeners(l => l.BoltShutdownBegin(done.Add));
        foreach (BoltEntity entity in BoltCore.entities.ToArray()) Destroy(entity.gameObject);
        BoltCore.Clear();
        foreach (Action callback in done)
        {
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

// Starts Bolt: the listeners get BoltStartBegin and BoltStartDone at the next poll; a client then gets an empty session list.
public static class BoltLauncher
{
    public static void StartSinglePlayer() { BoltCore.Start(true, true); }

    public static void StartServer() { BoltCore.Start(true, false); }

    public static void StartClient() { BoltCore.Start(false, false); }

    public static void Shutdown() { BoltNetwork.Shutdown(); }
}

// No connection ever exists in this process; the members are those the game calls on one.
public class BoltConnection
{
    /// <summary>
    /// Fixed at zero here, whereas Bolt reports the measured ping of the connection.
    /// </summary>
    public float PingNetwork { get { return 0f; } }

    public IProtocolToken DisconnectToken { get; private set; }

    /// <summary>
    /// Only stores the token in this stub, whereas Bolt also closes the connection.
    /// </summary>
    public void Disconnect(IProtocolToken token) { DisconnectToken = token; }
}

namespace BoltInternal
{
    internal static class BoltCore
    {
        internal static bool running, server, singlePlayer, starting;
        internal static string loadingScene;
        internal static readonly Dictionary<PrefabId, GameObject> prefabs = new Dictionary<PrefabId, GameObject>();
        internal static readonly List<BoltEntity> entities = new List<BoltEntity>();
        internal static readonly List<GlobalEventListenerBase> listeners = new List<GlobalEventListenerBase>();
        internal static readonly List<NetworkState> dirty = new List<NetworkState>();
        internal static readonly Queue<Bolt.Event> events = new Queue<Bolt.Event>();
        static readonly Dictionary<Type, Type> stateTypes = new Dictionary<Type, Type>();
        static readonly Dictionary<(Type, Type), MethodInfo> handlers = new Dictionary<(Type, Type), MethodInfo>();
        static ulong lastId;

        static BoltCore()
        {
            Engine.beforeFixedUpdate += Poll;
            Engine.sceneLoaded += SceneLoaded;
            Engine.reset += () => { Clear(); prefabs.Clear(); listeners.Clear(); lastId = 0; };
        }

        internal static void Clear()
        {
            running = server = singlePlayer = starting = false;
            loadingScene = null;
            entities.Clear();
            dirty.Clear();
            events.Clear();
        }

        internal static void Start(bool asServer, bool asSinglePlayer)
        {
            if (running) { Debug.LogWarning("Bolt is already running"); return; }
            running = starting = true;
            server = asServer;
            singlePlayer = asSinglePlayer;
        }

        internal static void Listeners(Action<GlobalEventListenerBase> call)
        {
            listeners.RemoveAll(l => l.destroyed);
            foreach (GlobalEventListenerBase l in listeners.ToArray())
            {
                if (!l.isActiveAndEnabled) continue;
                try { call(l); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static NetworkState CreateState(Type type)
        {
            if (!stateTypes.TryGetValue(type, out Type concrete))
            {
                var classes = type.Assembly.GetTypes().Where(t => !t.IsAbstract && type.IsAssignableFrom(t) && typeof(NetworkState).IsAssignableFrom(t));
                concrete = classes.FirstOrDefault(t => !type.IsAssignableFrom(t.BaseType));
                if (concrete == null) throw new InvalidOperationException("No Bolt state class implements " + type.Name);
                stateTypes[type] = concrete;
            }
            return (NetworkState)Activator.CreateInstance(concrete);
        }

        internal static BoltEntity Instantiate(PrefabId id, IProtocolToken token, Vector3? position, Quaternion? rotation)
        {
            if (!prefabs.TryGetValue(id, out GameObject prefab)) throw new ArgumentException("Bolt: no prefab registered for " + id);
            GameObject go = position.HasValue ? UnityEngine.Object.Instantiate(prefab, position.Value, rotation.Value) : UnityEngine.Object.Instantiate(prefab);
            BoltEntity entity = go.GetComponent<BoltEntity>();
            Attach(entity, token);
            return entity;
        }

        internal static void Attach(BoltEntity entity, IProtocolToken token)
        {
            entity.behaviours = entity.GetComponentsInChildren<EntityBehaviour>().Where(b => b.entity == entity).ToArray();
            entity.token = token;
            entity.id = new NetworkId(++lastId);
            entity.attached = true;
            entities.Add(entity);
            UnityEngine.Object.DontDestroyOnLoad(entity.gameObject);
            foreach (EntityBehaviour b in entity.behaviours)
            {
                if (!b.enabled) continue;
                try { b.Attached(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Listeners(l => l.EntityAttached(entity));
        }

        internal static void Detach(BoltEntity entity)
        {
            foreach (EntityBehaviour b in entity.behaviours)
            {
                if (b == null || !b.enabled) continue;
                try { b.Detached(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Listeners(l => l.EntityDetached(entity));
            entity.attached = false;
            entities.Remove(entity);
            entity.state?.ClearPending();
        }

        static void SceneLoaded(string scene)
        {
            if (!running) return;
            foreach (GameObject go in GameObject.all.ToArray())
            {
                BoltEntity entity = go.GetComponent<BoltEntity>();
                if (entity != null && entity.sceneObject && !entity.attached && go.activeInHierarchy) Attach(entity, null);
            }
            if (scene != loadingScene) return;
            loadingScene = null;
            Listeners(l => l.SceneLoadLocalDone(scene));
        }

        static void Poll()
        {
            if (starting)
            {
                starting = false;
                Listeners(l => l.BoltStartBegin());
                Listeners(l => l.BoltStartDone());
                if (!server) Listeners(l => l.SessionListUpdated(BoltNetwork.SessionList));
            }
            var states = dirty.ToArray();
            dirty.Clear();
            foreach (NetworkState state in states)
            {
                state.queued = false;
                BoltEntity entity = state.entity;
                if (entity == null || entity.gameObject.isAsset) state.ClearPending();
                else if (!entity.attached) { state.queued = true; dirty.Add(state); }
                else state.Flush();
            }
            while (events.Count > 0) Dispatch(events.Dequeue());
        }

        static void Dispatch(Bolt.Event evnt)
        {
            if (!evnt.toEntity)
            {
                Listeners(l => Raise(l, evnt));
                return;
            }
            BoltEntity entity = evnt.target;
            if (entity == null || !entity.attached) return;
            foreach (EntityBehaviour b in entity.behaviours)
                if (b != null && b.enabled && b.gameObject.activeInHierarchy) Raise(b, evnt);
        }

        // Calls the listener's OnEvent overload for the event's type, if it has one.
        static void Raise(MonoBehaviour listener, Bolt.Event evnt)
        {
            var key = (listener.GetType(), evnt.GetType());
            if (!handlers.TryGetValue(key, out MethodInfo method))
                handlers[key] = method = key.Item1.GetMethod("OnEvent", new[] { key.Item2 });
            if (method == null) return;
            try { method.Invoke(listener, new object[] { evnt }); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
