/*
 * Tracks up to six lobby slots, both in replicated state (lobbyPlayers entries and
 * lobbyPlayerCount) and in two static arrays indexed by match id that hold each slot's connection
 * and LobbyPlayer. LobbyPlayer calls RegisterLobbyPlayer on the server, which claims a slot,
 * recounts and sends LobbyPlayerRegisteredEvent. Disconnects and removals clear the slot and
 * recount again. The static methods all go through instance, which Awake sets, so the registry
 * must exist before any of them is called.
 */
using UnityEngine;

namespace balmy
{
    public class LobbyPlayerRegistry : Bolt.EntityEventListener<ILobbyPlayerRegistryState>
    {
        /// <summary>
        /// Set in Awake; every static method dereferences it.
        /// </summary>
        [System.NonSerialized]
        public static LobbyPlayerRegistry instance = null;
        [System.NonSerialized]
        public static BoltConnection[] playerConnections = new BoltConnection[6];
        [System.NonSerialized]
        public static LobbyPlayer[] lobbyPlayers = new LobbyPlayer[6];

        void Awake()
        {
            instance = this;
            EventsAwake();
        }

        void OnDestroy()
        {
            EventsDecommission();
        }

        #region Events

        void EventsAwake()
        {
            EventManager.LobbyPlayerDisconnectedEvent += OnLobbyPlayerDisconnected;
        }

        /// <summary>
        /// Marks the slot alive in Device state; the id must be in range 0–5.
        /// </summary>
        public static void GamePlayerSpawned(int _playerMatchId)
        {
            instance.state.lobbyPlayers[_playerMatchId].gamePlayerState = (int)GamePlayerState.Device;
            instance.state.lobbyPlayers[_playerMatchId].isAlive = true;
        }

        void EventsDecommission()
        {
            EventManager.LobbyPlayerDisconnectedEvent -= OnLobbyPlayerDisconnected;
        }

        #endregion

        #region Methods

