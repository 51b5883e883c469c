/*
 * NetworkManager is a scene singleton, set in Awake, whose Start runs the startup chain; as a Bolt
 * global listener it turns Bolt's callbacks into game steps. NetworkStartup records the chosen
 * NetworkState and launches Bolt. BoltStartDone then registers the tokens, spawns the host's
 * shared objects and moves the menu. Connections and scene loads are matched against the
 * LobbyPlayerRegistry slots, either to raise lobby events or to tell GameManager that a player has
 * loaded. Shutdown goes through Bolt and ends in OnBoltShutdownDone, which resets the lobby state
 * and returns to the main menu.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{
    /// <summary>
    /// NetworkStartup sets this before Bolt starts, and BoltStartDone branches on it to pick a menu
    /// or the tutorial.
    /// </summary>
    public enum NetworkState
    {
        SinglePlayer,
        Tutorial,
        Server,
        Client
    }

    public enum LobbyType
    {
        OPEN_PUBLIC,
        OPEN_PRIVATE
    }

    // Starts and stops Bolt, holds the hosted lobby, and starts the game on the Main scene.
    public class NetworkManager : Bolt.GlobalEventListener
    {
        /// <summary>
        /// Assigned in Awake, so it is null until this component has awoken.
        /// </summary>
        [System.NonSerialized] public static NetworkManager Instance;
        /// <summary>
        /// As a static it starts as SinglePlayer and keeps its value across Bolt sessions until
        /// NetworkStartup sets it again.
        /// </summary>
        [System.NonSerialized] public static NetworkState NetworkState = NetworkState.SinglePlayer;

        /// <summary>
        /// Connected stores the client's link to the host here, and OnBoltShutdownDone clears it.
        /// </summary>
        [System.NonSerialized] public static BoltConnection _connectionToLobby;
        /// <summary>
        /// NetworkStartup resets these for a server. Only the name is ever sent to Bolt, and only
        /// once _hostedLobbyPublished is true.
        /// </summary>
        [System.NonSerialized] public static string _hostedLobbyName = string.Empty;
        [System.NonSerialized] public static string _hostedLobbySecret = "public";
        [System.NonSerialized] public static short _hostedLobbyType = 0;
        [System.NonSerialized] public static bool _hostedLobbyPublished = false;

        /// <summary>
        /// The environment index that the tutorial match is forced to use.
        /// </summary>
        const int tutorialEnvironment = 0;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            StartCoroutine(StartupRoutine());
        }

        // After every Start of the Main scene: the profile, the audio first (the settings set its volumes), then the settings, then the main menu.
        IEnumerator StartupRoutine()
        {
            // Waiting one frame lets the other objects in the scene finish their own Awake and
            // Start before the managers are initialised.
            yield return null;

            SaveManager.Load();
            // The lookup is by name, so the scene needs a GameObject called AudioManager with that
            // component, or this call throws.
            GameObject.Find("AudioManager").GetComponent<AudioManager>().Init();
            SettingsManager.Init();
            MenuManager.AbsStateSwitcher(MenuAbsState.MainMenu);
        }

        #region Startup

        /// <summary>
        /// The host's lobby defaults are set up only when hosting. The state is stored before the
        /// launch because BoltStartDone reads it when Bolt reports back; Tutorial and SinglePlayer
        /// share one launch and are told apart only by this state.
        /// </summary>
        public static void NetworkStartup(NetworkState _state)
        {
            if (_state == NetworkState.Server)
            {
                // The lobby name is built from the profile tag; for example, the tag BOMSY gives
                // BOMSY'S LOBBY.
                _hostedLobbyName = SaveManager.tagSetting + "'S LOBBY";
                _hostedLobbySecret = "public";
                _hostedLobbyType = 0;
                _hostedLobbyPublished = false;
            }

            NetworkState = _state;

            switch (_state)
            {
                case NetworkState.SinglePlayer:
                case NetworkState.Tutorial:
                    BoltLauncher.StartSinglePlayer();
                    break;

                case NetworkState.Server:
                    BoltLauncher.StartServer();
                    break;

                case NetworkState.Client:
                    BoltLauncher.StartClient();
                    break;
            }
        }

        // The registry before any LobbyPlayer and before the GameManager (whose Lobby state reads the registry), then the host's player 0.
        public override void BoltStartDone()
        {
            // The tokens are registered first, so that the LobbyPlayer token below and later bomb,
            // player and disconnect tokens can be written and read.
            BoltNetwork.RegisterTokenClass<BombToken>();
            BoltNetwork.RegisterTokenClass<GamePlayerToken>();
            BoltNetwork.RegisterTokenClass<LobbyPlayerToken>();
            BoltNetwork.RegisterTokenClass<DisconnectToken>();

            if (BoltNetwork.isServer)
            {
                BoltNetwork.Instantiate(BoltPrefabs.LobbyPlayerRegistry);
                BoltNetwork.Instantiate(BoltPrefabs.GameManager);

                // This is the host's own slot: local id 0, a local human player, not AI.
                LobbyPlayerToken _token = new LobbyPlayerToken();
                _token.playerLocalId = 0;
                _token.isLocalGamePlayer = true;
                _token.isAI = false;
                BoltNetwork.Instantiate(BoltPrefabs.LobbyPlayer, _token);
            }

            switch (NetworkState)
            {
                case NetworkState.SinglePlayer:
                    MenuManager.AbsStateSwitcher(MenuAbsState.LocalLobby);
                    break;

                case NetworkState.Tutorial:
                    // The tutorial skips the lobby: it sets the environment on GameManager's
                    // networked state and goes straight to PreMatch, so GameManager.instance must
                    // already exist here.
                    GameManager.instance.state.environment = tutorialEnvironment;
                    GameManager.instance.SetGameState(GameState.PreMatch);
                    break;

                case NetworkState.Server:
                    MenuManager.AbsStateSwitcher(MenuAbsState.OnlineLobby);
                    break;

                case NetworkState.Client:
                    MenuManager.AbsStateSwitcher(MenuAbsState.LobbyBrowser);
                    break;
            }
        }

        // The server counts every LobbyPlayer of a peer that has loaded the match's scene, its own included.
        public override void SceneLoadLocalDone(string _scene)
        {
            if (BoltNetwork.isServer)
            {
                for (int i = 0; i < LobbyPlayerRegistry.lobbyPlayers.Length; i++)
                {
                    // A null connection marks a slot that lives on the host, such as its local
                    // players or CPUs, so each of these is reported once when the host's scene is
                    // done; for example, a host with one CPU makes two calls.
                    if (LobbyPlayerRegistry.lobbyPlayers[i] != null && LobbyPlayerRegistry.playerConnections[i] == null)
                        GameManager.instance.OnClientLoadedScene();
                }
            }
        }

        public override void SceneLoadRemoteDone(BoltConnection _connection)
        {
            for (int i = 0; i < LobbyPlayerRegistry.lobbyPlayers.Length; i++)
            {
                // There is one call per LobbyPlayer owned by that connection, so a client with two
                // local players counts twice.
                if (LobbyPlayerRegistry.lobbyPlayers[i] != null && LobbyPlayerRegistry.playerConnections[i] == _connection)
                    GameManager.instance.OnClientLoadedScene();
            }
        }

        public override void Connected(BoltConnection _connection)
        {
            if (BoltNetwork.isServer)
            {
                // The null check keeps the call from throwing when nothing is subscribed.
                if (EventManager.LobbyPlayerConnectedEvent != null) EventManager.LobbyPlayerConnectedEvent();
            }
            else
            {
                // A client's only connection is the one to the host, so it is stored for other
                // code to use.
                _connectionToLobby = _connection;
            }
        }

        public override void Disconnected(BoltConnection _connection)
        {
            if (BoltNetwork.isServer)
            {
                for (int i = 0; i < LobbyPlayerRegistry.playerConnections.Length; i++)
                {
                    // The event carries the slot index and is raised once for each slot that the
                    // dropped connection owned.
                    if (LobbyPlayerRegistry.playerConnections[i] == _connection && EventManager.LobbyPlayerDisconnectedEvent != null)
                        EventManager.LobbyPlayerDisconnectedEvent(i);
                }
            }
            else
            {
                // For a client, losing the host is treated as an error. A DisconnectToken whose
                // data is "Kicked" gives the kick message; any other data, or no token, gives the
                // lost-connection message; then Bolt is shut down.
                MenuManager.disconnectedWithError = true;
                DisconnectToken _token = _connection.DisconnectToken as DisconnectToken;
                MenuManager.disconnectionMessage = _token != null && _token.data == "Kicked" ? "YOU WERE KICKED FROM THE LOBBY." : "THE CONNECTION TO THE LOBBY WAS LOST.";
                NetworkingShutdown();
            }
        }

        #endregion

        #region Shutdown

        public static void NetworkingShutdown()
        {
            BoltLauncher.Shutdown();
        }

        public override void BoltShutdownBegin(Bolt.AddCallback _registerDoneCallback)
        {
            // Registering the callback makes Bolt call OnBoltShutdownDone once its shutdown has
            // finished.
            _registerDoneCallback(OnBoltShutdownDone);
        }

        void OnBoltShutdownDone()
        {
            // This clears the session's lobby state so that the next NetworkStartup starts fresh;
            // NetworkState itself is left unchanged.
            _connectionToLobby = null;
            _hostedLobbyPublished = false;

            // The lobby screens let go of the old GameManager, so that the next lobby sets them up again.
            if (UI_OnlineLobby.instance != null) UI_OnlineLobby.instance.Decommission();
            if (UI_OnlineLobbyOptions.instance != null) UI_OnlineLobbyOptions.instance.Decommission();
            if (UI_LocalLobby.instance != null) UI_LocalLobby.instance.Decommission();
            if (UI_MatchOptions.instance != null) UI_MatchOptions.instance.Decommission();

            MenuManager.AbsStateSwitcher(MenuAbsState.MainMenu);

            if (EventManager.BoltShutdownDoneEvent != null) EventManager.BoltShutdownDoneEvent();
            MenuManager.OnBoltShutdownDone();
        }

        #endregion

        #region Lobby

        public void UpdateLobby()
        {
            // Only the lobby name is sent as host info, with no token; before StartPublishingLobby
            // has run, this does nothing.
            if (_hostedLobbyPublished)
                BoltNetwork.SetHostInfo(_hostedLobbyName, null);
        }

        public void StartPublishingLobby()
        {
            // The flag must be set before UpdateLobby is called, because UpdateLobby skips
            // publishing while it is false.
            _hostedLobbyPublished = true;
            UpdateLobby();

            if (EventManager.LobbyPublishedEvent != null) EventManager.LobbyPublishedEvent();
        }

        // The demo's hosting gate. The rule that would open it (and the hours left) is not in the code, so it answers locked.
        public void CanHostLobby(out bool _canHostLobby, out int _hoursRemaining)
        {
            _canHostLobby = false;
            _hoursRemaining = 0;
        }

        #endregion
    }
}
