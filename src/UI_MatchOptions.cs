/*
 * Drives the match-options menu. Each setting has a slider button, or for item counts a grid of
 * item buttons, that mirrors one field of the networked GameManager state; on the host or in
 * single player, user changes are written back into that state. Awake finds and initializes every
 * control, and OnEnable wires change handlers for the authority and locks the controls for
 * clients. A polling coroutine waits for the GameManager entity to attach, then registers one
 * state callback per field and pushes the current values into the UI. Controller input is polled
 * in FixedUpdate for navigation and for left/right changes to the focused control, and
 * Decommission undoes the wiring so the next enable starts over.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using Bolt;
using UnityEngine.UI;
using Rewired;

namespace balmy
{
    /// <summary>
    /// One component holds every section, grouped by region. Each region follows the same pattern:
    /// Awake lookup, OnEnable wiring, attach-time subscription, a state-to-UI handler, a
    /// UI-to-state handler and a Decommission step.
    /// </summary>
    public class UI_MatchOptions : MonoBehaviour
    {
        private UI_SliderButton sbGameMode;

        private Text gameModeDescription;

        /// <summary>
        /// Set to the most recent instance in Awake; nothing in this class clears it.
        /// </summary>
        [System.NonSerialized]
        public static UI_MatchOptions instance;
        /// <summary>
        /// True once OnGameManagerAttached has run. It stops StartGameManagerAttachedRoutine from
        /// starting a second wait until GameManagerAttachedDecommission resets it.
        /// </summary>
        private bool gameManagerAttached;
        /// <summary>
        /// Handle of the wait coroutine, kept so a restart can stop the previous run first.
        /// </summary>
        private Coroutine gameManagerAttachedRoutine;
        private bool isInGameManagerAttachedRoutine;
        /// <summary>
        /// Slider button that currently has focus, set and cleared by OnSliderButtonSelected;
        /// SliderLeft and SliderRight input step it.
        /// </summary>
        private ISliderButton sbCurrent;
        /// <summary>
        /// Item button that currently has focus, set only by OnItemSelected on the host or in
        /// single player. While it is non-null, SliderLeft and SliderRight change that item's
        /// count.
        /// </summary>
        private UI_ItemButton itemCurrent;


        /// <summary>
        /// The slider's choices come from the game-mode names, and the chosen index is written to
        /// state and cast to GameMode, so the slider index equals the GameMode value.
        /// </summary>
        private void GameModeAwake()
        {
            // The path is fixed: if any panel in the hierarchy is renamed, Find returns null and
            // the GetComponent call throws.
            sbGameMode = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Left/SB_GameType").GetComponent<UI_SliderButton>();
            sbGameMode.InitSliderButton();
            sbGameMode.SetSettings(BomsyData.gameModeNames, false);
            gameModeDescription = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Left/GameType_Description").GetComponent<Text>();

        }

        /// <summary>
        /// In single player this checks at once whether the current mode conflicts with AI players
        /// in the lobby. Only the authority gets change handlers; clients see a locked slider that
        /// just mirrors state.
        /// </summary>
        private void GameModeOnEnable()
        {
            if (NetworkManager.NetworkState == NetworkState.SinglePlayer)
            {
                AICheck();
            }

            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                sbGameMode.SelectedEvent = OnSliderButtonSelected;
                sbGameMode.ChangedSelectionEvent = OnGameModeSelectionChanged;
            }

            else
            {
                sbGameMode.interactable = false;
            }
        }

        /// <summary>
        /// Subscribes to the replicated gameMode field, then runs the handler once so the UI
        /// matches the value that already exists at attach time.
        /// </summary>
        private void GameModeOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("gameMode", GameModeOnGameManagerGameModeChanged);
            GameModeOnGameManagerGameModeChanged();
        }

        /// <summary>
        /// Rebuilds the dependent controls from the current mode. Example: switching to Drop
        /// disables the item set, the item modifier, the item buttons and the comeback slider, and
        /// on the authority forces comeback index 1, which OnSBComebackSelectionChanged turns into
        /// comebackSystemEnabled = false. Classic re-enables the item controls, with the per-item
        /// buttons following the item-set setting.
        /// </summary>
        private void GameModeOnGameManagerGameModeChanged()
        {
            // Runs on every mode change in single player, so picking Dodgebomb or Drop while CPUs
            // are present raises the prompt.
            if (NetworkManager.NetworkState == NetworkState.SinglePlayer)
            {
                AICheck();
            }

            // State-to-UI updates in this class pass false here, whereas the forced comeback
            // choice and the cancel path pass true.
            sbGameMode.SetSelection(GameManager.instance.state.gameMode, false);
            switch ((GameMode)GameManager.instance.state.gameMode)
            {
                case GameMode.Classic:
                    ItemsEnable();
                    sbComeback.SetEnabled(true);
                    break;

                case GameMode.Dodgebomb:
                    ItemsDisable();
                    sbComeback.SetEnabled(false);
                    // Only the side that owns the state writes the forced comeback choice; clients
                    // see the slider disabled and wait for the replicated value.
                    if (NetworkManager.NetworkState == NetworkState.Server || NetworkManager.NetworkState == NetworkState.SinglePlayer)
                    {
                        sbComeback.SetSelection(1, true);
                    }
                    break;

                case GameMode.Drop:
                    ItemsDisable();
                    sbComeback.SetEnabled(false);
                    if (NetworkManager.NetworkState == NetworkState.Server || NetworkManager.NetworkState == NetworkState.SinglePlayer)
                    {
                        sbComeback.SetSelection(1, true);
                    }
                    break;

                // Treasure Island turns items off but keeps the comeback choice open and leaves
                // its current value untouched.
                case GameMode.TreasureIsland:
                    ItemsDisable();
                    sbComeback.SetEnabled(true);
                    break;
            }

            // The description array is indexed by the same integer as the slider, so it needs an
            // entry for every game mode.
            gameModeDescription.text = BomsyData.gameModeDescriptions[GameManager.instance.state.gameMode];
        }

        /// <summary>
        /// Writes the chosen index straight into state. Refreshing the dependent controls is left
        /// to the registered gameMode callback rather than done here.
        /// </summary>
        private void OnGameModeSelectionChanged(int _newSetting)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                GameManager.instance.state.gameMode = _newSetting;
            }
        }

        /// <summary>
        /// Only Dodgebomb and Drop are checked, and the prompt opens only when the local lobby
        /// reports AI players.
        /// </summary>
        private void AICheck()
        {
            if (GameManager.instance.state.gameMode == (int)GameMode.Dodgebomb || GameManager.instance.state.gameMode == (int)GameMode.Drop)
            {
                if (UI_LocalLobby.instance.DetectAI())
                {
                    OpenAIPrompt();
                }
            }
        }

        /// <summary>
        /// Cancel reverts the mode through AICheckCancelCallback; Continue keeps the mode and
        /// removes every CPU through AICheckContinueCallback.
        /// </summary>
        private void OpenAIPrompt()
        {
            UI_Modal.QueuePrompt("INVALID SETTING", "THIS GAME MODE IS INCOMPATIBLE WITH AI. CONTINUING WILL REMOVE AI FROM THE LOBBY.", true,
                    "CANCEL", AICheckCancelCallback, true,
                    "CONTINUE", AICheckContinueCallback);
        }

        /// <summary>
        /// Reverts the slider to index 0, which by the index-equals-mode mapping is GameMode value
        /// 0, passing true unlike the state-driven updates.
        /// </summary>
        private void AICheckCancelCallback()
        {
            sbGameMode.SetSelection(0, true);
        }

        private void AICheckContinueCallback()
        {
            UI_LocalLobby.instance.RemoveCPUAll();
        }

        /// <summary>
        /// Drops the handlers and restores interaction, so a client's locked slider from
        /// GameModeOnEnable does not carry into the next enable.
        /// </summary>
        private void GameModeDecommission()
        {
            sbGameMode.SelectedEvent = null;
            sbGameMode.ChangedSelectionEvent = null;
            sbGameMode.interactable = true;
        }


        /// <summary>
        /// Sets the static instance, then resolves every control. ItemsAwake reads
        /// GameManager.instance.state to bound its loop, so the GameManager must already exist when
        /// this runs.
        /// </summary>
        void Awake()
        {
            instance = this;
            NavigationAwake();
            DemoAwake();
            GameModeAwake();
            VictoryAwake();
            TimelimitAwake();
            ItemSetAwake();
            ItemModifierAwake();
            ItemsAwake();
            ComebackAwake();
            FriendlyFireAwake();
        }

        /// <summary>
        /// StartCoroutine runs a routine up to its first yield at once. So when the GameManager is
        /// already attached, every OnGameManagerAttached handler runs here before the OnEnable
        /// methods below wire the change handlers. The initial selection, by contrast, waits one
        /// frame.
        /// </summary>
        void OnEnable()
        {
            StartCoroutine(MakeInitialSelectionRoutine());
            StartGameManagerAttachedRoutine(true);
            GameModeOnEnable();
            VictoryOnEnable();
            TimelimitOnEnable();
            ItemSetOnEnable();
            ItemModifierOnEnable();
            ComebackOnEnable();
            FriendlyFireOnEnable();
        }

        void FixedUpdate()
        {
            InputFixedUpdate();
        }

        /// <summary>
        /// Teardown starts by cancelling or forgetting the attach wait, then clears each section's
        /// handlers and re-enables its controls, so the next OnEnable and attach cycle starts from
        /// scratch.
        /// </summary>
        public void Decommission()
        {
            GameManagerAttachedDecommission();
            GameModeDecommission();
            VictoryDecommission();
            TimelimitDecommission();
            ItemSetDecommission();
            ItemModifierDecommission();
            ItemsDecommission();
            ComebackDecommission();
            FriendlyFireDecommission();
        }

        /// <summary>
        /// Stops any wait already running, then starts a new one only when asked and not yet
        /// attached. With _start false it only stops, which is how GameManagerAttachedDecommission
        /// cancels a pending wait.
        /// </summary>
        void StartGameManagerAttachedRoutine(bool _start)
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
        /// Polls every 0.1 s, first for the GameManager to exist and then for its network entity to
        /// be attached, because the handlers called afterwards read and subscribe to entity state.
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

        /// <summary>
        /// Sets the flag first, then lets each section subscribe to its state field and pull the
        /// current value.
        /// </summary>
        void OnGameManagerAttached()
        {
            gameManagerAttached = true;
            GameModeOnGameManagerAttached();
            VictoryOnGameManagerAttached();
            TimelimitOnGameManagerAttached();
            ItemSetOnGameManagerAttached();
            ItemModifierOnGameManagerAttached();
            ItemsOnGameManagerAttached();
            ComebackOnGameManagerAttached();
            FriendlyFireOnGameManagerAttached();
        }

        void GameManagerAttachedDecommission()
        {
            StartGameManagerAttachedRoutine(false);
            gameManagerAttached = false;
        }

        /// <summary>
        /// Waits one frame, then clears and reselects. EventSystem ignores a request to select the
        /// object that is already selected, so clearing first makes the game-mode slider receive
        /// its selection again.
        /// </summary>
        IEnumerator MakeInitialSelectionRoutine()
        {
            yield return null;
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(sbGameMode.gameObject);
        }

        /// <summary>
        /// Every Rewired player is checked each tick, so any controller can navigate or change
        /// values. Nothing is read while a menu overlay is open.
        /// </summary>
        void InputFixedUpdate()
        {
            if (MenuManager.overlayState == MenuOverlayState.None)
            {
                for (int i = 0; i < ControllerManager.rewiredPlayers.Length; i++)
                {
                    if (ControllerManager.rewiredPlayers[i].GetButtonDown("StartMenu"))
                    {
                        NavNext();
                    }

                    if (ControllerManager.rewiredPlayers[i].GetButtonDown("Back"))
                    {
                        NavBack();
                    }

                    // Left and right step whichever control has focus: a slider moves its
                    // selection, and an item button changes its count with wrap-around.
                    if (ControllerManager.rewiredPlayers[i].GetButtonDown("SliderLeft"))
                    {
                        if (sbCurrent != null)
                        {
                            sbCurrent.ChangeSelection(-1);
                        }
                        if (itemCurrent != null)
                        {
                            ChangeItemCount(-1);
                        }
                    }

                    if (ControllerManager.rewiredPlayers[i].GetButtonDown("SliderRight"))
                    {
                        if (sbCurrent != null)
                        {
                            sbCurrent.ChangeSelection(1);
                        }
                        if (itemCurrent != null)
                        {
                            ChangeItemCount(1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared focus handler for every slider. It is wired only on the authority, so on clients
        /// sbCurrent stays null and left/right input never moves a slider.
        /// </summary>
        private void OnSliderButtonSelected(ISliderButton _sliderButton, bool _selected)
        {
            if (_selected)
            {
                AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
                sbCurrent = _sliderButton;
            }

            else
            {
                sbCurrent = null;
            }
        }

        /// <summary>
        /// Plays the scroll sound for the navigation buttons; no focus is tracked for them.
        /// </summary>
        void OnButtonSelected(bool _selected)
        {
            if (_selected)
            {
                AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
            }
        }


        #region Navigation

        private UI_Button bNavBack;
        private UI_Button bNavNext;

        /// <summary>
        /// Both buttons route clicks to the same NavBack and NavNext methods that the Back and
        /// StartMenu inputs call.
        /// </summary>
        void NavigationAwake()
        {
            bNavBack = transform.Find("Navigation/Anchor/Nav_Back").GetComponent<UI_Button>();
            bNavBack.SelectedEvent += OnButtonSelected;
            bNavBack.onClick.AddListener(() => { BNavBackHandler(bNavBack); });
            bNavNext = transform.Find("Navigation/Anchor/Nav_Next").GetComponent<UI_Button>();
            bNavNext.SelectedEvent += OnButtonSelected;
            bNavNext.onClick.AddListener(() => { BNavNextHandler(bNavNext); });
        }

        void BNavBackHandler(Button target)
        {
            NavBack();
        }

        /// <summary>
        /// Returns to the local lobby in single player and to the online lobby in every other
        /// network state.
        /// </summary>
        void NavBack()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            if (NetworkManager.NetworkState == NetworkState.SinglePlayer)
            {
                MenuManager.AbsStateSwitcher(MenuAbsState.LocalLobby);
            }

            else
            {
                MenuManager.AbsStateSwitcher(MenuAbsState.OnlineLobby);
            }
        }

        void BNavNextHandler(Button target)
        {
            NavNext();
        }

        /// <summary>
        /// In single player the next screen depends on the mode: Dodgebomb goes to team selection,
        /// and the other listed modes go to map selection. On the server, Next behaves like Back
        /// and returns to the online lobby; other network states do nothing.
        /// </summary>
        void NavNext()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
            switch (NetworkManager.NetworkState)
            {
                case NetworkState.SinglePlayer:
                    switch ((GameMode)GameManager.instance.state.gameMode)
                    {
                        case GameMode.Classic:
                            MenuManager.AbsStateSwitcher(MenuAbsState.LocalLobbyMapSelection);
                            break;
                        case GameMode.TreasureIsland:
                            MenuManager.AbsStateSwitcher(MenuAbsState.LocalLobbyMapSelection);
                            break;
                        case GameMode.Dodgebomb:
                            MenuManager.AbsStateSwitcher(MenuAbsState.GameModeTeamSelection);
                            break;
                        case GameMode.Drop:
                            MenuManager.AbsStateSwitcher(MenuAbsState.LocalLobbyMapSelection);
                            break;
                    }
                    break;

                case NetworkState.Server:
                    NavBack();
                    break;
            }
        }

        #endregion


        #region Demo

        private GameObject panelDemo;

        void DemoAwake()
        {
            panelDemo = transform.Find("Panel_Main/Panel_Content/Panel_Demo").gameObject;
        }

        #endregion


        #region Victory

        private UI_SliderButton sbVictory;

        /// <summary>
        /// Slider indices are later used to look up values in medalsForVictorySettings, so the
        /// names array and the settings array must line up entry for entry.
        /// </summary>
        void VictoryAwake()
        {
            sbVictory = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Left/SB_Victory").GetComponent<UI_SliderButton>();
            sbVictory.InitSliderButton();
            sbVictory.SetSettings(BomsyData.medalsForVictoryNames, false);
        }

        void VictoryOnEnable()
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                sbVictory.SelectedEvent = OnSliderButtonSelected;
                sbVictory.ChangedSelectionEvent = OnSBVictorySelectionChanged;
            }

            else
            {
                sbVictory.interactable = false;
            }
        }

        void VictoryOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("medalsForVictorySetting", VictoryOnGameManagerVictorySettingChanged);
            VictoryOnGameManagerVictorySettingChanged();
        }

        void VictoryOnGameManagerVictorySettingChanged()
        {
            sbVictory.SetSelection(GameManager.instance.state.medalsForVictorySetting, false);
        }

        /// <summary>
        /// Stores both the index, which drives the replicated slider, and the looked-up value. For
        /// example, index 2 stores medalsForVictorySettings[2] as medalsForVictory.
        /// </summary>
        void OnSBVictorySelectionChanged(int _newSetting)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                GameManager.instance.state.medalsForVictorySetting = _newSetting;
                GameManager.instance.state.medalsForVictory = BomsyData.medalsForVictorySettings[_newSetting];
            }
        }

        void VictoryDecommission()
        {
            sbVictory.SelectedEvent = null;
            sbVictory.ChangedSelectionEvent = null;
            sbVictory.interactable = true;
        }

        #endregion


        #region Timelimit

        private UI_SliderButton sbTimelimit;

        void TimelimitAwake()
        {
            sbTimelimit = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Left/SB_TimeLimit").GetComponent<UI_SliderButton>();
            sbTimelimit.InitSliderButton();
            sbTimelimit.SetSettings(BomsyData.timelimitNames, false);
        }

        void TimelimitOnEnable()
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                sbTimelimit.SelectedEvent = OnSliderButtonSelected;
                sbTimelimit.ChangedSelectionEvent = OnSBTimelimitSelectionChanged;
            }

            else
            {
                sbTimelimit.interactable = false;
            }
        }

        void TimelimitOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("timeLimitSetting", TimelimitOnGameManagerTimelimitSettingChanged);
            TimelimitOnGameManagerTimelimitSettingChanged();
        }

        void TimelimitOnGameManagerTimelimitSettingChanged()
        {
            sbTimelimit.SetSelection(GameManager.instance.state.timeLimitSetting, false);
        }

        /// <summary>
        /// timeLimitSetting keeps the index for the UI, while timeLimit receives the value at that
        /// index of timelimitSettings.
        /// </summary>
        void OnSBTimelimitSelectionChanged(int _newSetting)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                GameManager.instance.state.timeLimitSetting = _newSetting;
                GameManager.instance.state.timeLimit = BomsyData.timelimitSettings[_newSetting];
            }
        }

        void TimelimitDecommission()
        {
            sbTimelimit.SelectedEvent = null;
            sbTimelimit.ChangedSelectionEvent = null;
            sbTimelimit.interactable = true;
        }

        #endregion


        #region ItemSet

        private UI_SliderButton sbItemSet;

        void ItemSetAwake()
        {
            sbItemSet = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Mid/SB_ItemSet").GetComponent<UI_SliderButton>();
            sbItemSet.InitSliderButton();
            sbItemSet.SetSettings(BomsyData.itemSetNames, false);
        }

        void ItemSetOnEnable()
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                sbItemSet.SelectedEvent = OnSliderButtonSelected;
                sbItemSet.ChangedSelectionEvent = OnSBItemSetSelectionChanged;
            }

            else
            {
                sbItemSet.interactable = false;
            }
        }

        void ItemSetOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("itemSetSetting", ItemSetOnGameManagerItemSetSettingChanged);
            ItemSetOnGameManagerItemSetSettingChanged();
        }

        /// <summary>
        /// Per-item buttons are usable only when the item set is MANUAL; NONE and RANDOM disable
        /// all of them. Any other value leaves the buttons as they were. The game mode is not
        /// consulted here.
        /// </summary>
        void ItemSetOnGameManagerItemSetSettingChanged()
        {
            sbItemSet.SetSelection(GameManager.instance.state.itemSetSetting, false);

            for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i++)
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
                }
            }
        }

        void OnSBItemSetSelectionChanged(int _newSetting)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                GameManager.instance.state.itemSetSetting = _newSetting;
            }
        }

        /// <summary>
        /// Used when the mode allows items. The per-item buttons follow the same MANUAL-only rule
        /// as the item-set callback, so they stay off under NONE or RANDOM even though the sliders
        /// turn on.
        /// </summary>
        void ItemsEnable()
        {
            sbItemSet.SetEnabled(true);
            sbItemModifier.SetEnabled(true);


            for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i++)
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
                }
            }
        }

        /// <summary>
        /// Turns off every item control, whatever the item-set value.
        /// </summary>
        void ItemsDisable()
        {
            sbItemSet.SetEnabled(false);
            sbItemModifier.SetEnabled(false);

            for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i++)
            {
                itemButtons[i].SetEnabled(false);
            }
        }

        /// <summary>
        /// Also re-enables the slider, since ItemsDisable may have left it disabled after a mode
        /// without items was chosen.
        /// </summary>
        void ItemSetDecommission()
        {
            sbItemSet.SelectedEvent = null;
            sbItemSet.ChangedSelectionEvent = null;
            sbItemSet.SetEnabled(true);
            sbItemSet.interactable = true;
        }

        #endregion


        #region ItemModifier

        private UI_SliderButton sbItemModifier;

        void ItemModifierAwake()
        {
            sbItemModifier = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Mid/SB_ItemModifier").GetComponent<UI_SliderButton>();
            sbItemModifier.InitSliderButton();
            sbItemModifier.SetSettings(BomsyData.itemModifierNames, false);
        }

        void ItemModifierOnEnable()
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                sbItemModifier.SelectedEvent = OnSliderButtonSelected;
                sbItemModifier.ChangedSelectionEvent = OnSBItemModifierSelectionChanged;
            }

            else
            {
                sbItemModifier.interactable = false;
            }
        }

        void ItemModifierOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("itemModifierSetting", ItemModifierOnGameManagerItemModifierSettingChanged);
            ItemModifierOnGameManagerItemModifierSettingChanged();
        }

        void ItemModifierOnGameManagerItemModifierSettingChanged()
        {
            sbItemModifier.SetSelection(GameManager.instance.state.itemModifierSetting, false);
        }

        void OnSBItemModifierSelectionChanged(int _newSetting)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                GameManager.instance.state.itemModifierSetting = _newSetting;
                // As with victory and time limit, the index and the looked-up itemModifierSettings
                // value are both stored, so those arrays must line up too.
                GameManager.instance.state.itemModifier = BomsyData.itemModifierSettings[_newSetting];
            }
        }

        void ItemModifierDecommission()
        {
            sbItemModifier.SelectedEvent = null;
            sbItemModifier.ChangedSelectionEvent = null;
            sbItemModifier.interactable = true;
            sbItemModifier.SetEnabled(true);
        }

        #endregion


        #region Items

        /// <summary>
        /// Sized for 19 buttons; every loop over it is bounded by itemCountBase.Length, so that
        /// length must not exceed 19.
        /// </summary>
        private UI_ItemButton[] itemButtons = new UI_ItemButton[19];
        private Text tItemDescription;

        /// <summary>
        /// Buttons are found by appending the index to Button_Item, so child names must run
        /// Button_Item0, Button_Item1 and so on. Each button starts disabled until the game-mode
        /// and item-set state decide.
        /// </summary>
        void ItemsAwake()
        {
            tItemDescription = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Mid/T_ItemDescription").GetComponent<Text>();

            for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i++)
            {
                itemButtons[i] = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Mid/Panel_ItemButtons/Button_Item" + i).GetComponent<UI_ItemButton>();
                itemButtons[i].itemId = i;
                itemButtons[i].SelectedEvent += OnItemSelected;
                itemButtons[i].Init();
                itemButtons[i].SetEnabled(false);
            }
        }

        /// <summary>
        /// Subscribes to the whole itemCountBase array and refreshes once. The authority then
        /// overwrites every count with itemSetCustomDefault, so each attach resets custom counts to
        /// their defaults; clients lock the buttons instead.
        /// </summary>
        void ItemsOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("itemCountBase[]", ItemsOnGameManagerItemBaseCountChanged);
            ItemsOnGameManagerItemBaseCountChanged();

            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i++)
                {
                    GameManager.instance.state.itemCountBase[i] = BomsyData.itemSetCustomDefault[i];
                }
            }

            else
            {
                for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i++)
                {
                    itemButtons[i].interactable = false;
                }
            }
        }

        /// <summary>
        /// Copies every count into the button with the same index.
        /// </summary>
        void ItemsOnGameManagerItemBaseCountChanged()
        {
            for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i++)
            {
                itemButtons[i].SetCount(GameManager.instance.state.itemCountBase[i]);
            }
        }

        /// <summary>
        /// On clients this does nothing, so itemCurrent never becomes non-null there and left/right
        /// input never reaches ChangeItemCount. Losing focus clears both the description and the
        /// focused item.
        /// </summary>
        void OnItemSelected(bool _selected, int _itemIndex, UI_ItemButton _itemButton)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {

                if (_selected)
                {
                    AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
                    tItemDescription.text = BomsyData.itemDescriptions[_itemIndex];
                    itemCurrent = _itemButton;
                }

                else
                {
                    tItemDescription.text = string.Empty;
                    itemCurrent = null;
                }
            }
        }

        /// <summary>
        /// Steps the focused item's count and wraps at 0 and 12: 12 with +1 becomes 0, 0 with -1
        /// becomes 12, and 5 with -1 becomes 4. The write goes into state, and the buttons update
        /// through the itemCountBase callback. itemCurrent must be non-null, which InputFixedUpdate
        /// checks before calling.
        /// </summary>
        void ChangeItemCount(int _direction)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
                if (_direction > 0 && GameManager.instance.state.itemCountBase[itemCurrent.itemId] == 12)
                {
                    GameManager.instance.state.itemCountBase[itemCurrent.itemId] = 0;
                }

                else if (_direction < 0 && GameManager.instance.state.itemCountBase[itemCurrent.itemId] == 0)
                {
                    GameManager.instance.state.itemCountBase[itemCurrent.itemId] = 12;
                }

                else
                {
                    GameManager.instance.state.itemCountBase[itemCurrent.itemId] += _direction;
                }
            }
        }

        /// <summary>
        /// The GameManager check comes first because the loop bound is read from its state.
        /// </summary>
        void ItemsDecommission()
        {
            if (GameManager.instance != null)
            {
                for (int i = 0; i < GameManager.instance.state.itemCountBase.Length; i++)
                {
                    itemButtons[i].SetEnabled(false);
                }
            }
        }

        #endregion


        #region ComebackSystem

        private UI_SliderButton sbComeback;

        void ComebackAwake()
        {
            sbComeback = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Right/SB_Comeback").GetComponent<UI_SliderButton>();
            sbComeback.InitSliderButton();
            sbComeback.SetSettings(BomsyData.comebackNames, false);
        }

        void ComebackOnEnable()
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                sbComeback.SelectedEvent = OnSliderButtonSelected;
                sbComeback.ChangedSelectionEvent = OnSBComebackSelectionChanged;
            }

            else
            {
                sbComeback.interactable = false;
            }
        }

        void ComebackOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("comebackSystemSetting", ComebackOnGameManagerComebackSettingChanged);
            ComebackOnGameManagerComebackSettingChanged();
        }

        void ComebackOnGameManagerComebackSettingChanged()
        {
            sbComeback.SetSelection(GameManager.instance.state.comebackSystemSetting, false);
        }

        /// <summary>
        /// Index 0 means the comeback system is on, and any other index turns it off, e.g. the
        /// index 1 forced in Dodgebomb and Drop.
        /// </summary>
        void OnSBComebackSelectionChanged(int _newSetting)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                GameManager.instance.state.comebackSystemSetting = _newSetting;
                GameManager.instance.state.comebackSystemEnabled = _newSetting == 0 ? true : false;
            }
        }

        void ComebackDecommission()
        {
            sbComeback.SelectedEvent = null;
            sbComeback.ChangedSelectionEvent = null;
            sbComeback.interactable = true;
        }

        #endregion


        #region FriendlyFire

        private UI_SliderButton sbFriendlyFire;

        void FriendlyFireAwake()
        {
            sbFriendlyFire = transform.Find("Panel_Main/Panel_Content/Panel_Options/Panel_Right/SB_FriendlyFire").GetComponent<UI_SliderButton>();
            sbFriendlyFire.InitSliderButton();
            sbFriendlyFire.SetSettings(BomsyData.friendlyFireNames, false);
        }

        void FriendlyFireOnEnable()
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                sbFriendlyFire.SelectedEvent = OnSliderButtonSelected;
                sbFriendlyFire.ChangedSelectionEvent = OnSBFriendlyFireSelectionChanged;
            }

            else
            {
                sbFriendlyFire.interactable = false;
            }
        }

        void FriendlyFireOnGameManagerAttached()
        {
            GameManager.instance.state.AddCallback("friendlyFireSetting", FriendlyFireOnGameManagerFriendlyFireSettingChanged);
            FriendlyFireOnGameManagerFriendlyFireSettingChanged();
        }

        void FriendlyFireOnGameManagerFriendlyFireSettingChanged()
        {
            sbFriendlyFire.SetSelection(GameManager.instance.state.friendlyFireSetting, false);
        }

        /// <summary>
        /// Same convention as comeback: index 0 enables friendly fire, and any other index disables
        /// it.
        /// </summary>
        void OnSBFriendlyFireSelectionChanged(int _newSetting)
        {
            if (BoltNetwork.isServer || BoltNetwork.IsSinglePlayer)
            {
                GameManager.instance.state.friendlyFireSetting = _newSetting;
                GameManager.instance.state.friendlyFireEnabled = _newSetting == 0 ? true : false;
            }
        }

        void FriendlyFireDecommission()
        {
            sbFriendlyFire.SelectedEvent = null;
            sbFriendlyFire.ChangedSelectionEvent = null;
            sbFriendlyFire.interactable = true;
        }

        #endregion
    }
}
