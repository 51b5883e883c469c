/*
 * Builds the options overlay: Awake finds every slider button and button by its child path and
 * initializes it, and Start fills each slider's option names, wires its callbacks and sets it to
 * the value SettingsManager currently holds. Most slider changes are written straight through to
 * SettingsManager as they happen. Resolution and window mode are only kept as tentative indices
 * until the apply button commits both. Slider buttons report focus through OnSliderButtonSelected
 * into sbCurrent, which the fixed-step input poll steps left or right. lastSelected remembers
 * which element to focus again each time the panel is enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace balmy
{
    public class UI_GameOptions : MonoBehaviour
    {
        /// <summary>
        /// Slider button that has focus right now, set and cleared by OnSliderButtonSelected. It
        /// stays null while a plain button or nothing has focus, so left/right input is then
        /// ignored.
        /// </summary>
        private ISliderButton sbCurrent;
        /// <summary>
        /// Object focused by MakeSelectionRoutine on every enable. It starts as the resolution
        /// slider and moves to a controls button when that button is used, so coming back to this
        /// panel lands on it.
        /// </summary>
        private GameObject lastSelected;
        //References to interactibles
        private UI_Button bNavClose;

        /// <summary>
        /// Resolution and window mode sliders do not apply on change; their picks go into the two
        /// tentative fields below.
        /// </summary>
        private UI_SliderButton sbResolution;
        private UI_SliderButton sbWindowMode;
        private UI_Button bApplyResolution;
        /// <summary>
        /// Index into SettingsManager.resolutions picked but not yet applied. Only
        /// BApplyResolutionHandler passes it on.
        /// </summary>
        private int resolutionTentative;
        /// <summary>
        /// Window mode index picked but not yet applied, committed together with
        /// resolutionTentative.
        /// </summary>
        private int windowModeTentative;
        private UI_SliderButton sbVSync;
        private UI_SliderButton sbBloom;
        private UI_SliderButton sbShadows;
        private UI_SliderButton sbMasterVolume;
        private UI_SliderButton sbSFXVolume;
        private UI_SliderButton sbMusicVolume;
        private UI_SliderButton sbPerformanceStats;
        private UI_Button bControllerMap;
        private UI_Button bChangeControls;
        private UI_Button bResetControls;
        private UI_SliderButton sbMouseAim;
        private UI_SliderButtonColor sbMouseAimColor;
        private UI_SliderButton sbTagVisibilityFFA;
        private UI_SliderButton sbTagVisibilityTeams;

        /// <summary>
        /// For these two-entry name arrays, index 0 stands for the true state and index 1 for
        /// false. The Start methods map the current bool to an index, and the change handlers map
        /// the index back, both relying on this order.
        /// </summary>
        private string[] sbVSyncNames = new string[] { "ENABLED", "DISABLED" };
        private string[] sbBloomNames = new string[] { "ENABLED", "DISABLED" };
        private string[] sbShadowsNames = new string[] { "ENABLED", "DISABLED" };
        private string[] sbPerformanceStatsNames = new string[] { "ENABLED", "DISABLED" };
        /// <summary>
        /// The mouse aim index is not mapped to a bool. It is read from
        /// SettingsManager.mouseControlScheme and passed back to SetMouseControlScheme as is, so
        /// the entry order must match those scheme values.
        /// </summary>
        private string[] sbMouseAimNames = new string[] { "TETHER", "POINTER" };



        /// <summary>
        /// Only finds references and calls InitSliderButton. Start then calls SetSettings and
        /// SetSelection on the same objects, so this must run first.
        /// </summary>
        private void Awake()
        {
            NavigationAwake();
            ResolutionAwake();
            VSyncAwake();
            BloomAwake();
            ShadowsAwake();
            VolumeAwake();
            PerformanceStatsAwake();
            ControlsAwake();
            TagVisibilityAwake();
        }



        /// <summary>
        /// Runs on every activation of the panel, including the first, which comes before Start.
        /// </summary>
        private void OnEnable()
        {
            // The joystick map is rebuilt before the menu takes input, each time the panel opens.
            ControllerManager.BuildJoystickMap();

            // Focus is set one frame later by the coroutine rather than here.
            StartCoroutine(MakeSelectionRoutine());
        }



        /// <summary>
        /// Each section's Start reads references resolved in the matching Awake. InputStart reads
        /// sbResolution, so it needs ResolutionAwake to have run.
        /// </summary>
        private void Start()
        {
            NavigationStart();
            InputStart();
            ResolutionStart();
            VSyncStart();
            BloomStart();
            ShadowStart();
            VolumeStart();
            PerformanceStatsStart();
            ControlsStart();
            TagVisibilityStart();
        }



        private void FixedUpdate()
        {
            // Controller input is polled in the fixed-step loop instead of Update.
            InputFixedUpdate();
        }



        //-----------------------------------------------------------------------------
        //  Input
        //-----------------------------------------------------------------------------
        private void InputStart()
        {
            // Default focus target for the first opening. The coroutine started in OnEnable waits
            // a frame, so this is already set when it reads lastSelected.
            lastSelected = sbResolution.gameObject;
        }



        /// <summary>
        /// Reads only the first entry of ControllerManager.rewiredPlayers. SliderLeft moves the
        /// focused slider by -1 and SliderRight by +1.
        /// </summary>
        private void InputFixedUpdate()
        {
            //SliderButtons
            if (ControllerManager.rewiredPlayers[0].GetButtonDown("SliderLeft"))
            {
                // No slider has focus when a plain button is selected, so the step is skipped.
                if (sbCurrent != null)
                    sbCurrent.ChangeSelection(-1);
            }
            if (ControllerManager.rewiredPlayers[0].GetButtonDown("SliderRight"))
            {
                if (sbCurrent != null)
                    sbCurrent.ChangeSelection(1);
            }

            //Back on controller button
            if (ControllerManager.rewiredPlayers[0].GetButtonDown("Back"))
            {
                // The Back action takes the same path as clicking the close button, sound
                // included.
                NavClose();
            }
        }



        //-----------------------------------------------------------------------------
        //  Callback Listeners
        //-----------------------------------------------------------------------------
        private void OnSliderButtonSelected(ISliderButton _sliderButton, bool _selected)
        {
            // Called on both select and deselect of a slider button. Selecting makes it the target
            // for left/right input, and deselecting clears the target.
            if (_selected)
            {
                AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
                sbCurrent = _sliderButton;
            }
            else
                sbCurrent = null;
        }



        /// <summary>
        /// Plain buttons only play the scroll sound and never touch sbCurrent.
        /// </summary>
        private void OnButtonSelected(bool _selected)
        {
            if (_selected)
            {
                AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
            }
        }



        /// <summary>
        /// Clears focus, then sets lastSelected one frame after enabling. Unity's EventSystem does
        /// nothing when the object being selected is already selected, so clearing first makes the
        /// select callbacks fire again and refill sbCurrent.
        /// </summary>
        private System.Collections.IEnumerator MakeSelectionRoutine()
        {
            yield return null;
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(lastSelected);
        }



        //-----------------------------------------------------------------------------
        //  Navigation / Nav_Close
        //-----------------------------------------------------------------------------
        private void NavigationAwake()
        {
            //References
            bNavClose = transform.Find("Navigation/Anchor/Nav_Close").GetComponent<UI_Button>();
            // Buttons subscribe with +=, while most sliders in the Start methods replace their
            // callback with =.
            bNavClose.SelectedEvent += OnButtonSelected;
        }



        /// <summary>
        /// Click listeners are added in Start, after Awake has found the buttons.
        /// </summary>
        private void NavigationStart()
        {
            //Button Listeners
            bNavClose.onClick.AddListener(() => { BNavCloseHandler(bNavClose); });
        }



        /// <summary>
        /// Shares NavClose with the Back input so both close the overlay the same way.
        /// </summary>
        private void BNavCloseHandler(Button target)
        {
            NavClose();
        }

        private void NavClose()
        {
            // Switches the menu overlay state to None with the back sound.
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            MenuManager.OverlayStateSwitcher(MenuOverlayState.None);
        }

        //-----------------------------------------------------------------------------
        //  Content / Panel_Left / Resolution
        //-----------------------------------------------------------------------------
        private void ResolutionAwake()
        {
            //References
            sbResolution = transform.Find("Content/Panel/Panel_Left/SB_Resolution").GetComponent<UI_SliderButton>();
            // Each slider button is initialized in Awake, before Start gives it its option names.
            sbResolution.InitSliderButton();
            sbWindowMode = transform.Find("Content/Panel/Panel_Left/SB_WindowMode").GetComponent<UI_SliderButton>();
            sbWindowMode.InitSliderButton();
            bApplyResolution = transform.Find("Content/Panel/Panel_Left/B_ApplyResolution").GetComponent<UI_Button>();
            bApplyResolution.SelectedEvent += OnButtonSelected;
        }



        /// <summary>
        /// Also reflects the live screen size in the resolution slider and copies the shown
        /// selections into the tentative fields.
        /// </summary>
        private void ResolutionStart()
        {
            //Settings
            sbResolution.SetSettings(SettingsManager.resolutionStrings);
            sbResolution.SelectedEvent = OnSliderButtonSelected;
            sbResolution.ChangedSelectionEvent = OnResolutionSelectionChanged;
            sbWindowMode.SetSettings(SettingsManager.windowModeSettingNames);
            sbWindowMode.SelectedEvent = OnSliderButtonSelected;
            sbWindowMode.ChangedSelectionEvent = OnWindowModeSelectionChanged;

            //Reflect resolution
            int currResolutionSetting = SettingsManager.resolutions.Length - 1;
            for (int i = 0; i < SettingsManager.resolutions.Length; i++)
            {
                if (SettingsManager.resolutions[i].width == Screen.currentResolution.width)
                {
                    if (SettingsManager.resolutions[i].height == Screen.currentResolution.height)
                    {
                        currResolutionSetting = i;
                        break;
                    }
                }
            }
            sbResolution.SetSelection(currResolutionSetting);
            // The tentative values start equal to what is shown, so applying without any change
            // re-sends the current values.
            resolutionTentative = currResolutionSetting;
            sbWindowMode.SetSelection(SettingsManager.windowModeSetting);
            windowModeTentative = SettingsManager.windowModeSetting;

            //Button Listeners stuff
            bApplyResolution.onClick.AddListener(() => { BApplyResolutionHandler(bApplyResolution); });
        }



        /// <summary>
        /// Only records the pick. Nothing changes on screen until the apply button is clicked.
        /// </summary>
        private void OnResolutionSelectionChanged(int _newSetting)
        {
            resolutionTentative = _newSetting;
        }



        private void OnWindowModeSelectionChanged(int _newSetting)
        {
            windowModeTentative = _newSetting;
        }



        /// <summary>
        /// Commits both tentative indices, resolution first and window mode second, each passing
        /// true as the second argument.
        /// </summary>
        private void BApplyResolutionHandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

            //Apply Resolution
            SettingsManager.SetResolution(resolutionTentative, true);
            SettingsManager.SetWindowMode(windowModeTentative, true);
        }



        //-----------------------------------------------------------------------------
        //  Content / Panel_Left / VSync
        //-----------------------------------------------------------------------------
        private void VSyncAwake()
        {
            //References
            sbVSync = transform.Find("Content/Panel/Panel_Left/SB_VSync").GetComponent<UI_SliderButton>();
            sbVSync.InitSliderButton();
        }



        private void VSyncStart()
        {
            //Settings
            sbVSync.SetSettings(sbVSyncNames);
            sbVSync.SelectedEvent = OnSliderButtonSelected;
            sbVSync.ChangedSelectionEvent = OnSBVSyncSelectionChanged;

            //Reflect current setting
            int currIndex = SettingsManager.vSyncEnabled == true ? 0 : 1;
            sbVSync.SetSelection(currIndex);
        }



        private void OnSBVSyncSelectionChanged(int _newSetting)
        {
            // Only indices 0 and 1 exist for this slider; any other value falls through the switch
            // with no effect.
            switch (_newSetting)
            {
                case 0:
                    SettingsManager.SetVSyncEnabled(true, true);
                    break;
                case 1:
                    SettingsManager.SetVSyncEnabled(false, true);
                    break;
            }
        }



        //-----------------------------------------------------------------------------
        //  Content / Panel_Left / Bloom
        //-----------------------------------------------------------------------------
        private void BloomAwake()
        {
            //References
            sbBloom = transform.Find("Content/Panel/Panel_Left/SB_Bloom").GetComponent<UI_SliderButton>();
            sbBloom.InitSliderButton();
        }



        private void BloomStart()
        {
            //Settings
            sbBloom.SetSettings(sbBloomNames);
            sbBloom.SelectedEvent = OnSliderButtonSelected;
            sbBloom.ChangedSelectionEvent = OnSBBloomSelectionChanged;

            //Reflect current setting
            int currIndex = SettingsManager.bloomEnabled == true ? 0 : 1;
            sbBloom.SetSelection(currIndex);
        }



        private void OnSBBloomSelectionChanged(int _newSetting)
        {
            // Index 0 turns bloom on and 1 turns it off; nothing else is handled.
            switch (_newSetting)
            {
                case 0:
                    SettingsManager.SetBloomEnabled(true, true);
                    break;
                case 1:
                    SettingsManager.SetBloomEnabled(false, true);
                    break;
            }
        }



        //-----------------------------------------------------------------------------
        //  Content / Panel_Left / Shadows
        //-----------------------------------------------------------------------------
        private void ShadowsAwake()
        {
            //References
            sbShadows = transform.Find("Content/Panel/Panel_Left/SB_Shadows").GetComponent<UI_SliderButton>();
            sbShadows.InitSliderButton();
        }



        private void ShadowStart()
        {
            //Settings
            sbShadows.SetSettings(sbShadowsNames);
            sbShadows.SelectedEvent = OnSliderButtonSelected;
            sbShadows.ChangedSelectionEvent = OnSBShadowsSelectionChanged;


            //Reflect current setting
            int currIndex = SettingsManager.shadowsEnabled == true ? 0 : 1;
            sbShadows.SetSelection(currIndex);
        }



        private void OnSBShadowsSelectionChanged(int _newSetting)
        {
            // Index 0 turns shadows on and 1 turns them off.
            switch (_newSetting)
            {
                case 0:
                    SettingsManager.SetShadowsEnabled(true, true);
                    break;
                case 1:
                    SettingsManager.SetShadowsEnabled(false, true);
                    break;
            }
        }



        //-----------------------------------------------------------------------------
        //  Content / Volume
        //-----------------------------------------------------------------------------
        private void VolumeAwake()
        {
            //References
            sbMasterVolume = transform.Find("Content/Panel/Panel_Mid/SB_MasterVolume").GetComponent<UI_SliderButton>();
            sbMasterVolume.InitSliderButton();
            sbSFXVolume = transform.Find("Content/Panel/Panel_Mid/SB_SFXVolume").GetComponent<UI_SliderButton>();
            sbSFXVolume.InitSliderButton();
            sbMusicVolume = transform.Find("Content/Panel/Panel_Mid/SB_MusicVolume").GetComponent<UI_SliderButton>();
            sbMusicVolume.InitSliderButton();
        }



        /// <summary>
        /// All three volume sliders share SettingsManager.volumeSettingNames. Their indices are
        /// stored directly as the volume settings, with no mapping.
        /// </summary>
        private void VolumeStart()
        {
            //Settings
            sbMasterVolume.SetSettings(SettingsManager.volumeSettingNames);
            sbMasterVolume.SelectedEvent = OnSliderButtonSelected;
            sbMasterVolume.ChangedSelectionEvent = OnSBMasterVolumeSelectionChanged;
            sbMasterVolume.SetSelection(SettingsManager.volumeMasterSetting);
            sbSFXVolume.SetSettings(SettingsManager.volumeSettingNames);
            sbSFXVolume.SelectedEvent = OnSliderButtonSelected;
            sbSFXVolume.ChangedSelectionEvent = OnSBSFXVolumeSelectionChanged;
            sbSFXVolume.SetSelection(SettingsManager.volumeSFXSetting);
            sbMusicVolume.SetSettings(SettingsManager.volumeSettingNames);
            sbMusicVolume.SelectedEvent = OnSliderButtonSelected;
            sbMusicVolume.ChangedSelectionEvent = OnSBMusicVolumeSelectionChanged;
            sbMusicVolume.SetSelection(SettingsManager.volumeMusicSetting);
        }



        /// <summary>
        /// Writes the new index into SettingsManager first, then calls AudioSettingsChanged(true).
        /// The order matters because the change call works from the stored values. The SFX and
        /// music handlers below follow the same two steps.
        /// </summary>
        private void OnSBMasterVolumeSelectionChanged(int _newSetting)
        {
            SettingsManager.volumeMasterSetting = _newSetting;
            SettingsManager.AudioSettingsChanged(true);
        }



        private void OnSBSFXVolumeSelectionChanged(int _newSetting)
        {
            SettingsManager.volumeSFXSetting = _newSetting;
            SettingsManager.AudioSettingsChanged(true);
        }



        private void OnSBMusicVolumeSelectionChanged(int _newSetting)
        {
            SettingsManager.volumeMusicSetting = _newSetting;
            SettingsManager.AudioSettingsChanged(true);
        }



        //-----------------------------------------------------------------------------
        //  Content / Performance Stats
        //-----------------------------------------------------------------------------
        private void PerformanceStatsAwake()
        {
            //References
            sbPerformanceStats = transform.Find("Content/Panel/Panel_Mid/SB_PerformanceStats").GetComponent<UI_SliderButton>();
            sbPerformanceStats.InitSliderButton();
        }



        /// <summary>
        /// Uses the same ENABLED/DISABLED order as the other toggles: true is 0, false is 1.
        /// </summary>
        private void PerformanceStatsStart()
        {
            //Settings
            sbPerformanceStats.SetSettings(sbPerformanceStatsNames);
            sbPerformanceStats.SelectedEvent = OnSliderButtonSelected;
            sbPerformanceStats.ChangedSelectionEvent = OnSBPerformanceStatsSelectionChanged;

            //Reflect current setting
            int currIndex = SettingsManager.performanceStatsEnabled == true ? 0 : 1;
            sbPerformanceStats.SetSelection(currIndex);
        }



        private void OnSBPerformanceStatsSelectionChanged(int _newSetting)
        {
            // Index 0 turns the performance stats on and 1 turns them off.
            switch (_newSetting)
            {
                case 0:
                    SettingsManager.SetPerformanceStatsEnabled(true, true);
                    break;
                case 1:
                    SettingsManager.SetPerformanceStatsEnabled(false, true);
                    break;
            }
        }



        //-----------------------------------------------------------------------------
        //  Controls
        //-----------------------------------------------------------------------------
        private void ControlsAwake()
        {
            //References
            //KBM
            bControllerMap = transform.Find("Content/Panel/Panel_Right/B_ControllerMap").GetComponent<UI_Button>();
            bControllerMap.SelectedEvent += OnButtonSelected;
            bChangeControls = transform.Find("Content/Panel/Panel_Right/B_ChangeControls").GetComponent<UI_Button>();
            bChangeControls.SelectedEvent += OnButtonSelected;
            bResetControls = transform.Find("Content/Panel/Panel_Right/B_ResetControls").GetComponent<UI_Button>();
            bResetControls.SelectedEvent += OnButtonSelected;
            sbMouseAim = transform.Find("Content/Panel/Panel_Right/SB_MouseAim").GetComponent<UI_SliderButton>();
            sbMouseAim.InitSliderButton();
            sbMouseAimColor = transform.Find("Content/Panel/Panel_Right/SB_MouseAimColor").GetComponent<UI_SliderButtonColor>();
            sbMouseAimColor.InitSliderButton();
        }



        /// <summary>
        /// Adds the three button click listeners, then sets up the two mouse aim sliders from
        /// SettingsManager.
        /// </summary>
        private void ControlsStart()
        {
            //Button Listeners
            bControllerMap.onClick.AddListener(() => { BControllerMapHandler(bControllerMap); });
            bChangeControls.onClick.AddListener(() => { BChangeControlsHandler(bChangeControls); });
            bResetControls.onClick.AddListener(() => { BResetControlsHandler(bResetControls); });
            //Settings
            //Mouse Aim
            sbMouseAim.SetSettings(sbMouseAimNames);
            sbMouseAim.SelectedEvent = OnSliderButtonSelected;
            sbMouseAim.ChangedSelectionEvent = OnSBKBMMouseAimSelectionChanged;
            sbMouseAim.SetSelection(SettingsManager.mouseControlScheme);
            //Mouse Aim Color
            sbMouseAimColor.SetSettings(SettingsManager.mouseJoystickColorSettings);
            sbMouseAimColor.SelectedEvent = OnSliderButtonSelected;
            sbMouseAimColor.ChangedSelectionEvent = OnSBKBMMouseAimColorSelectionChanged;
            sbMouseAimColor.SetSelection(SettingsManager.mouseJoystickColorSetting);
        }



        //Button Handlers
        private void BControllerMapHandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

            // Remembered before the overlay switch, so reopening options focuses this button
            // again.
            lastSelected = bControllerMap.gameObject;
            // Refreshes ControllerManager's current player before the opened overlay uses it.
            ControllerManager.UpdatePlayerCurrent();
            MenuManager.OverlayStateSwitcher(MenuOverlayState.JoystickMap);
        }
        private void BChangeControlsHandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

            lastSelected = bChangeControls.gameObject;
            ControllerManager.UpdatePlayerCurrent();
            MenuManager.OverlayStateSwitcher(MenuOverlayState.ChangeControls);
        }
        /// <summary>
        /// Resets controls without leaving this panel, but still records the button as
        /// lastSelected.
        /// </summary>
        private void BResetControlsHandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

            lastSelected = bResetControls.gameObject;
            // playerCurrent is refreshed first so the reset applies to the player now in use.
            ControllerManager.UpdatePlayerCurrent();
            ControllerManager.ResetControls(ControllerManager.playerCurrent);
        }



        /// <summary>
        /// The slider index is passed through unchanged as the control scheme value.
        /// </summary>
        private void OnSBKBMMouseAimSelectionChanged(int _newSetting)
        {
            SettingsManager.SetMouseControlScheme(_newSetting, true);
        }



        private void OnSBKBMMouseAimColorSelectionChanged(int _newSetting)
        {
            SettingsManager.SetMouseJoystickColor(_newSetting, true);
        }



        //-----------------------------------------------------------------------------
        //  Content / Panel_Right / TagVisibility
        //-----------------------------------------------------------------------------
        private void TagVisibilityAwake()
        {
            //References
            sbTagVisibilityFFA = transform.Find("Content/Panel/Panel_Right/SB_TagFFA").GetComponent<UI_SliderButton>();
            sbTagVisibilityFFA.InitSliderButton();
            sbTagVisibilityTeams = transform.Find("Content/Panel/Panel_Right/SB_TagTeams").GetComponent<UI_SliderButton>();
            sbTagVisibilityTeams.InitSliderButton();
        }



        /// <summary>
        /// The FFA and Teams sliders share SettingsManager.tagVisibilityNames and are set from
        /// their own stored settings.
        /// </summary>
        private void TagVisibilityStart()
        {
            //Settings
            sbTagVisibilityFFA.SetSettings(SettingsManager.tagVisibilityNames);
            sbTagVisibilityFFA.SelectedEvent += OnSliderButtonSelected;
            sbTagVisibilityFFA.ChangedSelectionEvent += OnSBTagVisibilityFFASelectionChanged;
            sbTagVisibilityFFA.SetSelection(SettingsManager.tagVisibilityFFASetting);
            sbTagVisibilityTeams.SetSettings(SettingsManager.tagVisibilityNames);
            sbTagVisibilityTeams.SelectedEvent += OnSliderButtonSelected;
            sbTagVisibilityTeams.ChangedSelectionEvent += OnSBTagVisibilityTeamsSelectionChanged;
            sbTagVisibilityTeams.SetSelection(SettingsManager.tagVisibilityTeamsSetting);
        }



        /// <summary>
        /// Stores the new FFA setting first, then raises TagVisibilitySettingChangedEvent so
        /// listeners read the updated value. The null check skips the call when nothing is
        /// subscribed.
        /// </summary>
        private void OnSBTagVisibilityFFASelectionChanged(int _newSetting)
        {
            SettingsManager.SetTagVisibilityFFA(_newSetting, true);

            //Event
            if (EventManager.TagVisibilitySettingChangedEvent != null)
                EventManager.TagVisibilitySettingChangedEvent();
        }


        /// <summary>
        /// Same order as the FFA handler: store the setting, then raise the shared event.
        /// </summary>
        private void OnSBTagVisibilityTeamsSelectionChanged(int _newSetting)
        {
            SettingsManager.SetTagVisibilityTeams(_newSetting, true);

            //Event
            if (EventManager.TagVisibilitySettingChangedEvent != null)
                EventManager.TagVisibilitySettingChangedEvent();
        }
    }
}
