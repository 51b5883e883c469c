/*
 * Runs a global overlay menu with three states (Hidden, Closed, Open), driven by the first Rewired
 * player's input, its own buttons, and match and login events. Awake caches child objects by path
 * and subscribes to EventManager, and Start then attaches button listeners to those cached
 * references. Toggle requests go through a coroutine that waits one frame and does nothing while
 * the virtual keyboard is open. Every change goes through StateSwitcher, which runs the old
 * state's exit and then the new state's entry. Entering Open stores the current EventSystem
 * selection in MenuManager, and leaving Open can restore it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Rewired;

namespace balmy
{
    public class UI_GlobalMenu : MonoBehaviour
    {
        /// <summary>
        /// Hidden deactivates both background and menu, Closed keeps the menu active but hides the
        /// background, and Open shows the background and fires the Open trigger.
        /// </summary>
        public enum GlobalMenuState
        {
            Hidden,
            Closed,
            Open
        }

        /// <summary>
        /// Assigned in Awake, so it holds whichever instance woke last.
        /// </summary>
        [System.NonSerialized]
        public static UI_GlobalMenu instance;

        private Animator anim;
        private RectTransform menuRectTransform;
        private GameObject background;
        private UI_Button bBackground;
        private GameObject menu;
        private UI_Button bMoniker;
        private Image imageProfile;
        private UI_Button bGameOptions;
        private UI_Button bProfile;
        private UI_Button BQuit;
        [SerializeField]
        private Sprite profileLoggedOut;
        [SerializeField]
        private Sprite profileLoggedIn;
        /// <summary>
        /// Set true only when entering Open, and false when entering Closed or Hidden; the Back
        /// input reads it.
        /// </summary>
        [System.NonSerialized]
        public static bool isOpen;

        /// <summary>
        /// The initial Closed value never runs CloseEnter, so the starting look comes from the
        /// scene and animator defaults.
        /// </summary>
        private GlobalMenuState state = GlobalMenuState.Closed;

        private void Awake()
        {
            instance = this;
            GlobalMenuAwake();
            EventsAwake();
        }

        private void Start()
        {
            GlobalMenuStart();
        }

        private void FixedUpdate()
        {
            InputFixedUpdate();
        }

        private void InputFixedUpdate()
        {
            // test for the global menu button
            if (ControllerManager.rewiredPlayers[0].GetButtonDown("GlobalMenu"))
            {
                StartStateToggleRoutine();
            }

            // Back only toggles while the menu is open, so from Closed it never opens the menu.
            if (ControllerManager.rewiredPlayers[0].GetButtonDown("Back") && isOpen)
            {
                StartStateToggleRoutine();
            }
        }

        /// <summary>
        /// Attached to the three menu buttons' SelectedEvent; the scroll sound plays on selection
        /// only, not on deselection.
        /// </summary>
        public void OnButtonSelected(bool _selected)
        {
            if (_selected)
            {
                AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
            }
        }

        /// <summary>
        /// Started one frame after the toggle into Open, then waits another frame before focusing
        /// the game options button.
        /// </summary>
        private IEnumerator MakeInitialSelectionRoutine()
        {
            // wait another frame
            yield return null;

            // clear EventSystem first, otherwise new selection won't register
            EventSystem.current.SetSelectedGameObject(null);

            // make the selection
            EventSystem.current.SetSelectedGameObject(bGameOptions.gameObject);
        }

        /// <summary>
        /// Each path must exist under this object, or the chained GetComponent call fails; "Menu"
        /// is looked up twice for its RectTransform and its GameObject.
        /// </summary>
        private void GlobalMenuAwake()
        {
            // get references
            anim = GetComponent<Animator>();
            menuRectTransform = transform.Find("Menu").GetComponent<RectTransform>();
            background = transform.Find("Background").gameObject;
            bBackground = background.GetComponent<UI_Button>();
            menu = transform.Find("Menu").gameObject;
            bMoniker = transform.Find("Menu/Moniker/B_Moniker").GetComponent<UI_Button>();
            imageProfile = transform.Find("Menu/Moniker/Image_Profile").GetComponent<Image>();
            bGameOptions = transform.Find("Menu/ButtonContainer/B_GameOptions").GetComponent<UI_Button>();
            bProfile = transform.Find("Menu/ButtonContainer/B_Profile").GetComponent<UI_Button>();
            BQuit = transform.Find("Menu/ButtonContainer/B_Quit").GetComponent<UI_Button>();
        }

        /// <summary>
        /// Runs in Start, after Awake has filled the references; clicks on the background and on
        /// the moniker both toggle, and only the three menu buttons play select sounds.
        /// </summary>
        private void GlobalMenuStart()
        {
            // setup Button handlers
            bBackground.onClick.AddListener(delegate { BMonikerHandler(bBackground); });
            bMoniker.onClick.AddListener(delegate { BMonikerHandler(bMoniker); });
            bGameOptions.onClick.AddListener(delegate { BGameOptionsHandler(bGameOptions); });
            bGameOptions.SelectedEvent += OnButtonSelected;
            bProfile.onClick.AddListener(delegate { BProfileHandler(bProfile); });
            bProfile.SelectedEvent += OnButtonSelected;
            BQuit.onClick.AddListener(delegate { BQuitHandler(BQuit); });
            BQuit.SelectedEvent += OnButtonSelected;
        }

        private void BMonikerHandler(Button target)
        {
            StartStateToggleRoutine();
        }

        /// <summary>
        /// Passing false means leaving Open does not restore the pre-overlay selection.
        /// </summary>
        private void BGameOptionsHandler(Button target)
        {
            MenuManager.OverlayStateSwitcher(MenuOverlayState.GameOptions);
            StateSwitcher(GlobalMenuState.Closed, false);
        }

        private void BProfileHandler(Button target)
        {
            MenuManager.OverlayStateSwitcher(MenuOverlayState.ProfileOptions);
            StateSwitcher(GlobalMenuState.Closed, false);
        }

        private void BQuitHandler(Button target)
        {
            Application.Quit();
        }

        private void StartStateToggleRoutine()
        {
            StartCoroutine(ToggleStateRoutine());
        }

        /// <summary>
        /// Hidden has no case here, so toggles do nothing while hidden. From Closed it switches to
        /// Open with selection return enabled, and from Open back to Closed, which restores the
        /// saved selection.
        /// </summary>
        private IEnumerator ToggleStateRoutine()
        {
            // wait a frame
            yield return null;

            // check if handling input is allowed
            if (!UI_VirtualKeyboard.isOpen)
            {
                // switch state
                switch (state)
                {
                    case GlobalMenuState.Open:
                        StateSwitcher(GlobalMenuState.Closed, true);
                        break;
                    case GlobalMenuState.Closed:
                        StateSwitcher(GlobalMenuState.Open, true);
                        break;
                }

                // start initial selection routine
                if (state == GlobalMenuState.Open)
                    StartCoroutine(MakeInitialSelectionRoutine());
            }
        }

        /// <summary>
        /// Subscribed in Awake, so events raised before Start are still handled.
        /// </summary>
        private void EventsAwake()
        {
            EventManager.MatchStartEvent += OnMatchStart;
            EventManager.MatchEndEvent += OnMatchEnd;
            EventManager.PlayerLoggedInEvent += OnPlayerLoggedIn;
            EventManager.PlayerLoggedOutEvent += OnPlayerLoggedOut;
        }

        /// <summary>
        /// Passing false means hiding from Open does not restore the saved selection.
        /// </summary>
        private void OnMatchStart()
        {
            StateSwitcher(GlobalMenuState.Hidden, false);
        }
        
        /// <summary>
        /// Coming from Hidden, HiddenExit reactivates the menu before CloseEnter hides the
        /// background.
        /// </summary>
        private void OnMatchEnd()
        {
            StateSwitcher(GlobalMenuState.Closed, false);
        }
        
        private void OnPlayerLoggedIn()
        {
            imageProfile.sprite = profileLoggedIn;
        }
        
        private void OnPlayerLoggedOut()
        {
            imageProfile.sprite = profileLoggedOut;
        }

        /// <summary>
        /// Exit uses the old state before the field is overwritten. Switching to the same state
        /// runs exit and enter again, so Closed to Closed fires the Close trigger again.
        /// _returnSelection only matters when leaving Open.
        /// </summary>
        public void StateSwitcher(GlobalMenuState _state, bool _returnSelection)
        {
            StateExit(state, _returnSelection);

            state = _state;

            StateEnter(state);
        }

        private void StateExit(GlobalMenuState _state, bool _returnSelection)
        {
            switch (_state)
            {
                case GlobalMenuState.Hidden:
                    HiddenExit();
                    break;
                case GlobalMenuState.Closed:
                    CloseExit();
                    break;
                case GlobalMenuState.Open:
                    OpenExit(_returnSelection);
                    break;
            }
        }

        private void StateEnter(GlobalMenuState _state)
        {
            switch (_state)
            {
                case GlobalMenuState.Hidden:
                    HiddenEnter();
                    break;
                case GlobalMenuState.Closed:
                    CloseEnter();
                    break;
                case GlobalMenuState.Open:
                    OpenEnter();
                    break;
            }
        }

        /// <summary>
        /// Also fires Close, so the animator sits in its closed pose once the menu is shown again.
        /// </summary>
        private void HiddenEnter()
        {
            isOpen = false;
            background.SetActive(false);
            menu.SetActive(false);
            // set animation parameters
            anim.SetTrigger("Close");
        }

        /// <summary>
        /// Only the menu comes back; the background stays inactive until OpenEnter.
        /// </summary>
        private void HiddenExit()
        {
            // show UI
            menu.SetActive(true);
        }

        /// <summary>
        /// Captures the selection before MakeInitialSelectionRoutine replaces it a frame later, so
        /// OpenExit can return focus there.
        /// </summary>
        private void OpenEnter()
        {
            MenuManager.selectionPreOverlay = EventSystem.current.currentSelectedGameObject;
            isOpen = true;
            // show background
            background.SetActive(true);
            // set animation parameters
            anim.SetTrigger("Open");
        }

        private void OpenExit(bool _returnSelection)
        {
            if (_returnSelection)
            {
                MenuManager.ReturnToPreOverlaySelection();
            }
        }

        /// <summary>
        /// Only the background is hidden; the menu object stays active, and its closed appearance
        /// comes from the animator.
        /// </summary>
        private void CloseEnter()
        {
            isOpen = false;
            // hide background
            background.SetActive(false);
            // set animation parameters
            anim.SetTrigger("Close");
        }

        /// <summary>
        /// Leaving Closed needs no work, because OpenEnter and HiddenEnter set everything they
        /// need.
        /// </summary>
        private void CloseExit()
        {
            
        }
    }
}
