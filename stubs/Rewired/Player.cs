// Stand-in for Rewired's Player: one per local player, read by action name; an action reads only while
// one of the player's enabled controller maps binds it (so disabling a map category mutes its actions).
using System;
using System.Collections.Generic;

namespace Rewired
{
    public sealed class Player
    {
        internal sealed class ActionState
        {
            internal bool held, down, up, pendingDown, pendingUp, autoRelease;
            internal float axis;

            internal bool Hold()
            {
                autoRelease = false;
                if (!held) { held = true; pendingDown = true; }
                return true;
            }

            internal bool Press()
            {
                Hold();
                autoRelease = true;
                return true;
            }

            internal bool Release()
            {
                autoRelease = false;
                if (held) { held = false; pendingUp = true; }
                return true;
            }

            internal bool SetAxis(float value)
            {
                axis = Math.Max(-1f, Math.Min(1f, value));
                return true;
            }

            internal void Step()
            {
                if (autoRelease && down) { held = false; autoRelease = false; pendingUp = true; }
                down = pendingDown;
                up = pendingUp;
                pendingDown = pendingUp = false;
            }
        }

        readonly Dictionary<string, ActionState> states = new Dictionary<string, ActionState>();

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        internal Player(int id)
        {
            this.id = id;
            name = "Player" + id;
            controllers = new ControllerHelper();
            Reset();
        }

        internal void Reset()
        {
            states.Clear();
            foreach (InputAction action in ReInput.mapping.Actions) states[action.name] = new ActionState();
            controllers.maps.list.Clear();
            foreach (ControllerType type in new[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick })
                controllers.maps.LoadDefaultMaps(type);
        }

        internal void Step()
        {
            foreach (ActionState s in states.Values) s.Step();
        }

        internal ActionState GetState(string action)
        {
            return states.TryGetValue(action, out var s) ? s : null;
        }

        /// <summary>
        /// An enabled map of the action's category is enough here, even with no controller
        /// attached; Rewired reads only the controllers assigned to the player.
        /// </summary>
        ActionState Read(string actionName)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);
            if (action == null) return null;
            foreach (ControllerMap map in controllers.maps.list)
                if (map.enabled && map.ContainsAction(action.id)) return states[actionName];
            return null;
        }

        public bool GetButton(string actionName) { return Read(actionName)?.held ?? false; }

        public bool GetButtonDown(string actionName) { return Read(actionName)?.down ?? false; }

        public bool GetButtonUp(string actionName) { return Read(actionName)?.up ?? false; }

        // The fed axis value, or 1 while the action is held as a button.
        public float GetAxis(string actionName)
        {
            ActionState s = Read(actionName);
            if (s == null) return 0f;
            // State is kept per action, not per bound element, so holding the negative pole of an
            // axis (A for X) also gives 1, where Rewired gives -1.
            return s.axis != 0f ? s.axis : s.held ? 1f : 0f;
        }

        public sealed class ControllerHelper
        {
            public MapHelper maps { get; }

            internal ControllerHelper() { maps = new MapHelper(); }
        }

        public sealed class MapHelper
        {
            internal readonly List<ControllerMap> list = new List<ControllerMap>();

            public IList<ControllerMap> GetMaps(ControllerType type) { return list.FindAll(m => m.controllerType == type); }

            public ControllerMap GetMap(ControllerType type, string categoryName)
            {
                return list.Find(m => m.controllerType == type && m.categoryName == categoryName);
            }

            public void SetMapsEnabled(bool state, string categoryName)
            {
                foreach (ControllerMap m in list)
                    if (m.categoryName == categoryName) m.enabled = state;
            }

            public void SetAllMapsEnabled(bool state)
            {
                foreach (ControllerMap m in list) m.enabled = state;
            }

            // Puts back the default bindings of one controller type, in the same map objects.
            public void LoadDefaultMaps(ControllerType type)
            {
                foreach (string category in ReInput.mapping.MapCategories)
                {
                    ControllerMap map = GetMap(type, category);
                    if (map == null) list.Add(map = new ControllerMap { controllerType = type, categoryName = category });
                    Defaults.Fill(map);
                }
            }
        }
    }
}
