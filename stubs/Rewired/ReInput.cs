// Stand-in for Rewired's ReInput: the local players, the action list, the controller element names,
// and Feed, the input source that the host drives by action name (press, hold, release, axis, element).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        /// <summary>
        /// Fixed at six here; Rewired takes the player count from the Input Manager setup and also
        /// has a System player, which GetPlayer never returns here.
        /// </summary>
        const int PlayerCount = 6;

        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();

        static ReInput()
        {
            mapping.Build();
            players.Build();
            Engine.beforeFixedUpdate += () => { foreach (Player p in players.list) p.Step(); };
            Engine.reset += () =>
            {
                InputMapper.Default.Clear();
                foreach (Player p in players.list) p.Reset();
            };
        }

        public sealed class PlayerHelper
        {
            internal readonly List<Player> list = new List<Player>();

            internal void Build()
            {
                for (int i = 0; i < PlayerCount; i++) list.Add(new Player(i));
            }

            public int playerCount { get { return list.Count; } }

            public Player GetPlayer(int playerId) { return playerId >= 0 && playerId < list.Count ? list[playerId] : null; }
        }

        public sealed class MappingHelper
        {
            readonly List<InputAction> actions = new List<InputAction>();

            internal void Build()
            {
                foreach (string[] group in Defaults.actions)
                {
                    var type = (InputActionType)Enum.Parse(typeof(InputActionType), group[1]);
                    for (int i = 2; i < group.Length; i++)
                        actions.Add(new InputAction { id = actions.Count, name = group[i], type = type, categoryName = group[0] });
                }
            }

            public IList<InputAction> Actions { get { return actions.AsReadOnly(); } }

            public InputAction GetAction(int actionId) { return actionId >= 0 && actionId < actions.Count ? actions[actionId] : null; }

            public InputAction GetAction(string actionName) { return actions.Find(a => a.name == actionName); }

            /// <summary>
            /// Always these two categories here; Rewired reads them from the Input Manager data.
            /// </summary>
            public IList<string> MapCategories { get { return new[] { "Menu", "Player" }; } }
        }

        public sealed class ControllerHelper
        {
            public IList<ControllerElementIdentifier> GetElementIdentifiers(ControllerType type)
            {
                var list = new List<ControllerElementIdentifier>();
                string[] names = Defaults.elements[(int)type];
                for (int i = 0; i < names.Length; i++) list.Add(new ControllerElementIdentifier { id = i, name = names[i] });
                return list;
            }

            public string GetElementIdentifierName(ControllerType type, int elementIdentifierId)
            {
                string[] names = Defaults.elements[(int)type];
                return elementIdentifierId >= 0 && elementIdentifierId < names.Length ? names[elementIdentifierId] : "";
            }

            public int GetElementIdentifierId(ControllerType type, string name)
            {
                return Array.IndexOf(Defaults.elements[(int)type], name);
            }
        }

        // The host's input. A change shows in the next fixed step: GetButtonDown is true during the first FixedUpdate
        // after Press/Hold, GetButtonUp during the first FixedUpdate after Release; Press is held for one fixed step.
        // Each call answers false when the player or the action does not exist.
        public static class Feed
        {
            public static bool Press(int player, string action) { return State(player, action)?.Press() ?? false; }

            public static bool Hold(int player, string action) { return State(player, action)?.Hold() ?? false; }

            public static bool Release(int player, string action) { return State(player, action)?.Release() ?? false; }

            public static bool Axis(int player, string action, float value) { return State(player, action)?.SetAxis(value) ?? false; }

            // A physical element pressed on a controller: completes a listening InputMapper of that player.
            public static bool Element(int player, ControllerType type, string elementName)
            {
                int id = controllers.GetElementIdentifierId(type, elementName);
                return id >= 0 && InputMapper.Default.Offer(player, type, id);
            }

            static Player.ActionState State(int player, string action)
            {
                return players.GetPlayer(player)?.GetState(action);
            }
        }
    }
}
