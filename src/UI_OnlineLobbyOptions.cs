/*
 * Runs the host's lobby options screen. Init finds each child control by its hierarchy path, wires
 * its callbacks and sets its starting selection. Slider and keyboard changes are written into the
 * replicated GameManager state and into NetworkManager's hosted-lobby fields. The lobby name is
 * shown only after a coroutine has polled every 0.1 s until GameManager exists and its entity is
 * attached. Publishing the lobby locks every option control, and Decommission unlocks them and
 * resets the lobby type and secret. Player slots are rebuilt from LobbyPlayerRegistry on enable
 * and on each connect or disconnect, and those subscriptions exist only while the component is
 * enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Bolt;
using Rewired;

namespace balmy
{
    public class UI_OnlineLobbyOptions : MonoBehaviour
    {
        /// <summary>
        /// Set by Init, so the component whose Init ran last is the one referenced.
        /// </summary>
        [System.NonSerialized]public static UI_OnlineLobbyOptions instance;
        /// <summary>
        /// Becomes true once the lobby-name callback is registered. It stops later enables from
        /// polling again, and Decommission clears it so the next enable waits and registers again.
        /// </summary>
        private bool gameManagerAttached;
        private Coroutine gameManagerAttachedRoutine;
        /// <summary>
        /// Records whether the polling coroutine is running, so StopCoroutine is only called on a
        /// live handle.
        /// </summary>
        private bool isInGameManagerAttachedRoutine;

        private UI_Button bNavBack;
        private UI_Button bNavNext;

        private GameObject panelDemo;

        /// <summary>
        /// Holds whichever slider last reported being selected. While it is null, the SliderLeft
        /// and SliderRight inputs do nothing.
        /// </summary>
        private ISliderButton sbCurrent;

        private UI_Button bLobbyName;
        private Text tLobbyName;

        private UI_SliderButton sbLobbyType;
        private UI_Button bLobbySecret;
        private UI_SliderButton sbMinPlayers;
        private UI_SliderButton sbMaxPlayers;
        private UI_SliderButton sbTeams;

        /// <summary>
        /// Slots Slot0 to Slot5, indexed the same way as the registry's lobbyPlayers array.
        /// </summary>
        private UI_PlayerListing[] playerSlots = new UI_PlayerListing[6];

        /// <summary>
        /// Init has to run before the component is first enabled, because OnEnable refreshes
        /// playerSlots and the refresh uses the slots that PlayersInit fills.
        /// </summary>
        public void Init()
        {
            instance = this;
            EventsInit();
            NavigationInit();
            DemoAwake();
            LobbyNameInit();
            LobbyTypeInit();
            LobbySecretInit();
            MinPlayersInit();
            MaxPlayersInit();
            TeamsInit();
            PlayersInit();
        }

        void OnEnable()
        {
            // Starts the attach polling only when it has not already finished. Any routine still
            // running is stopped first, so at most one instance polls.
            StartGameManagerAttachedRoutine(true);
            PlayersOnEnable();
        }

        void FixedUpdate()
        {
            InputFixedUpdate();
        }

        public void OnDisable()
        {
            PlayersOnDisable();
        }

        /// <summary>
        /// Undoes the per-lobby state so the screen can be reused. After this, the next OnEnable
        /// polls for a GameManager again.
        /// </summary>
        public void Decommission()
        {
            GameManagerAttachedDecommission();
            LobbyTypeDecommission();
            LobbySecretDecommission();
            MinPlayersDecommission();
            MaxPlayersDecommission();
            TeamsDecommission();
        }

        void EventsInit()
        {
            EventManager.LobbyPublishedEvent += OnLobbyPublished;
        }
        /// <summary>
        /// Raised through EventManager once the lobby is published. From then on no option control
        /// can be changed.
        /// </summary>
        void OnLobbyPublished()
        {
            LobbyTypeOnLobbyPublished();
            LobbySecretOnLobbyPublished();
            MinPlayersOnLobbyPublished();
            MaxPlayersOnLobbyPublished();
            TeamsOnLobbyPublished();
        }

        /// <summary>
        /// With _start false this only stops the routine. With _start true while already attached
        /// it stops any routine and starts nothing, so passing true is not enough to get a new
        /// poll.
        /// </summary>
        void StartGameManagerAttachedRoutine(bool _start)
        {
            if(isInGameManagerAttachedRoutine)
            {
                StopCoroutine(gameManagerAttachedRoutine);
                isInGameManagerAttachedRoutine = false;
            }
            if(_start && !gameManagerAttached)
            {
                gameManagerAttachedRoutine = StartCoroutine(GameManagerAttachedRoutine());
            }
        }
        /// <summary>
        /// Waits in two stages: first for the GameManager instance to exist, then for its entity to
        /// attach. If both already hold, StartCoroutine runs the body to the end before it returns.
        /// </summary>
        IEnumerator GameManagerAttachedRoutine()
        {
            isInGameManagerAttachedRoutine = true;
            while (GameManager.instance == null)
            {
                yield return new WaitForSeconds(0.1f);
            }
            while (!GameManager.instance.entity.isAttached)
            {
                yield return new WaitForSeconds(0.1f);
            }

            OnGameManagerAttached();
            isInGameManagerAttachedRoutine = false;
        }
        void OnGameManagerAttached()
        {
            // The flag is set before the callback is registered, so an enable that happens later
            // skips the polling even if registration throws.
            gameManagerAttached = true;
            LobbyNameOnGameManagerAttached();
        }
        void GameManagerAttachedDecommission()
        {
            StartGameManagerAttachedRoutine(false);
            gameManagerAttached = false;
        }

        /// <summary>
        /// Every action is ignored while the virtual keyboard is open, so keys typed on it cannot
        /// navigate away or step a slider.
        /// </summary>
        void InputFixedUpdate()
        {
            if(ControllerManager.rewiredPlayers[0].GetButtonDown("Back") && !UI_VirtualKeyboard.isOpen)
            {
                NavBack();
            }
            if(ControllerManager.rewiredPlayers[0].GetButtonDown("StartMenu") && !UI_VirtualKeyboard.isOpen)
            {
                NavNext();
            }
            if(ControllerManager.rewiredPlayers[0].GetButtonDown("SliderLeft") && sbCurrent != null && !UI_VirtualKeyboard.isOpen)
            {
                // Steps the selected slider one option down; SliderRight steps it one option up.
                sbCurrent.ChangeSelection(-1);
            }
            if(ControllerManager.rewiredPlayers[0].GetButtonDown("SliderRight") && sbCurrent != null && !UI_VirtualKeyboard.isOpen)
            {
                sbCurrent.ChangeSelection(1);
            }
        }

        void NavigationInit()
        {
            bNavBack = transform.Find("Navigation/Anchor/Nav_Back").GetComponent<UI_Button>();
            bNavBack.Init();
            bNavBack.onClick.AddListener(() =>
            {
                BNavBackHandler(bNavBack);
            });

            bNavNext = transform.Find("Navigation/Anchor/Nav_Next").GetComponent<UI_Button>();
            bNavNext.Init();
            bNavNext.onClick.AddListener(() =>
            {
                BNavNextHandler(bNavNext);
            });
        }
        void BNavBackHandler(Button target)
        {
            NavBack();
        }
        void BNavNextHandler(Button target)
        {
            NavNext();
        }
        void NavBack()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            balmy.MenuManager.AbsStateSwitcher(MenuAbsState.OnlineLobby);
        }
        /// <summary>
        /// This switches to the same MenuAbsState.OnlineLobby as NavBack and differs only in the
        /// sound played.
        /// </summary>
        void NavNext()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
            balmy.MenuManager.AbsStateSwitcher(MenuAbsState.OnlineLobby);
        }

        void DemoAwake()
        {
            panelDemo = transform.Find("Panel_Main/Panel_Content/Panel_Demo").gameObject;
        }

        /// <summary>
        /// Any deselect clears the reference, even one coming from a slider other than the current
        /// one.
        /// </summary>
        void OnSliderButtonSelected(ISliderButton _sliderButton, bool _selected)
        {
            if(_selected)
            {
                sbCurrent = _sliderButton;
            }
            else
            {
                sbCurrent = null;
            }
        }

        void LobbyNameInit()
        {
            bLobbyName = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Left/B_LobbyName").GetComponent<UI_Button>();
            bLobbyName.Init();
            bLobbyName.onClick.AddListener(() =>
            {
                BLobbyNameHandler(bLobbyName);
            });
            tLobbyName = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Left/B_LobbyName/Text").GetComponent<Text>();
        }
        /// <summary>
        /// Registers for later changes and then calls the handler once, so the text shows the name
        /// the state already holds.
        /// </summary>
        void LobbyNameOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("lobbyName", LobbyNameOnGameManagerLobbyNameChanged);
            LobbyNameOnGameManagerLobbyNameChanged();
        }
        void LobbyNameOnGameManagerLobbyNameChanged()
        {
            tLobbyName.text = GameManager.instance.state.lobbyName;
        }
        void BLobbyNameHandler(Button target)
        {
            // The submit handler is a single assigned delegate, so it replaces whatever handler
            // was set before, for example the secret handler.
            UI_VirtualKeyboard.instance.VirtualKeyboardSubmitEvent = LobbyNameOnVirtualKeyboardSubmitEvent;
            UI_VirtualKeyboard.instance.OpenKeyboard(0, string.Empty, "LOBBY NAME", 12, false, false, 0);
        }
        void LobbyNameOnVirtualKeyboardSubmitEvent(int _id, bool _submitted, string _string)
        {
            // The same string goes into the replicated state and into the name NetworkManager
            // hosts under.
            GameManager.instance.state.lobbyName = _string;
            NetworkManager._hostedLobbyName = _string;
        }

        void LobbyTypeInit()
        {
            sbLobbyType = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Left/SB_LobbyType").GetComponent<UI_SliderButton>();
            sbLobbyType.InitSliderButton();
            sbLobbyType.SetSettings(BomsyData.lobbyTypeNames, false);
            // The default is set before ChangedSelectionEvent is assigned, so the default
            // selection writes nothing into GameManager state.
            sbLobbyType.SetSelection(0, false);
            sbLobbyType.SelectedEvent = OnSliderButtonSelected;
            sbLobbyType.ChangedSelectionEvent = OnSBLobbyTypeChanged;
        }
        void LobbyTypeOnLobbyPublished()
        {
            sbLobbyType.SetEnabled(false);
        }

        void OnSBLobbyTypeChanged(int _newSetting)
        {
            // The index is stored as-is in the state and narrowed to short for NetworkManager.
            GameManager.instance.state.lobbyTypeSetting = _newSetting;
            NetworkManager._hostedLobbyType = (short)_newSetting;
        }
        /// <summary>
        /// Puts the type back to index 0 and the hosted secret back to "public", matching a new
        /// lobby's defaults.
        /// </summary>
        void LobbyTypeDecommission()
        {
            sbLobbyType.SetEnabled(true);
            sbLobbyType.SetSelection(0, false);
            NetworkManager._hostedLobbyType = 0;
            NetworkManager._hostedLobbySecret = "public";
        }

        void LobbySecretInit()
        {
            bLobbySecret = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Left/B_LobbySecret").GetComponent<UI_Button>();
            bLobbySecret.Init();
            // Uses SubmitEvent rather than onClick, unlike the lobby-name button.
            bLobbySecret.SubmitEvent = BLobbySecretSubmit;
        }
        void LobbySecretOnLobbyPublished()
        {
            bLobbySecret.SetEnabled(false);
        }
        void BLobbySecretSubmit()
        {
            UI_VirtualKeyboard.instance.VirtualKeyboardSubmitEvent = LobbySecretOnVirtualKeyboardSubmitEvent;
            UI_VirtualKeyboard.instance.OpenKeyboard(1, string.Empty, "LOBBY PASSWORD", 12, true, false, 0);
        }
        void LobbySecretOnVirtualKeyboardSubmitEvent(int _id, bool _submitted, string _string)
        {
            NetworkManager._hostedLobbySecret = _string;
        }
        void LobbySecretDecommission()
        {
            bLobbySecret.SetEnabled(true);
        }

        void MinPlayersInit()
        {
            sbMinPlayers = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Mid/SB_MinPlayers").GetComponent<UI_SliderButton>();
            sbMinPlayers.InitSliderButton();
            sbMinPlayers.SetSettings(BomsyData.minPlayersNames, false);
            sbMinPlayers.SetSelection(0, false);
            sbMinPlayers.SelectedEvent = OnSliderButtonSelected;
            sbMinPlayers.ChangedSelectionEvent = OnSBMinPlayersChanged;
        }
        void MinPlayersOnLobbyPublished()
        {
            sbMinPlayers.SetEnabled(false);
        }

        void OnSBMinPlayersChanged(int _newSetting)
        {
            GameManager.instance.state.minPlayersSetting = _newSetting;
            // The state keeps both the chosen index and the count mapped from it; for example,
            // setting 2 stores 2 and minPlayersSettings[2].
            GameManager.instance.state.minPlayers = BomsyData.minPlayersSettings[_newSetting];
        }
        void MinPlayersDecommission()
        {
            sbMinPlayers.SetEnabled(true);
        }

        void MaxPlayersInit()
        {
            sbMaxPlayers = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Mid/SB_MaxPlayers").GetComponent<UI_SliderButton>();
            sbMaxPlayers.InitSliderButton();
            sbMaxPlayers.SetSettings(BomsyData.maxPlayersNames, false);
            // Max players starts at index 4 of maxPlayersNames, not index 0.
            sbMaxPlayers.SetSelection(4, false);
            sbMaxPlayers.SelectedEvent = OnSliderButtonSelected;
            sbMaxPlayers.ChangedSelectionEvent = OnSBMaxPlayersChanged;
        }
        void MaxPlayersOnLobbyPublished()
        {
            sbMaxPlayers.SetEnabled(false);
        }

        void OnSBMaxPlayersChanged(int _newSetting)
        {
            GameManager.instance.state.maxPlayersSetting = _newSetting;
            GameManager.instance.state.maxPlayers = BomsyData.maxPlayersSettings[_newSetting];
        }
        void MaxPlayersDecommission()
        {
            sbMaxPlayers.SetEnabled(true);
        }

        void TeamsInit()
        {
            sbTeams = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Mid/SB_Teams").GetComponent<UI_SliderButton>();
            sbTeams.InitSliderButton();
            sbTeams.SetSettings(BomsyData.teamsNames, false);
            sbTeams.SetSelection(0, false);
            sbTeams.SelectedEvent += OnSliderButtonSelected;
            sbTeams.ChangedSelectionEvent += OnSBTeamsChanged;
        }
        void TeamsOnLobbyPublished()
        {
            sbTeams.SetEnabled(false);
        }

        void OnSBTeamsChanged(int _newSetting)
        {
            // Only the index is stored; no mapped value is written for teams.
            GameManager.instance.state.teamSetting = _newSetting;
        }
        void TeamsDecommission()
        {
            sbTeams.SetEnabled(true);
        }

        void PlayersInit()
        {
            for(int i = 0; i < 6; i++)
            {
                // Builds each name from the index; i = 3 finds "Players/Slot3".
                playerSlots[i] = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Right/Players/Slot" + i).GetComponent<UI_PlayerListing>();
                playerSlots[i].Init();
            }
        }
        void PlayersOnEnable()
        {
            // Refreshes before subscribing so the current roster shows even if no player event
            // arrives.
            RefreshPlayers();
            EventManager.LobbyPlayerConnectedEvent += OnLobbyPlayerConnected;
            EventManager.LobbyPlayerDisconnectedEvent += OnLobbyPlayerDisconnected;
        }
        void PlayersOnDisable()
        {
            EventManager.LobbyPlayerConnectedEvent -= OnLobbyPlayerConnected;
            EventManager.LobbyPlayerDisconnectedEvent -= OnLobbyPlayerDisconnected;
        }
        void OnLobbyPlayerConnected()
        {
            RefreshPlayers();
        }
        void OnLobbyPlayerDisconnected(int _playerMatchId)
        {
            // The id is ignored, and the whole list is rebuilt.
            RefreshPlayers();
        }
        /// <summary>
        /// Clears all six slots, then enables each filled registry entry in the slot with the same
        /// index. For example, if entries 0 and 2 are filled, Slot0 and Slot2 show their tags and
        /// the other four stay cleared.
        /// </summary>
        void RefreshPlayers()
        {
            ClearPlayers();

            for(int i = 0; i < LobbyPlayerRegistry.instance.state.lobbyPlayers.Length; i++)
            {
                if(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
                {
                    playerSlots[i].SetEnabled(true, i, LobbyPlayerRegistry.lobbyPlayers[i].state.tag);
                }
            }
        }
        void ClearPlayers()
        {
            for(int i = 0; i < playerSlots.Length; i++)
            {
                // -1 and an empty tag are the values that mean no occupant.
                playerSlots[i].SetEnabled(false, -1, string.Empty);
            }
        }
    }
}
