/*
 * Holds the game's static C# hooks and, as a Bolt global listener, turns each incoming Bolt event
 * into a call on those hooks or on the scene's managers. The handlers here check each hook for
 * null before raising it; only ExplosionLobbyPlayer starts with an empty delegate. Match start and
 * end are subscribed in Awake and removed in OnDestroy, and they only switch the camera mode. The
 * round-start screen handler moves every local player's input to the Menu maps, and a coroutine
 * puts the Player maps back three seconds later. Entity handlers skip events whose entity is null,
 * and some steps run only on the server.
 */
using System;
using System.Collections;
using UnityEngine;

namespace balmy
{
    // The game's C# hooks, and the Main scene's listener of the Bolt global events that hands them on.
    public class EventManager : Bolt.GlobalEventListener
    {
        public delegate void RoundStateDelegate();
        public delegate void RoundCleanupDelegate();
        public delegate void TimelimitDelegate();

        /// <summary>
        /// Each round hook may have no subscriber, which is why every handler below tests it for
        /// null before invoking it.
        /// </summary>
        [NonSerialized] public static RoundStateDelegate RoundStartEvent;
        [NonSerialized] public static RoundStateDelegate RoundEndEvent;
        [NonSerialized] public static RoundCleanupDelegate RoundCleanupEvent;
        /// <summary>
        /// Raised before the countdown; the handler that raises it also switches input and starts
        /// the timed routine that ends the overlay.
        /// </summary>
        [NonSerialized] public static Action RoundStartScreenEvent;
        [NonSerialized] public static TimelimitDelegate TimelimitStartedEvent;

        [NonSerialized] public static Action MatchStartEvent;
        [NonSerialized] public static Action MatchEndEvent;
        [NonSerialized] public static Action<bool> GamePauseEvent;
        [NonSerialized] public static Action<bool> MenuOverlayOpened;

        [NonSerialized] public static Action<Vector3, float> CameraMovementEvent;
        [NonSerialized] public static Action<bool> CameraSetLUTEnabledEvent;
        /// <summary>
        /// Takes a CameraMovementMode cast to int, so 0 is Menu and 1 is Game.
        /// </summary>
        [NonSerialized] public static Action<int> CameraSetModeEvent;
        [NonSerialized] public static Action<float> CameraUpdateTargetsEvent;
        /// <summary>
        /// Raising this with no subscriber would throw, as it has no empty default like
        /// ExplosionLobbyPlayer below.
        /// </summary>
        [NonSerialized] public static Action<CamShakeData> ExplosionEvent;
        [NonSerialized] public static Action<CamShakeData> ExplosionLobbyPlayer = delegate { }; // Volcano_Volcano invokes it with no listener

        [NonSerialized] public static Action<bool> BloomSettingChangedEvent;
        [NonSerialized] public static Action<Color> MouseJoystickColorChangedEvent;
        [NonSerialized] public static Action TagVisibilitySettingChangedEvent;
        [NonSerialized] public static Action ProfileChangedEvent;
        [NonSerialized] public static Action SkinUnlockedEvent;

        [NonSerialized] public static Action PlayerLoggedInEvent;
        [NonSerialized] public static Action PlayerLoggedOutEvent;
        [NonSerialized] public static Action LobbyPublishedEvent;
        [NonSerialized] public static Action LobbyPlayerConnectedEvent;
        [NonSerialized] public static Action<int> LobbyPlayerDisconnectedEvent;
        [NonSerialized] public static Action<int> LobbyPlayerRemovedEvent;
        [NonSerialized] public static Action BoltShutdownDoneEvent;

        /// <summary>
        /// Seconds the round-start overlay stays up before player input returns;
        /// RoundStartScreenRoutine waits exactly this long.
        /// </summary>
        const float roundStartScreenDuration = 3f;

        /// <summary>
        /// OnDestroy removes these same two handlers, so a destroyed listener is neither kept
        /// referenced by the static hooks nor called.
        /// </summary>
        void Awake()
        {
            MatchStartEvent += OnMatchStart;
            MatchEndEvent += OnMatchEnd;
        }

        void OnDestroy()
        {
            MatchStartEvent -= OnMatchStart;
            MatchEndEvent -= OnMatchEnd;
        }

        // In a match the camera frames the players; back in the menus it goes to the menus' places.
        void OnMatchStart()
        {
            if (CameraSetModeEvent != null) CameraSetModeEvent((int)CameraMovementMode.Game);
        }

        void OnMatchEnd()
        {
            if (CameraSetModeEvent != null) CameraSetModeEvent((int)CameraMovementMode.Menu);
        }

        #region Round

        /// <summary>
        /// Each round handler forwards its Bolt event to the C# hook of the same name, when that
        /// hook has a subscriber.
        /// </summary>
        public override void OnEvent(RoundStartEvent evnt)
        {
            if (RoundStartEvent != null) RoundStartEvent();
        }

