// Stand-in for Unity's player loop, which the host drives: one Frame() call runs one frame
// (Start, FixedUpdate, the physics step, Update, coroutines, LateUpdate, Destroy at the end of the frame),
// with simulated time at 60 frames a second. Also the stand-ins for Time, Debug, Application and SceneManager.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Behaviours run only when the host calls Frame or Run, and each frame advances simulated time
    /// by exactly 1/60 s whatever real time passes. Debug, Application and Screen-related statics
    /// below record or print values instead of driving an editor or a player window.
    /// </summary>
    public static class Engine
    {
        internal static int buildDepth;
        internal static bool buildingAsset;
        static readonly List<Component> pending = new List<Component>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<double, Object>> delayedDestroy = new List<KeyValuePair<double, Object>>();
        static readonly Dictionary<(Type, string), Delegate> messages = new Dictionary<(Type, string), Delegate>();
        static int phaseStamp;
        static string pendingScene;

        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static readonly List<string> errors = new List<string>();
        public static string activeScene = "";
        public static bool quitRequested;

        public static event Action beforeFixedUpdate;
        public static event Action physicsStep;
        public static event Action<string> sceneLoaded;
        public static event Action reset;

        public static int frameCount { get; private set; }

        public static double time { get { return frameCount * (double)Time.deltaTime; } }

        // Objects made between BeginBuild and EndBuild wake (Awake, OnEnable) together at EndBuild,
        // as a loaded scene or an instantiated prefab does.
        public static void BeginBuild() { buildDepth++; }

        public static void EndBuild()
        {
            if (--buildDepth > 0) return;
            var list = pending.ToArray();
            pending.Clear();
            var seen = new HashSet<Component>();
            foreach (Component c in list)
                if (seen.Add(c) && !c.destroyed) Refresh(c);
        }

        // Objects made between BeginAsset and EndAsset are prefabs: they never run and only Instantiate copies them.
        public static void BeginAsset() { buildingAsset = true; }

        public static void EndAsset() { buildingAsset = false; }

        internal static void Refresh(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (buildDepth > 0) { pending.Add(c); return; }
            if (!mb.registered && !mb.destroyed && !mb.gameObject.isAsset)
            {
                mb.registered = true;
                behaviours.Add(mb);
            }
            if (mb.gameObject.activeInHierarchy && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            bool active = !mb.destroyed && mb.gameObject.activeInHierarchy;
            bool want = active && mb.enabled;
            if (want && !mb.running)
            {
                mb.running = true;
                if (!mb.started) startQueue.Add(mb);
                Call(mb, "OnEnable");
            }
            else if (!want && mb.running)
            {
                mb.running = false;
                Call(mb, "OnDisable");
            }
            if (!active) mb.StopAllCoroutines();
        }

        internal static void RefreshTree(GameObject go)
        {
            var list = new List<Component>();
            Collect(go, list);
            foreach (Component c in list)
                if (!c.destroyed) Refresh(c);
        }

        static void Collect(GameObject go, List<Component> list)
        {
            list.AddRange(go.components);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, list);
        }

        static Delegate GetMessage(Type type, string name, int args)
        {
            var key = (type, name);
            if (messages.TryGetValue(key, out var cached)) return cached;
            MethodInfo method = null;
            for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethod) { method = m; break; }
            Delegate d = null;
            if (method != null)
            {
                var self = Expression.Parameter(typeof(MonoBehaviour));
                var arg = Expression.Parameter(typeof(object));
                if (args == 0)
                    d = Expression.Lambda<Action<MonoBehaviour>>(Expression.Call(Expression.Convert(self, type), method), self).Compile();
                else
                    d = Expression.Lambda<Action<MonoBehaviour, object>>(Expression.Call(Expression.Convert(self, type), method,
                        Expression.Convert(arg, method.GetParameters()[0].ParameterType)), self, arg).Compile();
            }
            messages[key] = d;
            return d;
        }

        static void Call(MonoBehaviour mb, string name)
        {
            var d = (Action<MonoBehaviour>)GetMessage(mb.GetType(), name, 0);
            if (d == null) return;
            try { d(mb); }
            catch (Exception e) { LogException(e); }
        }

        // Sends a message with one argument to every woken script of the object (trigger messages).
        public static void SendMessage(GameObject go, string name, object arg)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.awoken || mb.destroyed) continue;
                var d = (Action<MonoBehaviour, object>)GetMessage(mb.GetType(), name, 1);
                if (d == null) continue;
                try { d(mb, arg); }
                catch (Exception e) { LogException(e); }
            }
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            errors.Add(e.ToString());
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                object current = top.Current;
                co.yieldStamp = phaseStamp;
                switch (current)
                {
                    case WaitForSeconds w: co.wait = Coroutine.Wait.Seconds; co.resumeTime = time + w.seconds - 1e-9; return;
                    case WaitForFixedUpdate _: co.wait = Coroutine.Wait.Fixed; return;
                    case Coroutine nested:
                        if (nested.done) continue;
                        co.wait = Coroutine.Wait.Coroutine;
                        nested.waiters.Add(co);
                        return;
                    case System.Collections.IEnumerator inner: co.stack.Push(inner); continue;
                    default: co.wait = Coroutine.Wait.Frame; return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.Stop();
            foreach (Coroutine waiter in co.waiters.ToArray())
                if (!waiter.done && waiter.owner.gameObject.activeInHierarchy) Advance(waiter);
        }

        static void RunCoroutines(Coroutine.Wait kind, int stamp)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.wait != kind || co.yieldStamp >= stamp) continue;
                if (kind == Coroutine.Wait.Seconds && time < co.resumeTime) continue;
                Advance(co);
            }
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var list = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in list)
                {
                    if (!mb.running || mb.started || mb.destroyed) continue;
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        static void Phase(string message)
        {
            RunStarts();
            // As in Unity, a behaviour enabled during the phase runs from the next one.
            foreach (MonoBehaviour mb in behaviours.FindAll(b => b.running && b.started))
                if (mb.running && !mb.destroyed) Call(mb, message);
        }

        // Runs one frame.
        public static void Frame()
        {
            frameCount++;
            beforeFixedUpdate?.Invoke();
            int fixedStamp = ++phaseStamp;
            // FixedUpdate runs exactly once per Frame whatever Time.fixedDeltaTime holds, whereas
            // Unity runs it zero or more times per rendered frame to keep a fixed step.
            Phase("FixedUpdate");
            physicsStep?.Invoke();
            RunCoroutines(Coroutine.Wait.Fixed, fixedStamp + 1);
            int updateStamp = ++phaseStamp;
            Phase("Update");
            RunCoroutines(Coroutine.Wait.Frame, updateStamp);
            RunCoroutines(Coroutine.Wait.Seconds, updateStamp);
            ++phaseStamp;
            Phase("LateUpdate");
            ProcessDestroyQueue();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                DoLoadScene(scene);
            }
            coroutines.RemoveAll(c => c.done);
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.deltaTime);
            for (int i = 0; i < frames && !quitRequested; i++) Frame();
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            if (delay > 0f) delayedDestroy.Add(new KeyValuePair<double, Object>(time + delay, obj));
            else destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
                if (delayedDestroy[i].Key <= time + 1e-9)
                {
                    destroyQueue.Add(delayedDestroy[i].Value);
                    delayedDestroy.RemoveAt(i);
                }
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in list) DestroyNow(obj);
            }
        }

        /// <summary>
        /// Destroying a Transform here destroys its whole GameObject, whereas Unity refuses to
        /// destroy a Transform component and logs an error.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                var list = new List<Component>();
                Collect(go, list);
                foreach (Component c in list)
                    if (c is MonoBehaviour mb && mb.running) { mb.running = false; Call(mb, "OnDisable"); }
                foreach (Component c in list)
                    if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                foreach (Component c in list) Kill(c);
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.running) { mb.running = false; Call(mb, "OnDisable"); }
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                Kill(c);
                c.gameObject.components.Remove(c);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else obj.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                behaviours.Remove(mb);
            }
            if (c is Transform t)
            {
                t.gameObject.destroyed = true;
                GameObject.all.Remove(t.gameObject);
            }
            c.destroyed = true;
        }

        public static void LoadScene(string name) { pendingScene = name; }

        static void DoLoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.transform.parentValue == null && !go.keepOnLoad && !go.isAsset) DestroyNow(go);
            activeScene = name;
            BeginBuild();
            try { build(); }
            finally { EndBuild(); }
            sceneLoaded?.Invoke(name);
        }

        // Empties the world: every object, queue and registration, and time back to zero.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.transform.parentValue == null) DestroyNow(go);
            GameObject.all.Clear();
            behaviours.Clear();
            startQueue.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            delayedDestroy.Clear();
            pending.Clear();
            scenes.Clear();
            errors.Clear();
            buildDepth = 0;
            buildingAsset = false;
            pendingScene = null;
            activeScene = "";
            quitRequested = false;
            frameCount = 0;
            reset?.Invoke();
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at one sixtieth of a second, whereas Unity measures each frame's real duration.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }

        public static float fixedDeltaTime { get; set; } = 1f / 60f;

        public static float time { get { return (float)Engine.time; } }

        public static int frameCount { get { return Engine.frameCount; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }

        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }

        public static void LogError(object message)
        {
            // Besides printing, the message is appended to Engine.errors for the host to inspect;
            // Unity's LogError only writes to the console.
            Engine.errors.Add(message?.ToString());
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception e) { Engine.LogException(e); }

        /// <summary>
        /// DrawLine and DrawRay do nothing here; Unity draws the lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        /// <summary>
        /// Does nothing, whereas Unity pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    public static class Application
    {
        static string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Bomsy");

        // Unity makes the folder; the host may point it elsewhere.
        public static string persistentDataPath
        {
            get { System.IO.Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }

        /// <summary>
        /// A writable field that starts empty; Unity's Application.version is read-only and comes
        /// from the player settings.
        /// </summary>
        public static string version = "";

        /// <summary>
        /// Only raises quitRequested, which makes Run stop before its next frame; the current frame
        /// and direct Frame calls go on, whereas a built Unity player closes.
        /// </summary>
        public static void Quit() { Engine.quitRequested = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
    }
}
