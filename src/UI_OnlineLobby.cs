/*
 * Runs the online lobby screen. Awake finds child UI elements by transform path for each section:
 * navigation, the publish message, the countdown timer, player slots, match options, lobby options
 * and the map. OnEnable turns on the host-only controls. It then starts a coroutine that polls
 * every 0.1 seconds until GameManager.instance exists and its Bolt entity is attached. After that,
 * each section subscribes to GameManager state callbacks and redraws itself from that shared
 * networked state. Slot occupancy lives in static arrays, and team moves are decided here and then
 * broadcast as Bolt events. Decommission stops the polling, clears the attached flag and resets
 * every section's widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Bolt;

using Rewired;

namespace balmy
{
    /// <summary>
    /// Handles all logic for the online lobby.
    /// </summary>
    public class UI_OnlineLobby : MonoBehaviour
    {
        /// <summary>
        /// Awake overwrites this, so it refers to the lobby that woke most recently. PublishLobby
        /// plays its sound through it.
        /// </summary>
        public static UI_OnlineLobby instance = null;

        /// <summary>
        /// Each *Awake call only caches references and wires listeners. Later code, such as
        /// LobbyPlayerAddedLocal and the countdown, reads bMatchOptions, bLobbyOptions and sbiMap,
        /// so these calls must finish before any network callback arrives.
        /// </summary>
        private void Awake()
        {
            instance = this;
            
            NavigationAwake();
            OnlineOptionsAwake();
            PublishLobbyAwake();
            TimerAwake();
            
            LobbyPlayersAwake();
            
            PlayerSlotsAwake();
            MatchOptionsAwake();
            LobbyOptionsAwake();
            MapAwake();
        }

        /// <summary>
        /// Static and not assigned in this class. NavSwapTeams does nothing while it is null.
        /// </summary>
        [NonSerialized]
        public static LobbyPlayer localLobbyPlayer = null;
        /// <summary>
        /// Gates team swaps. It also stops OnEnable from polling again once the GameManager
        /// callbacks are registered; only GameManagerAttachedDecommission clears it.
        /// </summary>
        private bool gameManagerAttached = false;

        private void OnEnable()
        {
            NavigationOnEnable();
            PublishLobbyOnEnable();
            MatchOptionsOnEnable();
            LobbyOptionsOnEnable();
            MapOnEnabled();

            // If the lobby is already attached, no new routine starts. This means re-enabling
            // without Decommission does not subscribe the state callbacks a second time.
            StartGameManagerAttachedRoutine(true);
        }

        /// <summary>
        /// Kept so a polling routine that is still running can be stopped by
        /// StartGameManagerAttachedRoutine.
        /// </summary>
        Coroutine gameManagerAttachedRoutine = null;
        bool isInGameManagerAttachedRoutine = false;

        /// <summary>
        /// Any running poll is always stopped first, so at most one runs. With _start false the
        /// method only stops. With true it starts a fresh poll unless the lobby is already
        /// attached.
        /// </summary>
        private void StartGameManagerAttachedRoutine(bool _start)
        {
            if (isInGameManagerAttachedRoutine)
            {
                StopCoroutine(gameManagerAttachedRoutine);
                isInGameManagerAttachedRoutine = false;
            }

            if (_start && !gameManagerAttached)
            {
                gameManagerAttachedRoutine = StartCoroutine(GameManagerAttachedRoutine());
            }
        }

        /// <summary>
        /// Two polling stages. The second loop reads GameManager.instance.entity, so it must not
        /// run until the first has seen a non-null instance.
        /// </summary>
        private IEnumerator GameManagerAttachedRoutine()
        {
            isInGameManagerAttachedRoutine = true;
            while (GameManager.instance == null)
                yield return new WaitForSeconds(0.1f);
            while (!GameManager.instance.entity.isAttached)
                yield return new WaitForSeconds(0.1f);
            gameManagerAttached = true;

            // PlayerSlots subscribes to maxPlayers before LobbyOptions, on the host, writes
            // maxPlayers. The slot refresh callback is therefore already registered when that
            // write happens.
            PlayerSlotsOnGameManagerAttached();
            MatchOptionsOnGameManagerAttached();
            LobbyOptionsOnGameManagerAttached();
            MapOnGameMangerAttached();

            // Cleared only on normal completion. StartGameManagerAttachedRoutine clears it when it
            // stops the routine early.
            isInGameManagerAttachedRoutine = false;
        }

        /// <summary>
        /// Stops any pending poll and resets the flag, so the next OnEnable waits for the
        /// GameManager again.
        /// </summary>
        private void GameManagerAttachedDecommission()
        {
            StartGameManagerAttachedRoutine(false);

            gameManagerAttached = false;
        }

        /// <summary>
        /// Detaching comes first. A poll still waiting cannot then finish after the reset and fill
        /// the widgets again with GameManager state.
        /// </summary>
        public void Decommission()
        {
            GameManagerAttachedDecommission();

            InputDecommission();

            NavigationDecommission();
            PublishLobbyDecommission();
            TimerDecommission();
            
            PlayerSlotsDecommission();

            MatchOptionsDecommission();
            LobbyOptionsDecommission();
            MapDecommission();
        }

        #region INPUT

        /// <summary>
        /// All lobby shortcuts are polled here, once per physics step.
        /// </summary>
        private void FixedUpdate()
        {
            InputFixedUpdate();
        }

        private void InputFixedUpdate()
        {
            // Returns early while the virtual keyboard, the global menu or any menu overlay is up,
            // so lobby shortcuts do not act under them.
            if (UI_VirtualKeyboard.isOpen || UI_GlobalMenu.isOpen || MenuManager.overlayState != MenuOverlayState.None)
                return;

            // Only Rewired player 0 is read. SliderLeft and SliderRight step the focused slider by
            // -1 or +1, and only while one is focused.
            if (ControllerManager.rewiredPlayers[0].GetButtonDown("SliderLeft") && sliderCurrent != null)
                sliderCurrent.ChangeSelection(-1);

            if (ControllerManager.rewiredPlayers[0].GetButtonDown("SliderRight") && sliderCurrent != null)
                sliderCurrent.ChangeSelection(1);

            // StartMenu is limited to the server here. SwapTeams and PublishLobby run their own
            // checks inside the called methods.
            if (ControllerManager.rewiredPlayers[0].GetButtonDown("StartMenu") && NetworkManager.NetworkState == NetworkState.Server)
                NavStart();

            if (ControllerManager.rewiredPlayers[0].GetButtonDown("SwapTeams"))
                NavSwapTeams();

            if (ControllerManager.rewiredPlayers[0].GetButtonDown("PublishLobby"))
                PublishLobby();
        }

        /// <summary>
        /// Set only through the SelectedEvent that MapOnEnabled wires on the host. On clients it
        /// stays null, so the slider shortcuts do nothing there.
        /// </summary>
        ISliderButton sliderCurrent = null;

        /// <summary>
        /// Any deselect clears the field, whichever slider sent it.
        /// </summary>
        private void OnSliderButtonSelected(ISliderButton _sliderButton, bool _selected)
        {
            if (_selected)
                sliderCurrent = _sliderButton;
            else
                sliderCurrent = null;
        }

        private void MakeSelection(GameObject _object)
        {
            StartCoroutine(MakeSelectionRoutine(_object));
        }

        /// <summary>
        /// Waits one frame and then 0.1 seconds, so the newly parented widget is in place before it
        /// is selected. Clearing the selection first makes the EventSystem treat the object as
        /// newly selected even if it was selected before.
        /// </summary>
        private IEnumerator MakeSelectionRoutine(GameObject _objectt)
        {
            yield return null;

            yield return new WaitForSeconds(0.1f);

            EventSystem.current.SetSelectedGameObject(null);

            EventSystem.current.SetSelectedGameObject(_objectt);
        }

        /// <summary>
        /// Drops the focused slider so slider shortcuts do nothing after the lobby is torn down.
        /// </summary>
        private void InputDecommission()
        {
            sliderCurrent = null;
        }

        #endregion
        #region NAVIGATION

        UI_Button bNavBack;
        UI_Button bSwapTeams;
        UI_Button bNavPublishLobby;
        UI_Button bNavStart;

        /// <summary>
        /// If a path is missing from the hierarchy, transform.Find returns null and the
        /// GetComponent call throws. Each lambda captures its button field, and the handlers ignore
        /// the button passed in.
        /// </summary>
        private void NavigationAwake()
        {
            bNavBack = transform.Find("Navigation/Anchor/Nav_Back").
                GetComponent<UI_Button>();
            bNavBack.onClick.AddListener(() => { BNavBackHandler(bNavBack); });

            bSwapTeams = transform.Find("Navigation/Anchor/Nav_SwapTeams").
                GetComponent<UI_Button>();
            bSwapTeams.onClick.AddListener(() => { BNavSwapTeamsHandler(bSwapTeams); });
            
            bNavPublishLobby = transform.Find("Navigation/Anchor/Nav_PublishLobby").
                GetComponent<UI_Button>();
            bNavPublishLobby.onClick.AddListener(() => { BNavPublishLobbyHandler(bNavPublishLobby); });

            bNavStart = transform.Find("Navigation/Anchor/Nav_Start").
                GetComponent<UI_Button>();
            bNavStart.onClick.AddListener(() => { BNavStartHandler(bNavStart); });
        }
        
        /// <summary>
        /// Only enables, and only on the host. Clients keep whatever interactable state the buttons
        /// already have, and NavigationDecommission turns both off.
        /// </summary>
        private void NavigationOnEnable()
        {
            if (BoltNetwork.isServer)
            {
                bNavPublishLobby.interactable = true;
                bNavStart.interactable = true;
            }
        }

        private void BNavBackHandler(Button target)
        {
            NavBack();
        }

        private void BNavSwapTeamsHandler(Button target)
        {
            NavSwapTeams();
        }

        /// <summary>
        /// Needs three things: the GameManager attached, a known local player and TEAM mode. It
        /// only sends a request carrying the local player's match id; the move itself is done by
        /// the public OnLobbyPlayerRequestTeamSwap.
        /// </summary>
        private void NavSwapTeams()
        {
            if (gameManagerAttached && localLobbyPlayer != null && GameManager.instance.state.teamSetting == (int)TeamSetting.TEAM)
            {
                LobbyPlayerRequestTeamSwap _event = LobbyPlayerRequestTeamSwap.Create();
                _event.playerMatchId = localLobbyPlayer.state.playerMatchId;
                _event.Send();
            }
        }

        private void BNavPublishLobbyHandler(Button target)
        {
            PublishLobby();
        }

        private void BNavStartHandler(Button target)
        {
            NavStart();
        }

        private void NavStart()
        {
            StartMatch();
        }

        /// <summary>
        /// Both the Back button and NavBack lead to the confirmation prompt in NavCloseLobby rather
        /// than leaving at once.
        /// </summary>
        private void NavBack()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            NavCloseLobby();
        }

        private void NavOpenMatchOptions()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
            MenuManager.AbsStateSwitcher(MenuAbsState.MatchOptions);
        }

        /// <summary>
        /// The warning text depends on role: the host is told everyone will be kicked. STAY has no
        /// callback. LEAVE calls NavCloseLobbyContinueCallback.
        /// </summary>
        public void NavCloseLobby()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            string message = String.Empty;

            if (BoltNetwork.isServer)
                message = "Leaving will kick everyone and shut down the lobby.";
            else
                message = "Are you sure you want to leave the lobby?";

            UI_Modal.QueuePrompt("WARNING",
                message,
                true,
                "STAY",
                null,
                true,
                "LEAVE",
                NavCloseLobbyContinueCallback);
        }

        /// <summary>
        /// Networking is shut down only after the player confirms LEAVE in the prompt.
        /// </summary>
        private void NavCloseLobbyContinueCallback()
        {
            NetworkManager.NetworkingShutdown();
        }

        /// <summary>
        /// Turns off the host-only buttons. NavigationOnEnable and PublishLobby are the only places
        /// here that turn them back on.
        /// </summary>
        private void NavigationDecommission()
        {
            bNavPublishLobby.interactable = false;
            bNavStart.interactable = false;
        }

        #endregion
        #region ONLINE OPTIONS

        UI_OnlineLobbyOptions onlineLobbyOptions;

        /// <summary>
        /// MenuManager supplies the options object, and Init is called once, here in Awake.
        /// </summary>
        private void OnlineOptionsAwake()
        {
            onlineLobbyOptions = MenuManager.onlineLobbyOptions.GetComponent<UI_OnlineLobbyOptions>();
            onlineLobbyOptions.Init();
        }

        #endregion
        #region PUBLISH LOBBY

        GameObject lobbyMsgPanel;
        Text tLobbyMsg;

        /// <summary>
        /// Holds the reason for the last failed publish check, for the prompt shown by
        /// PublishLobby.
        /// </summary>
        private string _publishLobbyInvalidMessage = String.Empty;

        const string lobbyNotReadyMsg = "LOBBY IS NOT YET JOINABLE. PUBLISH LOBBY WHEN READY.";

        /// <summary>
        /// The message text is set once. The panel is shown or hidden by PublishLobbyOnEnable,
        /// PublishLobby and PublishLobbyDecommission.
        /// </summary>
        private void PublishLobbyAwake()
        {
            lobbyMsgPanel = transform.Find("Panel_LobbyMessage").gameObject;
            tLobbyMsg = transform.Find("Panel_LobbyMessage/T_LobbyMessage").GetComponent<Text>();
            tLobbyMsg.text = lobbyNotReadyMsg;
        }

        /// <summary>
        /// The not-joinable notice appears only for a host whose lobby is not yet published.
        /// </summary>
        private void PublishLobbyOnEnable()
        {
            if (BoltNetwork.isServer && !NetworkManager._hostedLobbyPublished)
                lobbyMsgPanel.SetActive(true);
        }

        /// <summary>
        /// Acts only on the host and only before the lobby is published. On success, Start becomes
        /// usable, Publish is locked, the notice is hidden and NetworkManager begins publishing. On
        /// failure, the stored reason is shown instead.
        /// </summary>
        private void PublishLobby()
        {
            if (BoltNetwork.isServer && !NetworkManager._hostedLobbyPublished)
            {
                if (PublishLobbyValidCheck())
                {
                    AudioManager.instance.PlaySFX("sfx/UI_Next", instance.gameObject);
                    bNavStart.interactable = true;
                    bNavPublishLobby.interactable = false;
                    lobbyMsgPanel.SetActive(false);
                    NetworkManager.Instance.StartPublishingLobby();
                }
                else
                {
                    UI_Modal.QueuePrompt("INVALID SETTING", _publishLobbyInvalidMessage, false, String.Empty, null, true, "CONTINUE", null);
                }
            }
        }

        /// <summary>
        /// A private lobby whose secret is still the string "public" counts as having no password.
        /// For example, type OPEN_PRIVATE with secret "public" returns false and sets the message;
        /// any other secret passes.
        /// </summary>
        private bool PublishLobbyValidCheck()
        {
            bool _isOK = true;

            if ((int)NetworkManager._hostedLobbyType == (int)LobbyType.OPEN_PRIVATE &&
                NetworkManager._hostedLobbySecret == "public")
            {
                _isOK = false;
                _publishLobbyInvalidMessage = "LOBBY TYPE IS PRIVATE, BUT NO PASSWORD WAS SET.";
            }

            return _isOK;
        }

        private void PublishLobbyDecommission()
        {
            lobbyMsgPanel.SetActive(false);
        }

        #endregion
        #region TIMER

        /// <summary>
        /// Runs locally after StartMatchValidCheck. A player still in the team swap slot is first
        /// moved into the first free Red slot, otherwise the first free Blue slot. Then one
        /// countdown event is sent.
        /// </summary>
        private void StartMatch()
        {
            if (StartMatchValidCheck())
            {
                // Move team swap slot occupant into the lobby they selected. Other players explicitly make their selections.
                if (playerSlots[(int)UI_OnlineLobbySlots.TeamSwap].occupant != -1)
                {
                    OnLobbyPlayerRequestTeamSwap(playerSlots[(int)UI_OnlineLobbySlots.TeamSwap].occupant);
                }

                LobbyCountdownEvent _event = LobbyCountdownEvent.Create();
                _event.Send();
            }
            else
            {
                UI_Modal.QueuePrompt("INVALID SETTING", _startMatchInvalidMessage, false, String.Empty, null, true, "CONTINUE", null);
            }
        }

        private string _startMatchInvalidMessage = String.Empty;

        /// <summary>
        /// Both checks always run, and the later failure overwrites the message. For example, one
        /// player with minPlayers 2 and Dodgebomb in FREE mode gives false, and the prompt shows
        /// only the Dodgebomb text.
        /// </summary>
        private bool StartMatchValidCheck()
        {
            bool _isOK = true;

            if (LobbyPlayerRegistry.instance.state.lobbyPlayerCount < GameManager.instance.state.minPlayers)
            {
                _isOK = false;
                _startMatchInvalidMessage = string.Format("LOBBY MUST HAVE AT LEAST {0} PLAYERS.", GameManager.instance.state.minPlayers);
            }

            if (GameManager.instance.state.gameMode == (int)GameMode.Dodgebomb && GameManager.instance.state.teamSetting == (int)TeamSetting.FREE)
            {
                _isOK = false;
                _startMatchInvalidMessage = "GAMEMODE DODGEBOMB IS NOT COMPATIBLE WITH TEAM SETTING FFA.";
            }

            return _isOK;
        }

        GameObject timerPanel;
        Text tTimer;
        /// <summary>
        /// Number of seconds counted down before the host switches the game state.
        /// </summary>
        const float matchStartTime = 5f;

        /// <summary>
        /// Set by every countdown routine, but cleared only on the host when it moves the game to
        /// PreMatch.
        /// </summary>
        [NonSerialized]
        public bool countdownStarted = false;

        private void TimerAwake()
        {
            timerPanel = transform.Find("Panel_Timer").gameObject;
            tTimer = transform.Find("Panel_Timer/Text_Timer").GetComponent<Text>();
        }

        /// <summary>
        /// Each call starts its own routine. Two calls would run two countdowns side by side.
        /// </summary>
        public void OnLobbyCountdown()
        {
            StartCoroutine(StartMatchTimerRoutine());
        }

        /// <summary>
        /// The loop runs with i = 5, 4, 3, 2, 1. That gives five ticks, each showing the number and
        /// a sound followed by one second. The panel then hides, and one more second passes before
        /// the host sets PreMatch, about six seconds in all.
        /// </summary>
        IEnumerator StartMatchTimerRoutine()
        {
            countdownStarted = true;
            timerPanel.SetActive(true);

            // The host locks both option buttons so settings cannot change once the countdown has
            // begun.
            if (BoltNetwork.isServer)
            {
                bMatchOptions.interactable = false;
                bLobbyOptions.interactable = false;
            }
            
            for (float i = matchStartTime; i > 0; i -= 1)
            {
                tTimer.text = i.ToString();
                AudioManager.instance.PlaySFX("sfx/UI_Countdown", gameObject);
                yield return new WaitForSeconds(1f);
            }

            timerPanel.SetActive(false);
            yield return new WaitForSeconds(1f);
            
            if (BoltNetwork.isServer)
            {
                countdownStarted = false;
                GameManager.instance.SetGameState(GameState.PreMatch);
            }
        }

        /// <summary>
        /// Only hides the panel. countdownStarted and any running countdown routine are left as
        /// they are.
        /// </summary>
        private void TimerDecommission()
        {
            timerPanel.SetActive(false);
        }

        #endregion
        #region LOBBY PLAYER PIECES

        GameObject slotPlayerWidget;

        /// <summary>
        /// The parent that LobbyPlayerAddedLocal attaches the local player's widget to.
        /// </summary>
        private void LobbyPlayersAwake()
        {
            slotPlayerWidget = transform.Find("SlotPlayerWidget").gameObject;
        }

        /// <summary>
        /// Parents the widget with worldPositionStays false, so it takes the layout of
        /// slotPlayerWidget. It then builds an explicit navigation loop: widget right to match
        /// options, match options left back to the widget and right to the map slider. Finally it
        /// selects the widget after a short delay.
        /// </summary>
        public void LobbyPlayerAddedLocal(GameObject _lobbyPlayerWidget, int _playerMatchId)
        {
            _lobbyPlayerWidget.transform.SetParent(slotPlayerWidget.transform, false);
            
            ILobbyWidget _iLobbyWidget = _lobbyPlayerWidget.GetComponent<ILobbyWidget>();
            _iLobbyWidget.SelectWidget(true);

            Selectable _selectable = _lobbyPlayerWidget.GetComponent<Selectable>();
            // Navigation is a struct. It is filled in as a local and then assigned whole, because
            // a change to a copy read from the property would not apply.
            Navigation _navWidget = new Navigation();
            _navWidget.mode = Navigation.Mode.Explicit;
            _navWidget.selectOnRight = bMatchOptions;
            _selectable.navigation = _navWidget;

            // Replaces the match options navigation completely, so its up and down links are
            // cleared.
            Navigation _navMatchOptions = new Navigation();
            _navMatchOptions.mode = Navigation.Mode.Explicit;
            _navMatchOptions.selectOnLeft = _selectable;
            _navMatchOptions.selectOnRight = sbiMap;
            bMatchOptions.navigation = _navMatchOptions;

            MakeSelection(_selectable.gameObject);
        }

        #endregion
        #region PLAYER SLOTS 

        /// <summary>
        /// Awake fills the indices below TeamSwap from PlayerSlots/SlotN and fills TeamSwap from
        /// SlotSwap. An occupant of -1 means the slot is empty. Other classes can read these slots
        /// because the array is static.
        /// </summary>
        [NonSerialized]
        public static UI_OnlineLobbySlot[] playerSlots = new UI_OnlineLobbySlot[7];

        [NonSerialized]
        public static int[] slotTeamMap = new int[] { 0, 0, 0, 3, 3, 3, 5 };
        /// <summary>
        /// Maps a team id to its lobby slot indices; the position inside each array is the team
        /// place. PlayerSlotsAwake writes each entry by its TeamPlace value, so those values must
        /// stay within the lengths 3, 3 and 1.
        /// </summary>
        Dictionary<int, int[]> teamSlotIds = new Dictionary<int, int[]>()
        {
            { (int)Team.RED , new int[]{ (int)UI_OnlineLobbySlots.Red0, (int)UI_OnlineLobbySlots.Red1, (int)UI_OnlineLobbySlots.Red2 } },
            { (int)Team.BLUE , new int[]{ (int)UI_OnlineLobbySlots.Blue0, (int)UI_OnlineLobbySlots.Blue1, (int)UI_OnlineLobbySlots.Blue2 } },
            { (int)Team.SLOT , new int[]{ (int)UI_OnlineLobbySlots.TeamSwap } }
        };

        Text tSwapText;

        /// <summary>
        /// Slots are found by concatenated name, so PlayerSlots must contain children named Slot0
        /// upward for every index below TeamSwap.
        /// </summary>
        private void PlayerSlotsAwake()
        {
            for (int i = 0; i < (int)UI_OnlineLobbySlots.TeamSwap; i += 1)
            {
                playerSlots[i] = transform.Find("PlayerSlots/Slot" + i).GetComponent<UI_OnlineLobbySlot>();
                playerSlots[i].Init();
            }

            playerSlots[(int)UI_OnlineLobbySlots.TeamSwap] = transform.Find("SlotSwap").GetComponent<UI_OnlineLobbySlot>();
            playerSlots[(int)UI_OnlineLobbySlots.TeamSwap].Init();

            tSwapText = transform.Find("SlotSwap/Text").GetComponent<Text>();

            teamSlotIds[(int)Team.RED][(int)TeamPlace.RED_0] = (int)UI_OnlineLobbySlots.Red0;
            teamSlotIds[(int)Team.RED][(int)TeamPlace.RED_1] = (int)UI_OnlineLobbySlots.Red1;
            teamSlotIds[(int)Team.RED][(int)TeamPlace.RED_2] = (int)UI_OnlineLobbySlots.Red2;
            teamSlotIds[(int)Team.BLUE][(int)TeamPlace.BLUE_0] = (int)UI_OnlineLobbySlots.Blue0;
            teamSlotIds[(int)Team.BLUE][(int)TeamPlace.BLUE_1] = (int)UI_OnlineLobbySlots.Blue1;
            teamSlotIds[(int)Team.BLUE][(int)TeamPlace.BLUE_2] = (int)UI_OnlineLobbySlots.Blue2;
            teamSlotIds[(int)Team.SLOT][(int)TeamPlace.SLOT_0] = (int)UI_OnlineLobbySlots.TeamSwap;
        }

        /// <summary>
        /// Subscribes to teamSetting and maxPlayers, then refreshes once so that settings already
        /// present at attach time are shown.
        /// </summary>
        private void PlayerSlotsOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("teamSetting", PlayerSlotsGameManagerTeamSettingChanged);
            GameManager.instance.state.AddCallback("maxPlayers", PlayerSlotsRefreshSlots);

            PlayerSlotsRefreshSlots();
        }

        /// <summary>
        /// Placing a newly registered player reuses the swap logic. In FREE mode that returns at
        /// once, so no slot gets an occupant here.
        /// </summary>
        public void OnLobbyPlayerRegistered(int _playerMatchId)
        {
            OnLobbyPlayerRequestTeamSwap(_playerMatchId);
        }

        /// <summary>
        /// On the host, slot 0 is claimed directly for match id 0 without sending any event.
        /// </summary>
        public void OnServerLobbyPlayerRegistered()
        {
            playerSlots[0].occupant = 0;
        }

        private void PlayerSlotsGameManagerTeamSettingChanged()
        {
            PlayerSlotsRefreshSlots();
        }

        /// <summary>
        /// In FREE mode, slot i is enabled when i &lt; maxPlayers and colored from teamData[i]; for
        /// example, maxPlayers 4 enables slots 0 to 3 and disables 4 and 5. The swap slot is
        /// disabled and its label faded. Team settings other than FREE and TEAM change nothing.
        /// </summary>
        private void PlayerSlotsRefreshSlots()
        {
            int _teamSetting = GameManager.instance.state.teamSetting;

            switch (_teamSetting)
            {
                case (int)TeamSetting.FREE:
                    int _maxSlot = GameManager.instance.state.maxPlayers;

                    for (int i = 0; i < playerSlots.Length - 1; i += 1)
                    {
                        bool slotActive = i < _maxSlot;
                        playerSlots[i].SetSlotEnabled(slotActive, BomsyData.teamData[i].teamColor);
                    }
                    
                    playerSlots[(int)UI_OnlineLobbySlots.TeamSwap].SetSlotEnabled(false, BomsyData.teamSwapColor);

                    // Color is a struct, so the alpha is changed on a local copy before it is
                    // assigned to the label.
                    Color _color = BomsyData.teamSwapColor;
                    _color.a = 0.25f;
                    tSwapText.color = _color;
                    break;
                case (int)TeamSetting.TEAM:
                    // Dividing as a float before Ceiling rounds odd totals up. maxPlayers 5 gives
                    // 3 per side and maxPlayers 4 gives 2. Integer division would have truncated 5
                    // to 2.
                    int _maxPerTeam = (int)System.Math.Ceiling((float)GameManager.instance.state.maxPlayers / 2);

                    for (int i = 0; i < teamSlotIds[(int)Team.RED].Length; i += 1)
                    {
                        bool _slotActive = i < _maxPerTeam;
                        playerSlots[teamSlotIds[(int)Team.RED][i]].SetSlotEnabled(_slotActive, BomsyData.teamData[(int)Team.RED].teamColor);
                        playerSlots[teamSlotIds[(int)Team.BLUE][i]].SetSlotEnabled(_slotActive, BomsyData.teamData[(int)Team.BLUE].teamColor);
                    }

                    // In TEAM mode the swap slot is enabled and its label drawn at full opacity.
                    playerSlots[(int)UI_OnlineLobbySlots.TeamSwap].SetSlotEnabled(true, BomsyData.teamSwapColor);
                    tSwapText.color = BomsyData.teamSwapColor;
                    break;
            }
        }

        /// <summary>
        /// Order of preference: RED moves to the first free BLUE slot, else to the swap slot. BLUE
        /// moves to RED, else to the swap slot. SLOT moves to RED, else to BLUE. A free slot is one
        /// that is enabled and unoccupied. With no free target, or any other team id, nothing
        /// changes and no event is sent.
        /// </summary>
        public void OnLobbyPlayerRequestTeamSwap(int _playerMatchId)
        {
            int _newTeam = -1;
            int _newSlot = -1;

            if (GameManager.instance.state.teamSetting == (int)TeamSetting.FREE)
            {
                return;
            }

            // The current team comes from the player's networked state. The lobby slot arrays are
            // not used to decide it.
            int _currentTeam = LobbyPlayerRegistry.lobbyPlayers[_playerMatchId].state.teamId;

            switch (_currentTeam)
            {
                case (int)Team.RED:
                    int _teamSlotRed = PlayerSlotsDetermineTeamSlot((int)Team.BLUE);
                    if (_teamSlotRed != -1)
                    {
                        _newTeam = (int)Team.BLUE;
                        _newSlot = _teamSlotRed;
                    }
                    else if (PlayerSlotsDetermineTeamSlot((int)Team.SLOT) != -1)
                    {
                        _newTeam = (int)Team.SLOT;
                        _newSlot = (int)TeamPlace.SLOT_0;
                    }
                    break;
                case (int)Team.BLUE:
                    int _teamSlotBlue = PlayerSlotsDetermineTeamSlot((int)Team.RED);
                    if (_teamSlotBlue != -1)
                    {
                        _newTeam = (int)Team.RED;
                        _newSlot = _teamSlotBlue;
                    }
                    else if (PlayerSlotsDetermineTeamSlot((int)Team.SLOT) != -1)
                    {
                        _newTeam = (int)Team.SLOT;
                        _newSlot = (int)TeamPlace.SLOT_0;
                    }
                    break;
                case (int)Team.SLOT:
                    int _teamSlotSwap = PlayerSlotsDetermineTeamSlot((int)Team.RED);
                    if (_teamSlotSwap != -1)
                    {
                        _newTeam = (int)Team.RED;
                        _newSlot = _teamSlotSwap;
                    }
                    else
                    {
                        int _teamSlotBlue2 = PlayerSlotsDetermineTeamSlot((int)Team.BLUE);
                        if (_teamSlotBlue2 != -1)
                        {
                            _newTeam = (int)Team.BLUE;
                            _newSlot = _teamSlotBlue2;
                        }
                    }
                    break;
            }

            // Example: a RED player in Red1 with Blue0 taken and Blue1 free.
            // DetermineTeamSlot(BLUE) returns 1, teamSlotIds[BLUE][1] gives the Blue1 slot index,
            // and that becomes the new slot.
            if (_newTeam != -1 && _newSlot != -1)
            {
                //------- Swap them!
                int _newSlotSelect = teamSlotIds[_newTeam][_newSlot];

                // Clears every slot holding this id before filling the new one, so a player never
                // occupies two slots.
                for (int i = 0; i < playerSlots.Length; i += 1)
                {
                    if (playerSlots[i].occupant == _playerMatchId)
                    {
                        playerSlots[i].occupant = -1;
                    }
                }
                playerSlots[_newSlotSelect].occupant = _playerMatchId;

                // Broadcasts the new team id and the lobby slot index so other peers can apply the
                // same move.
                LobbyPlayerSetTeamEvent _event = LobbyPlayerSetTeamEvent.Create();
                _event.playerMatchId = _playerMatchId;
                _event.teamId = _newTeam;
                _event.lobbySlot = _newSlotSelect;
                _event.Send();
            }
        }

        /// <summary>
        /// Returns the position within the team's array, not a lobby slot index, and callers map it
        /// back through teamSlotIds. It returns the first enabled, empty slot, or -1 when every
        /// slot is taken or disabled.
        /// </summary>
        private int PlayerSlotsDetermineTeamSlot(int _teamId)
        {
            for (int i = 0; i < teamSlotIds[_teamId].Length; i += 1)
            {
                int _slotId = teamSlotIds[_teamId][i];
                if (playerSlots[_slotId].occupant == -1 && playerSlots[_slotId].slotEnabled)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns every slot to empty, unoccupied, disabled and white, with the tag "~".
        /// </summary>
        private void PlayerSlotsDecommission()
        {
            for (int i = 0; i < playerSlots.Length; i += 1)
            {
                playerSlots[i].occupant = -1;
                playerSlots[i].SetSlotOccupied(false);
                playerSlots[i].SetSlotEnabled(false, Color.white);
                playerSlots[i].SetTag("~");
            }
        }

        #endregion
        #region MATCH OPTIONS

        UI_Button bMatchOptions;
        Text tGameModeSetting;
        Text tVictorySetting;
        Text tTimelimit;
        Text tItemSet;
        Text tItemModifier;
        Text tComeback;
        Text tFriendlyFire;
        /// <summary>
        /// Holds 19 buttons. BomsyData.itemPrefabIds.Count and state.itemCountBase.Length must both
        /// stay within 19 and within the number of buttons actually initialized.
        /// </summary>
        UI_ItemButton[] itemButtons = new UI_ItemButton[19];

        private void MatchOptionsAwake()
        {
            bMatchOptions = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/B_MatchOptions").
                GetComponent<UI_Button>();
            bMatchOptions.onClick.AddListener(() => { BMatchOptionsHandler(bMatchOptions); });

            tGameModeSetting = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/GameMode/T_Setting").
                GetComponent<Text>();
            tVictorySetting = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/Victory/T_Setting").
                GetComponent<Text>();
            tTimelimit = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/Timelimit/T_Setting").
                GetComponent<Text>();
            
            tItemSet = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/ItemSet/T_Setting").
                GetComponent<Text>();
            tItemModifier = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/ItemModifier/T_Setting").
                GetComponent<Text>();
            tComeback = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/Comeback/T_Setting").
                GetComponent<Text>();
            tFriendlyFire = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/FriendlyFire/T_Setting").
                GetComponent<Text>();

            // Buttons start disabled until the item set setting arrives from the GameManager.
            for (int i = 0; i < BomsyData.itemPrefabIds.Count; i += 1)
            {
                itemButtons[i] = transform.Find("Panel_Main/Panel_Content/ColumnContainer/LeftColumn/Items/Button_Item" + i).GetComponent<UI_ItemButton>();
                itemButtons[i].Init();
                itemButtons[i].SetEnabled(false);
            }
        }
        
        private void MatchOptionsOnEnable()
        {
            if (BoltNetwork.isServer)
            {
                bMatchOptions.interactable = true;
            }
        }

        /// <summary>
        /// Every scalar setting shares one handler that rewrites all labels. Item counts use the
        /// array path "itemCountBase[]", which covers changes to its elements. Both handlers also
        /// run once immediately.
        /// </summary>
        private void MatchOptionsOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("gameMode", MatchOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("medalsForVictorySetting", MatchOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("timeLimitSetting", MatchOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("itemSetSetting", MatchOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("itemModifierSetting", MatchOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("comebackSystemSetting", MatchOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("friendlyFireSetting", MatchOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("itemCountBase[]", ItemsOnGameManagerItemBaseCountChanged);

            MatchOptionsOnGameManagerSettingsChanged();
            ItemsOnGameManagerItemBaseCountChanged();
        }

        /// <summary>
        /// Each setting is an index into a BomsyData name array, so an out-of-range value would
        /// throw. Item buttons turn on only for MANUAL, turn off for NONE and RANDOM, and stay
        /// unchanged for any other value.
        /// </summary>
        private void MatchOptionsOnGameManagerSettingsChanged()
        {
            tGameModeSetting.text = BomsyData.gameModeNames[GameManager.instance.state.gameMode];
            tVictorySetting.text = BomsyData.medalsForVictoryNames[GameManager.instance.state.medalsForVictorySetting];
            tTimelimit.text = BomsyData.timelimitNames[GameManager.instance.state.timeLimitSetting];
            tItemSet.text = BomsyData.itemSetNames[GameManager.instance.state.itemSetSetting];
            tItemModifier.text = BomsyData.itemModifierNames[GameManager.instance.state.itemModifierSetting];
            tComeback.text = BomsyData.comebackNames[GameManager.instance.state.comebackSystemSetting];
            tFriendlyFire.text = BomsyData.friendlyFireNames[GameManager.instance.state.friendlyFireSetting];

            for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i += 1)
            {
                switch (GameManager.instance.state.itemSetSetting)
                {
                    case (int)ItemSetSetting.NONE:
                    case (int)ItemSetSetting.RANDOM:
                        itemButtons[i].SetEnabled(false);
                        break;
                    case (int)ItemSetSetting.MANUAL:
                        itemButtons[i].SetEnabled(true);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Copies each base count from networked state into the matching button.
        /// </summary>
        private void ItemsOnGameManagerItemBaseCountChanged()
        {
            for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i += 1)
            {
                itemButtons[i].SetCount(GameManager.instance.state.itemCountBase[i]);
            }
        }

        private void BMatchOptionsHandler(Button target)
        {
            NavOpenMatchOptions();
        }

        /// <summary>
        /// Locks the button and shows "-" until a GameManager attaches again.
        /// </summary>
        private void MatchOptionsDecommission()
        {
            bMatchOptions.interactable = false;

            tGameModeSetting.text = "-";
            tVictorySetting.text = "-";
            tTimelimit.text = "-";
            tItemSet.text = "-";
            tItemModifier.text = "-";
            tComeback.text = "-";
            tFriendlyFire.text = "-";
        }

        #endregion
        #region LOBBY OPTIONS

        UI_Button bLobbyOptions;
        Text tLobbyName;
        Text tLobbyType;
        Text tMinPlayers;
        Text tMaxPlayers;
        Text tTeams;

        private void LobbyOptionsAwake()
        {
            bLobbyOptions = transform.Find("Panel_Main/Panel_Content/ColumnContainer/RightColumn/B_LobbyOptions").
                GetComponent<UI_Button>();
            bLobbyOptions.onClick.AddListener(() => { BLobbyOptionsHandler(bLobbyOptions); });

            tLobbyName = transform.Find("Panel_Main/Panel_Content/ColumnContainer/RightColumn/LobbyName/T_Setting").
                GetComponent<Text>();
            tLobbyType = transform.Find("Panel_Main/Panel_Content/ColumnContainer/RightColumn/LobbyType/T_Setting").
                GetComponent<Text>();
            tMinPlayers = transform.Find("Panel_Main/Panel_Content/ColumnContainer/RightColumn/MinPlayers/T_Setting").
                GetComponent<Text>();
            tMaxPlayers = transform.Find("Panel_Main/Panel_Content/ColumnContainer/RightColumn/MaxPlayers/T_Setting").
                GetComponent<Text>();
            tTeams = transform.Find("Panel_Main/Panel_Content/ColumnContainer/RightColumn/Teams/T_Setting").
                GetComponent<Text>();
        }

        private void LobbyOptionsOnEnable()
        {
            if (BoltNetwork.isServer)
            {
                bLobbyOptions.interactable = true;
            }
        }

        /// <summary>
        /// Subscribes first, then draws. On the host it writes the lobby name and type from
        /// NetworkManager, and both player settings use the same index 4, so the label and the real
        /// limit agree. The maxPlayers write also reaches PlayerSlotsRefreshSlots.
        /// </summary>
        private void LobbyOptionsOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("lobbyName", LobbyOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("lobbyTypeSetting", LobbyOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("minPlayersSetting", LobbyOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("maxPlayersSetting", LobbyOptionsOnGameManagerSettingsChanged);
            GameManager.instance.state.AddCallback("teamSetting", LobbyOptionsOnGameManagerSettingsChanged);

            LobbyOptionsOnGameManagerSettingsChanged();

            if (BoltNetwork.isServer)
            {
                GameManager.instance.state.lobbyName = NetworkManager._hostedLobbyName;
                GameManager.instance.state.lobbyTypeSetting = (int)NetworkManager._hostedLobbyType;
                GameManager.instance.state.maxPlayersSetting = 4;
                GameManager.instance.state.maxPlayers = BomsyData.maxPlayersSettings[4];
            }
        }

        /// <summary>
        /// Every value except the lobby name is an index into a BomsyData name array.
        /// </summary>
        private void LobbyOptionsOnGameManagerSettingsChanged()
        {
            tLobbyName.text = GameManager.instance.state.lobbyName;
            tLobbyType.text = BomsyData.lobbyTypeNames[GameManager.instance.state.lobbyTypeSetting];
            tMinPlayers.text = BomsyData.minPlayersNames[GameManager.instance.state.minPlayersSetting];
            tMaxPlayers.text = BomsyData.maxPlayersNames[GameManager.instance.state.maxPlayersSetting];
            tTeams.text = BomsyData.teamsNames[GameManager.instance.state.teamSetting];
        }

        /// <summary>
        /// Switches to the lobby options menu. Unlike match options, this plays no sound.
        /// </summary>
        private void BLobbyOptionsHandler(Button target)
        {
            MenuManager.AbsStateSwitcher(MenuAbsState.OnlineLobbyOptions);
        }

        private void LobbyOptionsDecommission()
        {
            bLobbyOptions.interactable = false;

            tLobbyName.text = "-";
            tLobbyType.text = "-";
            tMinPlayers.text = "-";
            tMaxPlayers.text = "-";
            tTeams.text = "-";
        }

        #endregion
        #region MAP

        UI_SliderButtonImage sbiMap;
        ISliderButton isbiMap;

        /// <summary>
        /// Images filled in the Inspector and passed to the slider in MapAwake. Their order sets
        /// which slider index means which environment.
        /// </summary>
        [SerializeField]
        Sprite[] mapImages = new Sprite[] { };
        
        private void MapAwake()
        {
            sbiMap = transform.Find("Panel_Main/Panel_Content/ColumnContainer/RightColumn/SBI_Map").GetComponent<UI_SliderButtonImage>();
            isbiMap = sbiMap.GetComponent<ISliderButton>();
            isbiMap.InitSliderButton();

            sbiMap.SetSettings(mapImages, true);
        }
        
        /// <summary>
        /// Only the host gets the selection and change callbacks and an interactable slider.
        /// Clients only show the networked choice.
        /// </summary>
        private void MapOnEnabled()
        {
            if (BoltNetwork.isServer)
            {
                sbiMap.SelectedEvent = this.OnSliderButtonSelected;
                sbiMap.ChangedSelectionEvent = OnMapSliderImageButtonChangedSelection;
                sbiMap.interactable = true;
            }
        }

        private void MapOnGameMangerAttached()
        {
            GameManager.instance.state.AddCallback("environment", OnGameManagerEnvironmentChanged);
            OnGameManagerEnvironmentChanged();
        }

        /// <summary>
        /// Slider index = environment - 1, clamped to 0..6. Environment 3 gives 2, 0 gives 0 and 10
        /// gives 6. Only clients apply it, because on the host the slider itself is the source.
        /// </summary>
        private void OnGameManagerEnvironmentChanged()
        {
            int _newSetting = Mathf.Clamp((GameManager.instance.state.environment - 1), 0, 6);
            
            if (!BoltNetwork.isServer)
            {
                isbiMap.SetSelection(_newSetting, false);
            }
        }

        /// <summary>
        /// The inverse of the client mapping: slider selection 2 writes environment 3. Only the
        /// host writes.
        /// </summary>
        private void OnMapSliderImageButtonChangedSelection(int _newSetting)
        {
            if (BoltNetwork.isServer)
            {
                GameManager.instance.state.environment = (_newSetting + 1);
            }
        }
        
        /// <summary>
        /// Locks the map slider. MapOnEnabled turns it back on for the host.
        /// </summary>
        private void MapDecommission()
        {
            sbiMap.interactable = false;
        }

        #endregion
    }
}