        public override void OnEvent(RoundEndEvent evnt)
        {
            if (RoundEndEvent != null) RoundEndEvent();
        }

        public override void OnEvent(RoundCleanupEvent evnt)
        {
            if (RoundCleanupEvent != null) RoundCleanupEvent();
        }

        public override void OnEvent(RoundStartScreenEvent evnt)
        {
            if (RoundStartScreenEvent != null) RoundStartScreenEvent();
            // With no player id the default -1 applies, so every local player loses the Player
            // maps and only the Menu maps stay enabled.
            ControllerManager.SetControllerCategory(ControllerCategory.Menu);
            StartCoroutine(RoundStartScreenRoutine());
        }

        // The round-start overlay holds the pads while it counts down; then it closes, the pads drive the players and the server starts the round.
        IEnumerator RoundStartScreenRoutine()
        {
            yield return new WaitForSeconds(roundStartScreenDuration);
            // The overlay is found by path under MenuManager on each call; if OverlayMenus or
            // RoundStart is renamed, Find returns null and this line throws.
            MenuManager.instance.transform.Find("OverlayMenus/RoundStart").gameObject.SetActive(false);
            ControllerManager.SetControllerCategory(ControllerCategory.Player);
            BomsyData.isInRoundStartScreen = false;
        }

        public override void OnEvent(GameManagerStartTimeLimitEvent evnt)
        {
            if (TimelimitStartedEvent != null) TimelimitStartedEvent();
        }

        public override void OnEvent(DestroyGridEvent evnt)
        {
            // Destroys all blocks and resets the pathfinding map at once, without the one-frame
            // wait that a new grid setup adds.
            GameManagerGrid.instance.DestroyGrid();
        }

        public override void OnEvent(PrepareForMapChange evnt)
        {
            UI_LoadingScreen.instance.DisplayLoadingScreen(true, 0f);
        }

        /// <summary>
        /// Shows or hides the loading screen by the event's show flag, whereas PrepareForMapChange
        /// only ever shows it.
        /// </summary>
        public override void OnEvent(GameManagerShowClientStatus evnt)
        {
            UI_LoadingScreen.instance.DisplayLoadingScreen(evnt.show, 0f);
        }

        #endregion

        #region Entities

        // An entity field arrives as null when the entity was destroyed before the event was delivered.
        public override void OnEvent(IHealthAdjustHealthGlobalEvent evnt)
        {
            // The target must carry an IHealth component, since the GetComponent result is used
            // without a check.
            if (evnt.targetEntity != null)
                evnt.targetEntity.GetComponent<IHealth>().AdjustHealthGlobal(evnt.healthDelta, evnt.attackerId, evnt.attackerTeamId, evnt.blastDirection);
        }

        public override void OnEvent(IHittableHitEvent evnt)
        {
            if (evnt.targetEntity != null)
                evnt.targetEntity.GetComponent<IHittable>().HitGlobal();
        }

        public override void OnEvent(IStompableStompEvent evnt)
        {
            if (evnt.targetEntity != null)
            {
                // An attackerId of -1 means no attacking player and gives team -1; otherwise the
                // team is read from that lobby player's state, so attackerId 2 reads
                // lobbyPlayers[2].state.teamId and that slot must be registered.
                int _attackerTeamId = evnt.attackerId == -1 ? -1 : LobbyPlayerRegistry.lobbyPlayers[evnt.attackerId].state.teamId;
                evnt.targetEntity.GetComponent<IStompable>().StompGlobal(evnt.attackerId, _attackerTeamId);
            }
        }

        public override void OnEvent(IForceableAddForceEvent evnt)
        {
            // These force events name their field entity, not targetEntity; the int forcerId is
            // cast to ForcerId (0 None, 1 Bomb_Vortex, 2 Bomb_Push).
            if (evnt.entity != null)
                evnt.entity.GetComponent<IForceable>().AddForce(evnt.force, evnt.reset, (ForcerId)evnt.forcerId, evnt.forcerMatchId, evnt.jump, evnt.resetState);
        }

        public override void OnEvent(IForceableAddForceTimedEvent evnt)
        {
            if (evnt.entity != null)
                evnt.entity.GetComponent<IForceable>().AddForceTimed(evnt.position, evnt.forceStrength, evnt.duration, evnt.radiusSize, evnt.reset, (ForcerId)evnt.forcerId, evnt.forcerMatchId, evnt.jump, evnt.resetState);
        }

        public override void OnEvent(IFreezableStartFreezeEvent evnt)
        {
            // Calls Freeze directly, so the target needs the Freeze component itself, not only
            // some IFreezable.
            if (evnt.targetEntity != null)
                evnt.targetEntity.GetComponent<Freeze>().StartFreeze();
        }

