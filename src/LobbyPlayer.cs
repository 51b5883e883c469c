/*
 * Manages one lobby participant as a networked entity. On attach it creates a lobby widget and
 * subscribes to its own lobbySlot and tag changes; on the server it also registers with
 * LobbyPlayerRegistry, which chooses the match id. A coroutine waits until that id is in state and
 * GameManager is attached. Registered then stores the player in the registry array, tells the
 * right lobby UI, and runs team, widget and tag setup in that order. Every write to replicated
 * state here is guarded by entity.isOwner, while every peer reacts to changes through callbacks
 * that update the online lobby slots. Detached clears the registry entry and tears down the
 * widget, the team callback and the slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    public class LobbyPlayer : Bolt.EntityEventListener<ILobbyPlayerState>
    {
        /// <summary>
        /// Attach token read first in Attached; its isAI, isLocalGamePlayer and playerLocalId
        /// choose the widget prefab, the registry slot and the spawn prefab.
        /// </summary>
        public LobbyPlayerToken token;
        /// <summary>
        /// Instantiated in WidgetAttached, handed to the lobby UI in Registered, destroyed in
        /// WidgetDecommission.
        /// </summary>
        GameObject widgetObject;
        [System.NonSerialized]
        public ILobbyWidget lobbyWidget;
        /// <summary>
        /// Skin mesh paths that the owner copies into replicated state in WidgetSetup; these
        /// defaults apply unless they are set before registration finishes.
        /// </summary>
        [System.NonSerialized]
        public string skinBodySetting = "meshes/mesh_char01";
        [System.NonSerialized]
        public string skinHeadgearSetting = "meshes/mesh_headphones01";
        [System.NonSerialized]
        public string skinCannonSetting = "meshes/mesh_cannon01";
        /// <summary>
        /// Last slot this peer marked occupied, so LobbySlotChanged can free it when the slot
        /// moves; -1 means none.
        /// </summary>
        int lobbySlotCache = -1;

        /// <summary>
        /// Subscribing here and unsubscribing in OnDestroy keeps match-start resets tied to the
        /// object's lifetime rather than to attachment.
        /// </summary>
        void Awake()
        {
            EventsAwake();
        }

        public override void Attached()
        {
            // Must run before the widget and registration steps, which read the token's flags.
            token = (LobbyPlayerToken)entity.attachToken;

            WidgetAttached();
            OnlineLobbySlotAttached();
            TagAttached();

            if (entity.isOwner)
            {
                // -1 is the unregistered marker that CheckRegisteredRoutine waits on.
                state.playerMatchId = -1;
                state.playerLocalId = token.playerLocalId;

                UI_OnlineLobby.localLobbyPlayer = this;
            }

            if (BoltNetwork.isServer)
            {
                // Only the server registers, passing entity.source as the connection; the chosen
                // slot index becomes playerMatchId.
                LobbyPlayerRegistry.RegisterLobbyPlayer(entity.source, this, entity, token.isLocalGamePlayer, token.isAI, token.playerLocalId);
            }

            // Started on every peer, because remote copies also need Registered once the
            // replicated id arrives.
            StartCoroutine(CheckRegisteredRoutine());
        }

        public void RegisteredCallback(int _playerMatchId)
        {
            // Non-owners ignore the call and receive the id through state replication instead.
            if (entity.isOwner)
            {
                state.playerMatchId = _playerMatchId;
            }
        }

        /// <summary>
        /// Polls every 0.1 s, in order, for a match id, a GameManager instance and its attached
        /// entity, since TeamSetup reads GameManager.instance.state; there is no timeout.
        /// </summary>
        IEnumerator CheckRegisteredRoutine()
        {
            while(state.playerMatchId == -1)
            {
                yield return new WaitForSeconds(0.1f);
            }

            while(GameManager.instance == null)
            {
                yield return new WaitForSeconds(0.1f);
            }

            while(!GameManager.instance.entity.isAttached)
            {
                yield return new WaitForSeconds(0.1f);
            }

            Registered();
        }

        void Registered()
        {
            // Fills the static lookup on this peer by match id, e.g. id 2 goes into
            // lobbyPlayers[2].
            LobbyPlayerRegistry.lobbyPlayers[state.playerMatchId] = this;

            // Single player sends every player to the local lobby; on the server, the owner adds
            // its widget and reports server registration, while remote players only trigger
            // OnLobbyPlayerRegistered; clients add only their own widget.
            switch(NetworkManager.NetworkState)
            {
                case NetworkState.SinglePlayer:
                    UI_LocalLobby.instance.LobbyPlayerAddedLocal(widgetObject, state.playerMatchId);
                    break;

                case NetworkState.Server:
                    if(entity.isOwner)
                    {
                        UI_OnlineLobby.instance.LobbyPlayerAddedLocal(widgetObject, state.playerMatchId);
                    }

                    if(!entity.isOwner)
                    {
                        UI_OnlineLobby.instance.OnLobbyPlayerRegistered(state.playerMatchId);
                    }

                    if(entity.isOwner)
                    {
                        UI_OnlineLobby.instance.OnServerLobbyPlayerRegistered();
                    }
                    break;

                case NetworkState.Client:
                    if(entity.isOwner)
                    {
                        UI_OnlineLobby.instance.LobbyPlayerAddedLocal(widgetObject, state.playerMatchId);
                    }
                    break;
            }

            // TeamSetup runs first because in free-for-all it sets teamId and lobbySlot before the
            // widget and tag steps.
            TeamSetup();
            WidgetSetup();
            TagSetup();
        }

        void OnDestroy()
        {
            EventsOnDestroy();
        }

        public override void Detached()
        {
            // The registry slot is cleared and all state callbacks are removed before the UI
            // teardown.
            LobbyPlayerRegistry.lobbyPlayers[state.playerMatchId] = null;
            state.RemoveAllCallbacks();
            Decommission();
        }

        void Decommission()
        {
            WidgetDecommission();
            TeamDecommission();
            OnlineLobbySlotDecommission();
        }

        #region Events

        void EventsAwake()
        {
            EventManager.MatchStartEvent += OnMatchStart;
        }

        void EventsOnDestroy()
        {
            EventManager.MatchStartEvent -= OnMatchStart;
        }

        void OnMatchStart()
        {
            MatchStatsOnMatchStart();
        }

        #endregion

        #region MatchStats

        void MatchStatsOnMatchStart()
        {
            // Only the owner resets the counters; other peers get the zeros by replication.
            if (entity.isOwner)
            {
                state.matchStats.playerDamage = 0;
                state.matchStats.blocksDestroyed = 0;
                state.matchStats.itemsPickedUp = 0;
            }
        }

        #endregion

        #region Widget

        void WidgetAttached()
        {
            // AI players get the drone widget; the cast requires the Resources asset to be a
            // GameObject.
            if(token.isAI)
            {
                widgetObject = (GameObject)Instantiate(Resources.Load("prefabs/LobbyDroneWidget"));
            }
            else
            {
                widgetObject = (GameObject)Instantiate(Resources.Load("prefabs/LobbyPlayerWidget"));
            }

            lobbyWidget = widgetObject.GetComponent<ILobbyWidget>();

            lobbyWidget.SetLobbyPlayer(this);
        }

        void WidgetSetup()
        {
            // The owner publishes the skin paths before the widget builds a preview keyed by match
            // id.
            if(entity.isOwner)
            {
                state.skinBodyPath = skinBodySetting;
                state.skinHeadgearPath = skinHeadgearSetting;
                state.skinCannonPath = skinCannonSetting;
            }

            lobbyWidget.SetupPlayerPreview(state.playerMatchId);
            lobbyWidget.SetupWidget(token.playerLocalId, state.playerMatchId);
        }

        void WidgetDecommission()
        {
            if(widgetObject != null)
            {
                Destroy(widgetObject);
            }
        }

        #endregion

        #region OnlineLobbySlot

        void OnlineLobbySlotAttached()
        {
            if(entity.isOwner)
            {
                state.lobbySlot = -1;
            }

            // Registered on every peer, so each one keeps its own slot UI in step.
            state.AddCallback("lobbySlot", LobbySlotChanged);
        }

        /// <summary>
        /// Online only: frees the cached previous slot, then fills the new one with preview and
        /// tag. For example, moving from slot 1 to slot 3 frees 1, caches 3 and fills 3; a change
        /// to -1 frees the old slot but leaves the cache as it was.
        /// </summary>
        void LobbySlotChanged()
        {
            if(NetworkManager.NetworkState == NetworkState.Server || NetworkManager.NetworkState == NetworkState.Client)
            {
                if(lobbySlotCache != -1)
                {
                    UI_OnlineLobby.playerSlots[lobbySlotCache].SetSlotOccupied(false);
                }

                if(state.lobbySlot != -1)
                {
                    lobbySlotCache = state.lobbySlot;
                    UI_OnlineLobby.playerSlots[state.lobbySlot].SetSlotOccupied(true);
                    UI_OnlineLobby.playerSlots[state.lobbySlot].SetPlayerPreview(state.playerMatchId);
                    UI_OnlineLobby.playerSlots[state.lobbySlot].SetTag(state.tag);
                }
            }
        }

        void OnlineLobbySlotDecommission()
        {
            // Frees the slot currently in state, not the cached one.
            if(NetworkManager.NetworkState == NetworkState.Server || NetworkManager.NetworkState == NetworkState.Client)
            {
                if(state.lobbySlot != -1)
                {
                    UI_OnlineLobby.playerSlots[state.lobbySlot].SetSlotOccupied(false);
                }
            }
        }

        #endregion

        #region GamePlayer

        public void SpawnGamePlayer(Vector3 _position, int _health, bool _comeback)
        {
            if(entity.isOwner)
            {
                // This local token shadows the LobbyPlayerToken field, which is reached as
                // this.token below; health, comeback and the skin paths carry the player's current
                // state into the spawned game player.
                GamePlayerToken token = new GamePlayerToken();
                token.playerMatchId = state.playerMatchId;
                token.playerLocalId = this.token.playerLocalId;
                token.playerTag = state.tag;
                token.teamId = state.teamId;
                token.health = _health;
                token.comeback = _comeback;
                token.gamePlayerState = (int)GamePlayerState.Device;
                token.skinBody = state.skinBodyPath;
                token.skinHeadgear = state.skinHeadgearPath;
                token.skinCannon = state.skinCannonPath;

                // AI players spawn the Drone prefab, humans spawn the GamePlayer prefab.
                if(this.token.isAI)
                {
                    BoltNetwork.Instantiate(BoltPrefabs.Drone, token, _position, Quaternion.identity);
                }
                else
                {
                    BoltNetwork.Instantiate(BoltPrefabs.GamePlayer, token, _position, Quaternion.identity);
                }

                // Announces the spawn with the match id after the instantiate call.
                ClientSpawnedGamePlayerEvent clientSpawnedGamePlayerEvent = ClientSpawnedGamePlayerEvent.Create();
                clientSpawnedGamePlayerEvent.playerMatchId = state.playerMatchId;
                clientSpawnedGamePlayerEvent.Send();

                // The comeback achievement is checked only for local player 0.
                if(this.token.playerLocalId == 0)
                {
                    if(_comeback)
                    {
                        StatsTracker.instance.AchAlivenKickinDetection();
                    }
                }
            }
        }

        public void SpawnGamePlayerTarget(Vector3 _position)
        {
            if(entity.isOwner)
            {
                // Like SpawnGamePlayer, but in Target state with no health, comeback or skins, and
                // no spawn event.
                GamePlayerToken token = new GamePlayerToken();
                token.playerMatchId = state.playerMatchId;
                token.playerLocalId = this.token.playerLocalId;
                token.playerTag = state.tag;
                token.teamId = state.teamId;
                token.gamePlayerState = (int)GamePlayerState.Target;
                BoltNetwork.Instantiate(BoltPrefabs.GamePlayer_Target, token, _position, Quaternion.identity);
            }
        }

        public void SpawnGamePlayerBomb(Vector3 _position)
        {
            if(entity.isOwner)
            {
                // Bomb variant; carries only the id, tag and team fields.
                GamePlayerToken token = new GamePlayerToken();
                token.playerMatchId = state.playerMatchId;
                token.playerLocalId = this.token.playerLocalId;
                token.playerTag = state.tag;
                token.teamId = state.teamId;
                token.gamePlayerState = (int)GamePlayerState.Bomb;
                BoltNetwork.Instantiate(BoltPrefabs.GamePlayer_Bomb, token, _position, Quaternion.identity);
            }
        }

        #endregion

        #region Team

        void TeamSetup()
        {
            // Subscribes to GameManager's teamSetting and applies it once straight away, so the
            // current setting takes effect without waiting for a change.
            GameManager.instance.state.AddCallback("teamSetting", TeamOnGameManagerTeamSettingChanged);
            TeamOnGameManagerTeamSettingChanged();
        }

        void TeamOnGameManagerTeamSettingChanged()
        {
            // In free-for-all the owner uses the match id as both team and slot, e.g. id 4 gives
            // team 4 and slot 4; LobbySlotChanged is called directly so every peer refreshes its
            // slot UI.
            if(GameManager.instance.state.teamSetting == (int)TeamSetting.FREE) // FFA
            {
                if(entity.isOwner)
                {
                    state.teamId = state.playerMatchId;
                    state.lobbySlot = state.teamId;
                }

                LobbySlotChanged();
            }
            else // Teams
            {
                // In team mode the owner maps its slot to a team through slotTeamMap; with slot -1
                // the team is left unchanged.
                if(entity.isOwner)
                {
                    if(state.lobbySlot != -1)
                    {
                        state.teamId = UI_OnlineLobby.slotTeamMap[state.lobbySlot];
                    }
                }
            }
        }

        void TeamDecommission()
        {
            // Null check covers teardown after GameManager is already gone.
            if(GameManager.instance != null)
            {
                GameManager.instance.state.RemoveCallback("teamSetting", TeamOnGameManagerTeamSettingChanged);
            }
        }

        #endregion

        #region Tag

        void TagAttached()
        {
            state.AddCallback("tag", TagChanged);
        }

        void TagSetup()
        {
            if(entity.isOwner)
            {
                // AI tags are "AI" plus id+1, e.g. id 0 gives "AI1"; the token's playerLocalId is
                // also overwritten with the match id.
                if(token.isAI)
                {
                    token.playerLocalId = state.playerMatchId;
                    state.tag = "AI" + (state.playerMatchId + 1);
                }
                else
                {
                    // Humans with local id 0 keep their current tag; others get "P" plus id+1.
                    if(state.playerLocalId != 0)
                    {
                        state.tag = "P" + (state.playerMatchId + 1);
                    }
                }
            }
        }

        void TagChanged()
        {
            // Online only; relabels the occupied slot when the tag replicates.
            if(NetworkManager.NetworkState == NetworkState.Server || NetworkManager.NetworkState == NetworkState.Client)
            {
                if(state.lobbySlot != -1)
                {
                    UI_OnlineLobby.playerSlots[state.lobbySlot].SetTag(state.tag);
                }
            }
        }

        #endregion
    }
}
