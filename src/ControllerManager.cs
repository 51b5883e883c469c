using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

namespace balmy
{
    public enum ControllerCategory
    {
        None,
        Menu,
        Player
    }

    // The six local players' Rewired input, their map categories and the remapping of their controls.
    public class ControllerManager : MonoBehaviour
    {
        public class AEMEntry
        {
            public InputAction action;
            public List<ActionElementMap> aemList;
        }

        const int playerCount = 6;
        const string xboxButtonSpritePath = "sprites/xbox/";

        [NonSerialized] public static Player[] rewiredPlayers = GetRewiredPlayers();
        [NonSerialized] public static Player playerCurrent = rewiredPlayers[0];
        [NonSerialized] public static Action ActionRemappedEvent;
        [NonSerialized] public static Dictionary<int, Sprite> xboxButtonSpriteDict = new Dictionary<int, Sprite>();

        void Awake()
        {
            InputMapper.Default.InputMappedEvent += OnInputMapped;
        }

        void OnDestroy()
        {
            InputMapper.Default.InputMappedEvent -= OnInputMapped;
        }

        static Player[] GetRewiredPlayers()
        {
            Player[] _players = new Player[playerCount];
            for (int i = 0; i < playerCount; i++)
                _players[i] = ReInput.players.GetPlayer(i);
            return _players;
        }

        // Enables the maps of that category and disables the others, for one player or (-1) for all.
        public static void SetControllerCategory(ControllerCategory _category, int _playerLocalId = -1)
        {
            for (int i = 0; i < rewiredPlayers.Length; i++)
            {
                if (_playerLocalId == -1 || _playerLocalId == i)
                {
                    rewiredPlayers[i].controllers.maps.SetAllMapsEnabled(false);
                    if (_category != ControllerCategory.None)
                        rewiredPlayers[i].controllers.maps.SetMapsEnabled(true, _category.ToString());
                }
            }
        }

        #region Remapping

        // The player whose controls the options edit: the one submitting now, else player 0.
        public static void UpdatePlayerCurrent()
        {
            playerCurrent = rewiredPlayers[0];
            for (int i = 0; i < rewiredPlayers.Length; i++)
            {
                if (rewiredPlayers[i].GetButtonDown("Select"))
                {
                    playerCurrent = rewiredPlayers[i];
                    break;
                }
            }
        }

        // Every action with the current player's bindings of it on that controller type (0 keyboard, 1 mouse, 2 joystick).
        public static List<AEMEntry> GetAEMMap(int _controllerType)
        {
            List<AEMEntry> _entries = new List<AEMEntry>();
            foreach (InputAction _action in ReInput.mapping.Actions)
            {
                AEMEntry _entry = new AEMEntry();
                _entry.action = _action;
                _entry.aemList = new List<ActionElementMap>();
                foreach (ControllerMap _map in playerCurrent.controllers.maps.GetMaps((ControllerType)_controllerType))
                    _entry.aemList.AddRange(_map.ElementMapsWithAction(_action.id));
                _entries.Add(_entry);
            }
            return _entries;
        }

        // Binds the action to the next element the current player presses, replacing aem when it is given.
        public static void Remap(int _actionId, ActionElementMap _aem, ControllerType _controllerType, AxisRange _axisRange)
        {
            InputMapper.Default.Start(playerCurrent, _actionId, _controllerType, _axisRange, _aem);
        }

        static void OnInputMapped(ActionElementMap _aem)
        {
            if (ActionRemappedEvent != null) ActionRemappedEvent();
        }

        public static void ResetControls(Player _player)
        {
            _player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
            _player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
            _player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);

            if (ActionRemappedEvent != null) ActionRemappedEvent();
        }

        // The glyph of every joystick element, by element id.
        public static void BuildJoystickMap()
        {
            foreach (ControllerElementIdentifier _element in ReInput.controllers.GetElementIdentifiers(ControllerType.Joystick))
                xboxButtonSpriteDict[_element.id] = Resources.Load<Sprite>(xboxButtonSpritePath + _element.name);
        }

        #endregion
    }
}