        public static void RegisterLobbyPlayer(BoltConnection _connection, LobbyPlayer _lobbyPlayer, BoltEntity _entity, bool _isLocalPlayer, bool _isAI, int _playerLocalId)
        {
            // Rejects an entity that is already in any slot.
            for(int i = 0; i < 6; ++i)
            {
                if(instance.state.lobbyPlayers[i].entity == _entity)
                {
                    Debug.LogError("BomsyLobbyPlayerRegistry: Already registered!");
                    return;
                }
            }

            int registerIndex = -1;

            if(_isLocalPlayer)
            {
                if(_isAI)
                {
                    // Local AI takes the highest free slot from 5 down to 1, so slot 0 is never
                    // chosen here; with slots 5 and 4 filled, the next AI gets 3.
                    for(int i = 5; i > 0; --i)
                    {
                        if(!instance.state.lobbyPlayers[i].slotFilled)
                        {
                            instance.state.lobbyPlayers[i].slotFilled = true;
                            instance.state.lobbyPlayers[i].entity = _entity;
                            instance.state.lobbyPlayers[i].isAlive = false;

                            registerIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    // A local human takes exactly the slot equal to its playerLocalId, if that
                    // slot is in range and free.
                    if(_playerLocalId >= 0 && _playerLocalId < 6 && !instance.state.lobbyPlayers[_playerLocalId].slotFilled)
                    {
                        instance.state.lobbyPlayers[_playerLocalId].slotFilled = true;
                        instance.state.lobbyPlayers[_playerLocalId].entity = _entity;
                        instance.state.lobbyPlayers[_playerLocalId].gamePlayerState = (int)GamePlayerState.None;
                        instance.state.lobbyPlayers[_playerLocalId].isAlive = false;
                        registerIndex = _playerLocalId;
                    }
                }
            }
            else
            {
                // Remote players take the lowest free slot; with slots 0 and 1 filled, the next
                // one gets 2.
                for(int i = 0; i < 6; ++i)
                {
                    if(!instance.state.lobbyPlayers[i].slotFilled)
                    {
                        instance.state.lobbyPlayers[i].slotFilled = true;
                        instance.state.lobbyPlayers[i].entity = _entity;
                        instance.state.lobbyPlayers[i].isAlive = false;

                        registerIndex = i;
                        break;
                    }
                }
            }

            // When no slot is claimed, the static arrays, the count and the event are all left
            // untouched.
            if(registerIndex < 0 || registerIndex >= 6)
            {
                Debug.LogError("BomsyLobbyPlayerRegistry: No slot available!");
                return;
            }

            playerConnections[registerIndex] = _connection;
            lobbyPlayers[registerIndex] = _lobbyPlayer;
            UpdateLobbyPlayerCount();

            LobbyPlayerRegisteredEvent lobbyPlayerRegisteredEvent = LobbyPlayerRegisteredEvent.Create();
            lobbyPlayerRegisteredEvent.playerMatchId = registerIndex;
            // The event carries the slot index as the match id, together with the entity.
            lobbyPlayerRegisteredEvent.entity = instance.state.lobbyPlayers[registerIndex].entity;
            lobbyPlayerRegisteredEvent.Send();
        }

        /// <summary>
        /// Recounts by scanning slotFilled across all six entries.
        /// </summary>
        static void UpdateLobbyPlayerCount()
        {
            int lobbyPlayerCount = 0;
            for(int i = 0; i < 6; ++i)
            {
                if(instance.state.lobbyPlayers[i].slotFilled)
                {
                    ++lobbyPlayerCount;
                }
            }
            instance.state.lobbyPlayerCount = lobbyPlayerCount;
        }

        /// <summary>
        /// Clears both the replicated and the static entry for the slot but does not destroy the
        /// entity.
        /// </summary>
        static void OnLobbyPlayerDisconnected(int _playerMatchId)
        {
            instance.state.lobbyPlayers[_playerMatchId].slotFilled = false;
            instance.state.lobbyPlayers[_playerMatchId].isAlive = false;
            instance.state.lobbyPlayers[_playerMatchId].gamePlayerState = (int)GamePlayerState.None;
            instance.state.lobbyPlayers[_playerMatchId].entity = null;
            lobbyPlayers[_playerMatchId] = null;
            playerConnections[_playerMatchId] = null;
            UpdateLobbyPlayerCount();
        }

        public static void RemoveLobbyPlayer(int _playerMatchId)
        {
            // The removal event is raised first, while the entity still exists; the static
            // lobbyPlayers entry is then cleared by LobbyPlayer.Detached when the entity is
            // destroyed.
            if(EventManager.LobbyPlayerRemovedEvent != null)
            {
                EventManager.LobbyPlayerRemovedEvent(_playerMatchId);
            }

            if(lobbyPlayers[_playerMatchId] != null)
            {
                BoltNetwork.Destroy(lobbyPlayers[_playerMatchId].gameObject);
            }

            instance.state.lobbyPlayers[_playerMatchId].slotFilled = false;
            instance.state.lobbyPlayers[_playerMatchId].isAlive = false;
            instance.state.lobbyPlayers[_playerMatchId].gamePlayerState = (int)GamePlayerState.None;
            instance.state.lobbyPlayers[_playerMatchId].entity = null;
            UpdateLobbyPlayerCount();
        }

        /// <summary>
        /// Disconnects, with a "Kicked" token, the connection that matches the player entity's
        /// source; a player whose source matches no connection is unaffected, and the slot must
        /// hold a LobbyPlayer.
        /// </summary>
        public static void KickLobbyPlayer(int _playerMatchId)
        {
            foreach(BoltConnection connection in BoltNetwork.connections)
            {
                if(connection == lobbyPlayers[_playerMatchId].entity.source)
                {
                    DisconnectToken token = new DisconnectToken();
                    token.data = "Kicked";
                    connection.Disconnect(token);
                }
            }
        }

        #endregion
    }
}