        public override void OnEvent(ItemPickupGlobalEvent evnt)
        {
            if (evnt.entity != null)
                evnt.entity.GetComponent<IItem>().ItemPickedUp();
        }

        // The sender bursts its plant itself; the other peers mirror it.
        public override void OnEvent(Swamp_PoisonPlantBurstEvent evnt)
        {
            if (!evnt.FromSelf && evnt.targetEntity != null)
                evnt.targetEntity.GetComponent<Swamp_PoisonPlant>().BurstLocal();
        }

        #endregion

        #region Players

        public override void OnEvent(GamePlayerDeathEvent evnt)
        {
            // Only the server writes the alive flag into the registry state; the remaining steps
            // run on every peer that receives the event.
            if (BoltNetwork.isServer)
                LobbyPlayerRegistry.instance.state.lobbyPlayers[evnt.playerMatchId].isAlive = false;

            // Only the death animation needs the entity; the stats, HUD and comeback steps below
            // still run when it is gone, since they use the match id.
            if (evnt.targetEntity != null)
                evnt.targetEntity.GetComponent<IPlayer>().Death(evnt.ragdollForce);

            StatsTracker.instance.OnGamePlayerDeath(evnt.playerMatchId, evnt.attackerId);
            UI_HUDManager.instance.OnGamePlayerDeath(evnt.playerMatchId);
            GameManagerPlayers.instance.ComebackOnGamePlayerDeath(evnt.playerMatchId, evnt.attackerId, evnt.position);
        }

        public override void OnEvent(SpawnGamePlayerBombEvent evnt)
        {
            // Unlike the entity handlers, this one does not test evnt.entity for null, so the
            // entity must still exist and carry a LobbyPlayer.
            GameManagerPlayers.instance.ComebackSpawnBomb(evnt.entity.GetComponent<LobbyPlayer>(), evnt.playerMatchId, evnt.spawnPosition);
        }

        public override void OnEvent(GamePlayerBombExplodedEvent evnt)
        {
            GameManagerPlayers.instance.ComebackOnBombExploded(evnt.playerMatchId);
        }

        public override void OnEvent(ClientSpawnedGamePlayerEvent evnt)
        {
            if (BoltNetwork.isServer)
            {
                // The server records per match id that the client spawned its player; other peers
                // do nothing with this event.
                GameManager.instance.clientSpawnedPlayer[evnt.playerMatchId] = true;
                LobbyPlayerRegistry.GamePlayerSpawned(evnt.playerMatchId);
            }
        }

        public override void OnEvent(GrantPlayerAchievement evnt)
        {
            LobbyPlayer _lobbyPlayer = LobbyPlayerRegistry.lobbyPlayers[evnt.playerMatchId];

            // Unlocks only on the peer that controls or owns this lobby player, and only when that
            // player's local id is 0; other local players on the same peer get nothing.
            if (_lobbyPlayer.entity.isControllerOrOwner && _lobbyPlayer.token.playerLocalId == 0)
                SteamStatsAndAchievements.instance.UnlockAchievementId((Achievement)evnt.achievementId);
        }

        #endregion

        #region Lobby

        public override void OnEvent(LobbyPlayerRegisteredEvent evnt)
        {
            evnt.entity.GetComponent<LobbyPlayer>().RegisteredCallback(evnt.playerMatchId);
        }

        // UI_GameModeTeamSelection sends a team only; UI_OnlineLobby also sends the lobby slot it chose.
        public override void OnEvent(LobbyPlayerSetTeamEvent evnt)
        {
            LobbyPlayer _lobbyPlayer = LobbyPlayerRegistry.lobbyPlayers[evnt.playerMatchId];

            // Only the owner writes the team into the entity's state; on any other peer this event
            // changes nothing.
            if (_lobbyPlayer.entity.isOwner)
            {
                _lobbyPlayer.state.teamId = evnt.teamId;

                // The lobby slot is stored only when NetworkManager reports Server or Client; in
                // any other state only the team is kept.
                if (NetworkManager.NetworkState == NetworkState.Server || NetworkManager.NetworkState == NetworkState.Client)
                    _lobbyPlayer.state.lobbySlot = evnt.lobbySlot;
            }
        }

        public override void OnEvent(LobbyPlayerRequestTeamSwap evnt)
        {
            // Swap requests are settled only by the server's lobby UI; clients ignore them.
            if (BoltNetwork.isServer)
                UI_OnlineLobby.instance.OnLobbyPlayerRequestTeamSwap(evnt.playerMatchId);
        }

        public override void OnEvent(LobbyCountdownEvent evnt)
        {
            // Starts the lobby countdown on every peer that receives the event.
            UI_OnlineLobby.instance.OnLobbyCountdown();
        }

        #endregion
    }
}
