// Stand-in for Rewired's actions, controller maps and action-element maps (with the default bindings
// of the game's input actions) and the InputMapper that remaps an action to the next element pressed.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2 }

    public enum AxisRange { Full, Positive, Negative }

    public enum Pole { Positive, Negative }

    public enum InputActionType { Axis, Button }

    public sealed class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public InputActionType type { get; internal set; }
        public string categoryName { get; internal set; }
    }

    public sealed class ControllerElementIdentifier
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
    }

    public sealed class ActionElementMap
    {
        public int actionId { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public ControllerMap controllerMap { get; internal set; }
    }

    public sealed class ControllerMap
    {
        internal readonly List<ActionElementMap> maps = new List<ActionElementMap>();

        public ControllerType controllerType { get; internal set; }
        public string categoryName { get; internal set; }
        public bool enabled { get; set; } = true;

        public List<ActionElementMap> ElementMapsWithAction(int actionId)
        {
            return maps.FindAll(m => m.actionId == actionId);
        }

        public bool ContainsAction(int actionId) { return maps.Exists(m => m.actionId == actionId); }

        // Binds the action to the element: replaces aem when it is given (one of this map's), else adds a new binding.
        public ActionElementMap ReplaceOrCreateElementMap(ActionElementMap aem, int actionId, int elementIdentifierId, AxisRange range, Pole contribution = Pole.Positive)
        {
            if (aem == null || !maps.Contains(aem))
            {
                aem = new ActionElementMap { controllerMap = this };
                maps.Add(aem);
            }
            aem.actionId = actionId;
            aem.elementIdentifierId = elementIdentifierId;
            aem.elementIdentifierName = ReInput.controllers.GetElementIdentifierName(controllerType, elementIdentifierId);
            aem.axisRange = range;
            aem.axisContribution = contribution;
            return aem;
        }
    }

    // Remaps one action: Start listens, and the next element that the host feeds with ReInput.Feed.Element
    // for that player and controller type is bound to the action; then InputMappedEvent is raised.
    public sealed class InputMapper
    {
        public static readonly InputMapper Default = new InputMapper();

        Player player;
        ControllerMap map;
        ActionElementMap toReplace;
        int actionId;
        AxisRange range;

        public event Action<ActionElementMap> InputMappedEvent;
        public event Action StoppedEvent;

        public bool isRunning { get { return player != null; } }

        /// <summary>
        /// Here the mapper never reads hardware: only ReInput.Feed.Element, through Offer,
        /// completes it, while Rewired's InputMapper polls the player's controllers itself. When
        /// neither toReplace nor the player's map for the action's category exists, Start returns
        /// without listening and raises no event.
        /// </summary>
        public void Start(Player player, int actionId, ControllerType controllerType, AxisRange range, ActionElementMap toReplace)
        {
            InputAction action = ReInput.mapping.GetAction(actionId);
            ControllerMap target = toReplace?.controllerMap ?? (action == null ? null : player.controllers.maps.GetMap(controllerType, action.categoryName));
            if (target == null) return;
            Stop();
            this.player = player;
            this.map = target;
            this.toReplace = toReplace;
            this.actionId = actionId;
            this.range = range;
        }

        public void Stop()
        {
            if (player == null) return;
            player = null;
            map = null;
            toReplace = null;
            StoppedEvent?.Invoke();
        }

        /// <summary>
        /// A fed element from another player or controller type is refused, and the mapper keeps
        /// listening.
        /// </summary>
        internal bool Offer(int playerId, ControllerType type, int elementId)
        {
            if (player == null || player.id != playerId || map.controllerType != type) return false;
            var aem = map.ReplaceOrCreateElementMap(toReplace, actionId, elementId, range);
            player = null;
            map = null;
            toReplace = null;
            InputMappedEvent?.Invoke(aem);
            return true;
        }

        internal void Clear()
        {
            player = null;
            map = null;
            toReplace = null;
            InputMappedEvent = null;
            StoppedEvent = null;
        }
    }

    // The actions of the game (category, type, names) and their default bindings: "Action:Element" or "Axis:Positive/Negative".
    static class Defaults
    {
        internal static readonly string[][] actions =
        {
            new[] { "Player", "Axis", "X", "Y" },
            new[] { "Player", "Button", "Jump", "Fire", "FireMouse", "BlastJump", "CycleBombs", "QuickSwap", "ActivateSpecial", "Roll",
                "Commotion0", "Commotion1", "Commotion2", "Commotion3", "StartPlayer" },
            new[] { "Menu", "Axis", "UIHorizontal", "UIVertical", "PreviewH" },
            new[] { "Menu", "Button", "Select", "Back", "SliderLeft", "SliderRight", "StartMenu", "GlobalMenu", "AddCPU", "RemoveCPU",
                "SwapTeams", "PublishLobby" },
        };

        internal static readonly string[][] elements =
        {
            new[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U",
                "V", "W", "X", "Y", "Z", "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "Space", "Return", "Escape",
                "Backspace", "Tab", "Left Shift", "Left Control", "Up Arrow", "Down Arrow", "Left Arrow", "Right Arrow" },
            new[] { "Left Mouse Button", "Right Mouse Button", "Middle Mouse Button", "Mouse Horizontal", "Mouse Vertical", "Mouse Wheel" },
            new[] { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "A", "B", "X", "Y", "Left Shoulder",
                "Right Shoulder", "Left Trigger", "Right Trigger", "Back", "Start", "Left Stick Button", "Right Stick Button",
                "D-Pad Up", "D-Pad Down", "D-Pad Left", "D-Pad Right" },
        };

        internal static readonly string[][] bindings =
        {
            new[] { "X:D/A", "Y:W/S", "Jump:Space", "Fire:J", "BlastJump:K", "CycleBombs:Q", "QuickSwap:E", "ActivateSpecial:F",
                "Roll:Left Shift", "Commotion0:1", "Commotion1:2", "Commotion2:3", "Commotion3:4", "StartPlayer:Escape",
                "UIHorizontal:Right Arrow/Left Arrow", "UIVertical:Up Arrow/Down Arrow", "PreviewH:E/Q", "Select:Return",
                "Back:Backspace", "SliderLeft:Left Arrow", "SliderRight:Right Arrow", "StartMenu:Escape", "GlobalMenu:Tab",
                "AddCPU:C", "RemoveCPU:V", "SwapTeams:T", "PublishLobby:P" },
            new[] { "FireMouse:Left Mouse Button", "Select:Left Mouse Button", "Back:Right Mouse Button" },
            new[] { "X:Left Stick X", "Y:Left Stick Y", "Jump:A", "Fire:Right Trigger", "BlastJump:Left Trigger", "CycleBombs:Y",
                "QuickSwap:Left Shoulder", "ActivateSpecial:Right Shoulder", "Roll:B", "Commotion0:D-Pad Up", "Commotion1:D-Pad Right",
                "Commotion2:D-Pad Down", "Commotion3:D-Pad Left", "StartPlayer:Start", "UIHorizontal:Left Stick X",
                "UIVertical:Left Stick Y", "PreviewH:Right Stick X", "Select:A", "Back:B", "SliderLeft:Left Shoulder",
                "SliderRight:Right Shoulder", "StartMenu:Start", "GlobalMenu:Back", "AddCPU:X", "RemoveCPU:Y",
                "SwapTeams:Left Stick Button", "PublishLobby:Right Stick Button" },
        };

        /// <summary>
        /// The defaults come from the fixed tables above, not from map data set up in the Rewired
        /// editor as in the library. The map is cleared first, so any earlier remap in it is lost.
        /// </summary>
        internal static void Fill(ControllerMap map)
        {
            map.maps.Clear();
            ControllerType type = map.controllerType;
            string category = map.categoryName;
            foreach (string binding in bindings[(int)type])
            {
                string[] parts = binding.Split(':');
                InputAction action = ReInput.mapping.GetAction(parts[0]);
                if (action.categoryName != category) continue;
                string[] poles = parts[1].Split('/');
                bool full = action.type == InputActionType.Axis && poles.Length == 1;
                for (int i = 0; i < poles.Length; i++)
                {
                    int element = Array.IndexOf(elements[(int)type], poles[i]);
                    AxisRange range = full ? AxisRange.Full : action.type == InputActionType.Axis ? (i == 0 ? AxisRange.Positive : AxisRange.Negative) : AxisRange.Positive;
                    map.ReplaceOrCreateElementMap(null, action.id, element, range, i == 0 ? Pole.Positive : Pole.Negative);
                }
            }
        }
    }
}
