/*
 * Runs the online hub menu. Awake finds the profile, lobby-browser, create-lobby and back controls
 * by path and wires the click listeners that exist at that point. Each enable spawns a fresh
 * player preview, fills the tag from SaveManager, listens for profile changes, and decides from
 * NetworkManager.CanHostLobby whether lobby creation is open. Disable unsubscribes and destroys
 * that preview. The lobby browser starts networking as a client and Create Lobby starts it as a
 * server. Logout returns to the main menu and raises PlayerLoggedOutEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace balmy
{
    public class UI_OnlineOptions : MonoBehaviour
    {
        private UI_Button _bNavback;

        private UI_Button _bLogout;
        private UI_Button _bProfileOptions;
        private Text _tTag;
        private GameObject _previewObject;
        private IPlayerPreview _previewScript;

        private UI_Button bLobbyBrowser;

        private UI_Button _bCreateLobby;
        private Image _bCreateLobbyImage;
        private GameObject _panelDemoWaiting;
        private GameObject _panelDemoLocked;
        private Text _tDemoLocked;

        /// <summary>
        /// Awake only finds controls, and most listeners are added here too. The back button's
        /// listener is added in Start.
        /// </summary>
        void Awake()
        {
            ProfileAwake();
            JoinLobbyAwake();
            CreateLobbyAwake();
            NavigationAwake();
        }

        void OnEnable()
        {
            ProfileOnEnable();
            CreateLobbyOnEnable();
        }

        void Start()
        {
            NavigationStart();
        }

        void FixedUpdate()
        {
            InputFixedUpdate();
        }

        void OnDisable()
        {
            ProfileOnDisable();
        }

        void InputFixedUpdate()
        {
            // Back is only handled when no overlay is open and the keyboard is closed, so pressing
            // Back inside the profile-options overlay does not also leave this menu.
            if(MenuManager.overlayState == MenuOverlayState.None && !UI_VirtualKeyboard.isOpen)
            {
                if(ControllerManager.rewiredPlayers[0].GetButtonDown("Back"))
                {
                    NavBack();
                }
            }
        }

        void NavigationAwake()
        {
            _bNavback = transform.Find("Navigation/Anchor/Nav_Back").GetComponent<UI_Button>();
        }
        void NavigationStart()
        {
            _bNavback.onClick.AddListener(() => 
            {
                BNavBackHandler(_bNavback);
            });
        }
        void BNavBackHandler(Button target)
        {
            NavBack();
        }
        void NavBack()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            MenuManager.AbsStateSwitcher(balmy.MenuAbsState.MainMenu);
        }

        void ProfileAwake()
        {
            _bLogout = transform.Find("Panel_Main/Panel_Content/Panel_Left/B_Logout").GetComponent<UI_Button>();
            _bLogout.onClick.AddListener(() =>
            {
                BLogoutHandler(_bLogout);
            });
            _bProfileOptions = transform.Find("Panel_Main/Panel_Content/Panel_Left/B_ProfileOptions").GetComponent<UI_Button>();
            _bProfileOptions.onClick.AddListener(() =>
            {
                BProfileOptionsHandler(_bProfileOptions);
            });

            _tTag = transform.Find("Panel_Main/Panel_Content/Panel_Left/Panel_Tag/T_Tag").GetComponent<Text>();
        }
        void ProfileOnEnable()
        {
            // A new preview is created at the origin, turned 180 degrees about Y, on every enable.
            // ProfileOnDisable destroys it, so there is one preview per enable cycle.
            _previewObject = Object.Instantiate(Resources.Load("prefabs/ui/UI_PlayerPreview"), Vector3.zero, Quaternion.Euler(0f, 180f, 0f)) as GameObject;
            _previewScript = _previewObject.GetComponent<IPlayerPreview>();
            _previewScript.Init(balmy.PlayerPreviewPosition.OnlineOptions, 0, true, "idle");
            _previewScript.UpdateSkinBody(SaveManager.skinBodyPath);
            _previewScript.UpdateSkinHeadgear(SaveManager.skinHeadgearPath);
            _previewScript.UpdateSkinCannon(true, SaveManager.skinCannonPath);
            _tTag.text = SaveManager.tagSetting;
            // Subscribes after the preview exists, because OnProfileChanged calls into
            // _previewScript.
            EventManager.ProfileChangedEvent += OnProfileChanged;
        }
        void ProfileOnDisable()
        {
            EventManager.ProfileChangedEvent -= OnProfileChanged;
            Object.Destroy(_previewObject);
            // Cleared after Destroy so the reference to the destroyed preview's component is not
            // kept.
            _previewScript = null;
        }

        void BLogoutHandler(Button target)
        {
            // Switches the menu first and then raises the logout event, skipping the event when it
            // has no subscribers.
            balmy.MenuManager.AbsStateSwitcher(balmy.MenuAbsState.MainMenu);
            if(EventManager.PlayerLoggedOutEvent != null) EventManager.PlayerLoggedOutEvent();
        }
        void BProfileOptionsHandler(Button target)
        {
            MenuManager.OverlayStateSwitcher(balmy.MenuOverlayState.ProfileOptions);
        }
        void OnProfileChanged()
        {
            _previewScript.UpdateSkinBody(SaveManager.skinBodyPath);
            _previewScript.UpdateSkinHeadgear(SaveManager.skinHeadgearPath);
            _previewScript.UpdateSkinCannon(true, SaveManager.skinCannonPath);
            _tTag.text = SaveManager.tagSetting;
        }

        void JoinLobbyAwake()
        {
            bLobbyBrowser = transform.Find("Panel_Main/Panel_Content/Panel_Mid/B_LobbyBrowser").GetComponent<UI_Button>();
            bLobbyBrowser.onClick.AddListener(() => 
            {
                BLobbyBrowserHandler(bLobbyBrowser);
            });
        }
        void BLobbyBrowserHandler(Button target)
        {
            NetworkManager.NetworkStartup(NetworkState.Client);
        }

        void CreateLobbyAwake()
        {
            _bCreateLobby = transform.Find("Panel_Main/Panel_Content/Panel_Right/B_CreateLobby").GetComponent<UI_Button>();
            // The same object carries both the button and the Image, and the Image is tinted to
            // show whether the button is locked.
            _bCreateLobbyImage = transform.Find("Panel_Main/Panel_Content/Panel_Right/B_CreateLobby").GetComponent<Image>();
            _bCreateLobby.Init();
            _bCreateLobby.onClick.AddListener(() =>
            {
                BCreateLobbyHandler(_bCreateLobby);
            });
            _panelDemoWaiting = transform.Find("Panel_Main/Panel_Content/Panel_Right/Panel_Demo/Panel_Waiting").gameObject;
            _panelDemoLocked = transform.Find("Panel_Main/Panel_Content/Panel_Right/Panel_Demo/Panel_Locked").gameObject;
            _tDemoLocked = transform.Find("Panel_Main/Panel_Content/Panel_Right/Panel_Demo/Panel_Locked/T_Message").GetComponent<Text>();
        }
        /// <summary>
        /// Checked again on every enable, so the lock reflects the current time. For example,
        /// _canHostLobby false with _timeRemaining 5 shows "5 HOURS REMAINING", greys the button
        /// and disables it. The waiting panel is hidden in both cases.
        /// </summary>
        void CreateLobbyOnEnable()
        {
            bool _canHostLobby;
            int _timeRemaining;
            NetworkManager.Instance.CanHostLobby(out _canHostLobby, out _timeRemaining);
            if(_canHostLobby)
            {
                _panelDemoWaiting.SetActive(false);
                _panelDemoLocked.SetActive(false);
                _bCreateLobbyImage.color = Color.white;
                _bCreateLobby.SetEnabled(true);
            }
            else
            {
                _panelDemoWaiting.SetActive(false);
                _panelDemoLocked.SetActive(true);
                _tDemoLocked.text = string.Format("{0} HOURS REMAINING", _timeRemaining);
                _bCreateLobbyImage.color = Color.grey;
                _bCreateLobby.SetEnabled(false);
            }
        }
        void BCreateLobbyHandler(Button target)
        {
            NetworkManager.NetworkStartup(NetworkState.Server);
        }
    }
}
