/*
 * Drives the game's menu screens as two static state machines. One is an absolute menu, a full
 * panel or none during play, and the other is an overlay laid on top of it. AbsStateSwitcher and
 * OverlayStateSwitcher each run the exit branch for the current state, store the new state, and
 * then run the enter branch. Those branches show or hide child panels found once in Awake, and may
 * also set controller categories, move the camera, toggle the LUT and start music. Each fixed step
 * polls every Rewired player for pause and unpause input. When an overlay closes, a coroutine on
 * the instance set in Awake restores the UI selection that was current before the overlay opened.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;

using Rewired;

namespace balmy
{
    /// <summary>
    /// Full-screen menus, at most one shown at a time; switching hides the panel of the current
    /// value before showing the panel of the new one.
    /// </summary>
    public enum MenuAbsState
    {
        /// <summary>
        /// No absolute menu is shown; this is the state set when unpausing, and entering or exiting
        /// it changes nothing.
        /// </summary>
        None,

        MainMenu,
        About,
        LocalLobby,
				LocalLobbyMapSelection,
        OnlineGateway,
        OnlineOptions,
        LobbyBrowser,
        OnlineLobby,
        MatchOptions,
        OnlineLobbyOptions,
        GameModeTeamSelection,

        PauseMenu
    }

    /// <summary>
    /// Menus laid over the absolute menu, tracked separately so that opening one leaves the
    /// absolute state and its panel untouched.
    /// </summary>
    public enum MenuOverlayState
    {
        /// <summary>
        /// No overlay open; the pre-overlay selection is kept on a switch only when the state being
        /// left is not this one, or when the global menu is open.
        /// </summary>
        None,

        GameOptions,
        JoystickMap,
        ChangeControls,
        ProfileOptions,
        Giftbox,
        RoundStart,
        Scoreboard,
        Winnerboard
    }

    /// <summary>
    /// Singleton component whose state lives in static fields, so other scripts call the switchers
    /// without a reference; Awake binds the instance and the panel references that the static
    /// methods use.
    /// </summary>
    public class MenuManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; static code uses it to start coroutines and as the source object for UI
        /// sounds.
        /// </summary>
        [System.NonSerialized] public static MenuManager instance = null;

        /// <summary>
        /// Passed along with every camera target to CameraMovementEvent.
        /// </summary>
        const float cameraLerpSpeed = 3f;

        /// <summary>
        /// Camera targets indexed by AbsStateEnter: 0 for the main menu, 1 for the local lobby,
        /// online options, lobby browser and online lobby, 3 for match options and 4 for local map
        /// selection; states that move no camera leave it where the previous state put it.
        /// </summary>
        static Vector3[] cameraPositions = new Vector3[]
        {
            new Vector3(0f, 0f, -55f),
            new Vector3(-3.25f, -5f, -35f),
            new Vector3(0f, -5f, -35f),
            new Vector3(3.25f, -5f, -35f),
            new Vector3(6.5f, -5f, -35f)
        };

        /// <summary>
        /// Read and cleared by OnBoltShutdownDone, which shows disconnectionMessage only while this
        /// flag is set.
        /// </summary>
        [System.NonSerialized] public static bool disconnectedWithError = false;
        [System.NonSerialized] public static string disconnectionMessage = string.Empty;

        [System.NonSerialized] public static MenuAbsState absState = MenuAbsState.None;
        /// <summary>
        /// Updated by every AbsStateSwitcher call, even when the new state equals the old one.
        /// </summary>
        [System.NonSerialized] public static MenuAbsState absStatePrevious = MenuAbsState.None;
        [System.NonSerialized] public static MenuOverlayState overlayState = MenuOverlayState.None;

        /// <summary>
        /// Selected UI object to return to when an overlay closes; captured when an overlay is
        /// entered and preserved across switches from one overlay to another.
        /// </summary>
        [System.NonSerialized] public static GameObject selectionPreOverlay = null;

        static GameObject mainMenu, about, localLobby,localLobbyMapSelection, onlineOptions, onlineGateway, lobbyBrowser, onlineLobby, matchOptions, gameModeTeamSelection;
        [System.NonSerialized] public static GameObject onlineLobbyOptions;
        static GameObject pauseMenu;

        /// <summary>
        /// roundStart is only activated by OnRoundStartScreen, not by entering the RoundStart
        /// overlay state.
        /// </summary>
        static GameObject gameOptions, joystickMap, changeControls, profileOptions, giftbox, roundStart;

        void Awake()
        {
            // Reserve singleton.
            instance = this;

            // Reference all absolute Menus.
            MenusAwake();
        }

        void Start()
        {
            EventManager.RoundStartScreenEvent += OnRoundStartScreen;
        }

        void FixedUpdate()
        {
            PauseFixedUpdate();
        }

        /// <summary>
        /// Shows the round-start panel directly rather than through OverlayStateSwitcher, so
        /// overlayState stays as it was and no pre-overlay selection is recorded.
        /// </summary>
        void OnRoundStartScreen()
        {
            // Music is picked by using the current environment as an index into musicEnvironment.
            AudioManager.instance.PlayMusic(BomsyData.musicEnvironment[GameManager.instance.state.environment], false);
            roundStart.SetActive(true);
        }

        void PauseFixedUpdate()
        {
            // Every Rewired player is polled, so any of them can pause, and whoever does takes
            // menu control.
            for (int i = 0; i < ControllerManager.rewiredPlayers.Length; i++)
            {
                // The state check stops a second player from re-pausing and taking control, for
                // example when players 0 and 2 press in the same step: i=0 pauses, then i=2 sees
                // PauseMenu and skips.
                if (ControllerManager.rewiredPlayers[i].GetButtonDown("StartPlayer") && absState != MenuAbsState.PauseMenu)
                    Pause(true, i);

                if (ControllerManager.rewiredPlayers[i].GetButtonDown("StartMenu") || ControllerManager.rewiredPlayers[i].GetButtonDown("Back"))
                {
                    // Unpausing happens only from the pause menu with no overlay open, so a Back
                    // press while an overlay is up does not unpause here.
                    if (absState == MenuAbsState.PauseMenu && overlayState == MenuOverlayState.None)
                        Pause(false);
                }
            }
        }

        /// <summary>
        /// Pausing switches to PauseMenu and gives menu controls only to _player. Unpausing always
        /// switches to None, whatever absState was before the pause, and sets the Player category.
        /// </summary>
        public void Pause(bool _pause, int _player = 0)
        {
            if (_pause)
            {
                AudioManager.instance.PlaySFX("sfx/UI_Next", instance.gameObject);

                AbsStateSwitcher(MenuAbsState.PauseMenu);

                // Only the pausing player drives the pause menu; every other index is set to the
                // None category.
                ControllerManager.SetControllerCategory(ControllerCategory.Menu, _player);

                for (int i = 0; i < ControllerManager.rewiredPlayers.Length; i++)
                {
                    if (i != _player)
                        ControllerManager.SetControllerCategory(ControllerCategory.None, i);
                }
            }
            else
            {
                AudioManager.instance.PlaySFX("sfx/UI_Back", instance.gameObject);

                AbsStateSwitcher(MenuAbsState.None);

                ControllerManager.SetControllerCategory(ControllerCategory.Player);
            }
        }

        /// <summary>
        /// Queues the disconnection prompt once per error; the flag is cleared first, so a later
        /// shutdown without an error shows nothing.
        /// </summary>
        public static void OnBoltShutdownDone()
        {
            if (disconnectedWithError)
            {
                disconnectedWithError = false;
                UI_Modal.QueuePrompt("DISCONNECTED", disconnectionMessage);
            }
        }

        /// <summary>
        /// Resolves panels by child path. Transform.Find returns null for a missing path, so
        /// reading .gameObject throws, Awake stops, and the fields after it stay unset.
        /// </summary>
        void MenusAwake()
        {
            mainMenu                = transform.Find("AbsoluteMenus/MainMenu"           ).gameObject;
            about                   = transform.Find("AbsoluteMenus/About"              ).gameObject;
            localLobby              = transform.Find("AbsoluteMenus/LocalLobby"         ).gameObject;
            localLobbyMapSelection  = transform.Find("AbsoluteMenus/LocalLobbyMapSelection").gameObject;
            onlineGateway           = transform.Find("AbsoluteMenus/OnlineGateway"      ).gameObject;
            onlineOptions           = transform.Find("AbsoluteMenus/OnlineOptions"      ).gameObject;
            lobbyBrowser            = transform.Find("AbsoluteMenus/LobbyBrowser"       ).gameObject;
            onlineLobby             = transform.Find("AbsoluteMenus/OnlineLobby"        ).gameObject;
            matchOptions            = transform.Find("AbsoluteMenus/MatchOptions"       ).gameObject;
            onlineLobbyOptions      = transform.Find("AbsoluteMenus/OnlineLobbyOptions" ).gameObject;
            gameModeTeamSelection   = transform.Find("AbsoluteMenus/GameModeTeamSelection").gameObject;
            pauseMenu               = transform.Find("AbsoluteMenus/PauseMenu"          ).gameObject;

            gameOptions             = transform.Find("OverlayMenus/GameOptions"         ).gameObject;
            joystickMap             = transform.Find("OverlayMenus/JoystickMap"         ).gameObject;
            changeControls          = transform.Find("OverlayMenus/ChangeControls"      ).gameObject;
            profileOptions          = transform.Find("OverlayMenus/ProfileOptions"      ).gameObject;
            giftbox                 = transform.Find("OverlayMenus/Giftbox"             ).gameObject;
            roundStart              = transform.Find("OverlayMenus/RoundStart"          ).gameObject;
        }

        // Absolute State Methods.

        // Switcher.

        public static void AbsStateSwitcher(MenuAbsState _state)
        {
            // Recorded before the exit branch runs, so it holds the state being left.
            absStatePrevious = absState;

            // Exit Current Absolute State.
            AbsStateExit(absState);

            // Assign Absolute State.
            absState = _state;

            // Enter New Absolute State.
            AbsStateEnter(absState);
        }

        // Exit Absolute State.

        static void AbsStateExit(MenuAbsState _state)
        {
            // Exit branches only hide panels; music, camera and controller category stay until the
            // next enter branch changes them.
            switch (_state)
            {
                case MenuAbsState.None:
                    break;

                case MenuAbsState.MainMenu:
                    mainMenu.SetActive(false);
                    break;

                case MenuAbsState.About:
                    about.SetActive(false);
                    break;

                case MenuAbsState.LocalLobby:
                    localLobby.SetActive(false);
                    break;

                case MenuAbsState.LocalLobbyMapSelection:
                    localLobbyMapSelection.SetActive(false);
                    break;

                case MenuAbsState.OnlineGateway:
                    onlineGateway.SetActive(false);
                    break;

                case MenuAbsState.OnlineOptions:
                    onlineOptions.SetActive(false);
                    break;

                case MenuAbsState.LobbyBrowser:
                    lobbyBrowser.SetActive(false);
                    break;

                case MenuAbsState.OnlineLobby:
                    onlineLobby.SetActive(false);
                    break;

                case MenuAbsState.MatchOptions:
                    matchOptions.SetActive(false);
                    break;

                case MenuAbsState.OnlineLobbyOptions:
                    onlineLobbyOptions.SetActive(false);
                    break;

                case MenuAbsState.GameModeTeamSelection:
                    gameModeTeamSelection.SetActive(false);
                    break;

                case MenuAbsState.PauseMenu:
                    pauseMenu.SetActive(false);
                    // Leaving the pause menu disables the LUT and reports the game as unpaused;
                    // the null check covers GamePauseEvent having no subscribers.
                    EventManager.CameraSetLUTEnabledEvent(false);

                    if (EventManager.GamePauseEvent != null)
                        EventManager.GamePauseEvent(false);
                    break;
            }
        }

        // Enter Absolute State.

        static void AbsStateEnter(MenuAbsState _state)
        {
            // Most menu states set the Menu controller category and enable the LUT before showing
            // their panel. PauseMenu sets no category because Pause assigns it per player.
            switch (_state)
            {
                case MenuAbsState.None:
                    break;

                case MenuAbsState.MainMenu:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    EventManager.CameraMovementEvent(cameraPositions[0], cameraLerpSpeed);
                    AudioManager.instance.PlayMusic("music/menu_main", true);
                    mainMenu.SetActive(true);
                    break;

                case MenuAbsState.About:
                    // About only shows its panel, keeping the camera, music and controls of the
                    // state it was entered from.
                    about.SetActive(true);
                    break;

                case MenuAbsState.LocalLobby:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    EventManager.CameraMovementEvent(cameraPositions[1], cameraLerpSpeed);
                    AudioManager.instance.PlayMusic("music/menu_pause_master", true);
                    localLobby.SetActive(true);

                    // Pending gifts open the Giftbox overlay on arrival. It opens after the lobby
                    // panel is active, and its enter branch records whatever the EventSystem has
                    // selected at that moment as the place to return to.
                    if (UI_Giftbox.giftboxQueue.Count > 0)
                        OverlayStateSwitcher(MenuOverlayState.Giftbox);
                    break;
                case MenuAbsState.LocalLobbyMapSelection:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    EventManager.CameraMovementEvent(cameraPositions[4], cameraLerpSpeed);
                    localLobbyMapSelection.SetActive(true);

                    break;
                // No camera move or music here, so both carry over from the previous state.
                case MenuAbsState.OnlineGateway:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    onlineGateway.SetActive(true);
                    break;

                case MenuAbsState.OnlineOptions:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    EventManager.CameraMovementEvent(cameraPositions[1], cameraLerpSpeed);
                    AudioManager.instance.PlayMusic("music/menu_main", true);
                    onlineOptions.SetActive(true);
                    break;

                case MenuAbsState.LobbyBrowser:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    EventManager.CameraMovementEvent(cameraPositions[1], cameraLerpSpeed);
                    lobbyBrowser.SetActive(true);
                    break;

                case MenuAbsState.OnlineLobby:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    EventManager.CameraMovementEvent(cameraPositions[1], cameraLerpSpeed);
                    AudioManager.instance.PlayMusic("music/menu_pause_master", true);
                    onlineLobby.SetActive(true);

                    if (UI_Giftbox.giftboxQueue.Count > 0)
                        OverlayStateSwitcher(MenuOverlayState.Giftbox);
                    break;

                case MenuAbsState.MatchOptions:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    EventManager.CameraMovementEvent(cameraPositions[3], cameraLerpSpeed);
                    matchOptions.SetActive(true);
                    break;

                case MenuAbsState.OnlineLobbyOptions:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    onlineLobbyOptions.SetActive(true);
                    break;

                case MenuAbsState.GameModeTeamSelection:
                    ControllerManager.SetControllerCategory(ControllerCategory.Menu);
                    EventManager.CameraSetLUTEnabledEvent(true);
                    gameModeTeamSelection.SetActive(true);
                    break;

                // The pause menu leaves the camera and controllers as they are; listeners are told
                // of the pause before the panel appears.
                case MenuAbsState.PauseMenu:
                    EventManager.CameraSetLUTEnabledEvent(true);

                    if (EventManager.GamePauseEvent != null)
                        EventManager.GamePauseEvent(true);

                    pauseMenu.SetActive(true);
                    break;
            }
        }

        // Overlay State Methods.

        // Switcher.

        public static void OverlayStateSwitcher(MenuOverlayState _state)
        {
            // Copies are taken first because OverlayStateEnter overwrites selectionPreOverlay with
            // the current selection, which may lie inside the overlay being left.
            GameObject _selectionPreOverlay = selectionPreOverlay;
            // Example: button A is selected and GameOptions opens from no overlay, so
            // selectionPreOverlay = A. Switching to JoystickMap makes the enter branch capture a
            // GameOptions button, but the previous state is GameOptions, so A is put back and
            // closing JoystickMap returns to A.
            MenuOverlayState _overlayStatePrevious = overlayState;

            // Exit Current Overlay State.
            OverlayStateExit(overlayState);

            // Assign Overlay State.
            overlayState = _state;

            // Enter New Overlay State.
            OverlayStateEnter(overlayState);

            // From one overlay (or the global menu) to another: keep the selection from before the first one.
            if (_overlayStatePrevious != MenuOverlayState.None || UI_GlobalMenu.isOpen)
                selectionPreOverlay = _selectionPreOverlay;
        }

        // Exit Overlay State.

        static void OverlayStateExit(MenuOverlayState _state)
        {
            // Each overlay exit schedules the selection restore before hiding its panel.
            // overlayState still holds the closing overlay at this point, since the switcher
            // assigns the new state afterwards. RoundStart has no case, so leaving it does
            // nothing.
            switch (_state)
            {
                case MenuOverlayState.None:
                    break;

                case MenuOverlayState.GameOptions:
                    ReturnToPreOverlaySelection();
                    gameOptions.SetActive(false);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(false);
                    break;

                case MenuOverlayState.JoystickMap:
                    ReturnToPreOverlaySelection();
                    joystickMap.SetActive(false);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(false);
                    break;

                case MenuOverlayState.ChangeControls:
                    ReturnToPreOverlaySelection();
                    changeControls.SetActive(false);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(false);
                    break;

                case MenuOverlayState.ProfileOptions:
                    ReturnToPreOverlaySelection();
                    profileOptions.SetActive(false);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(false);
                    break;

                case MenuOverlayState.Giftbox:
                    ReturnToPreOverlaySelection();
                    giftbox.SetActive(false);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(false);
                    break;

                case MenuOverlayState.Scoreboard:
                    ReturnToPreOverlaySelection();
                    // Scoreboard and Winnerboard are toggled through their own singletons rather
                    // than through panels found in MenusAwake.
                    UI_Scoreboard.instance.SetScoreboardEnabled(false);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(false);
                    break;

                case MenuOverlayState.Winnerboard:
                    ReturnToPreOverlaySelection();
                    UI_WinnerBoard.instance.SetWinnerboardEnabled(false);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(false);
                    break;
            }
        }

        // Enter Overlay State.

        static void OverlayStateEnter(MenuOverlayState _state)
        {
            // Each overlay records the current selection before its panel appears and can take
            // focus.
            switch (_state)
            {
                case MenuOverlayState.None:
                    break;

                case MenuOverlayState.GameOptions:
                    selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
                    gameOptions.SetActive(true);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(true);
                    break;

                case MenuOverlayState.JoystickMap:
                    selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
                    joystickMap.SetActive(true);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(true);
                    break;

                case MenuOverlayState.ChangeControls:
                    selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
                    changeControls.SetActive(true);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(true);
                    break;

                case MenuOverlayState.ProfileOptions:
                    selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
                    profileOptions.SetActive(true);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(true);
                    break;

                case MenuOverlayState.Giftbox:
                    selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
                    giftbox.SetActive(true);
                    if (EventManager.MenuOverlayOpened != null) EventManager.MenuOverlayOpened(true);
                    break;

                // RoundStart only records the selection; its panel is shown by OnRoundStartScreen.
                case MenuOverlayState.RoundStart:
                    selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
                    break;

                case MenuOverlayState.Scoreboard:
                    selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
                    UI_Scoreboard.instance.SetScoreboardEnabled(true);
                    break;

                case MenuOverlayState.Winnerboard:
                    selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
                    UI_WinnerBoard.instance.SetWinnerboardEnabled(true);
                    break;
            }
        }

        // General Methods.

        public static void ReturnToPreOverlaySelection()
        {
            // Passes the overlayState of the moment, which is the overlay being closed when called
            // from OverlayStateExit.
            instance.StartCoroutine(instance.ReturnToPreOverlaySelectionRoutine(overlayState));
        }

        /// <summary>
        /// Restores focus after a delay, unless a different overlay has taken over in the meantime.
        /// </summary>
        IEnumerator ReturnToPreOverlaySelectionRoutine(MenuOverlayState _overlayState)
        {
            // Waits one frame and then 0.1 seconds of scaled time, so the panel switch has
            // finished before focus moves.
            yield return null;

            yield return new WaitForSeconds(0.1f);
            // Gives up when a different overlay is open by now, leaving focus with it, and
            // continues when no overlay or the same one is open. Example: on a GameOptions to
            // JoystickMap switch, overlayState is JoystickMap, so nothing is restored.
            if (overlayState != MenuOverlayState.None && overlayState != _overlayState)
                yield break;
            // Clearing first makes the next call a real change even if the saved object is already
            // selected, since the EventSystem ignores reselecting the current object.
            EventSystem.current.SetSelectedGameObject(null);

            // selectionPreOverlay is read now, after OverlayStateSwitcher may have restored it,
            // not when the coroutine started; it can be null if nothing was selected when the
            // overlay opened.
            EventSystem.current.SetSelectedGameObject(selectionPreOverlay);
        }
    }
}
