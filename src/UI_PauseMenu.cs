/*
 * Runs the in-match pause menu. Awake finds the Resume, Options and Quit Match buttons; Quit Match
 * gets its listener in Awake, while Resume and Options get theirs in Start. Each enable selects
 * Resume one frame later and relabels Quit Match according to NetworkManager's current network
 * state. Selecting any of the three buttons plays the scroll sound, and Quit Match acts
 * differently depending on the network state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace balmy
{
    public class UI_PauseMenu : MonoBehaviour
    {
        private UI_Button bResume;
        private UI_Button bOptions;
        private UI_Button bQuitMatch;
        private Text tQuitMatch;

        void Awake()
        {
            ButtonsAwake();
            QuitAwake();
        }

        void OnEnable()
        {
            StartCoroutine(MakeInitialSelectionRoutine());
            QuitOnEnable();
        }

        void Start()
        {
            ButtonsStart();
        }

        void OnButtonSelected(bool _selected)
        {
            if(_selected) AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
        }

        /// <summary>
        /// Waits one frame before selecting. The selection is cleared first so that Resume is
        /// selected afresh even when it was already the selected object; otherwise
        /// SetSelectedGameObject would ignore the call.
        /// </summary>
        IEnumerator MakeInitialSelectionRoutine()
        {
            yield return null;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(bResume.gameObject);
        }

        void ButtonsAwake()
        {
            bResume = transform.Find("Panel/ButtonContainer/B_Resume").GetComponent<UI_Button>();
            bOptions = transform.Find("Panel/ButtonContainer/B_Options").GetComponent<UI_Button>();
        }
        void ButtonsStart()
        {
            bResume.onClick.AddListener(() => 
            {
                BResumeHandler(bResume);
            });
            bResume.SelectedEvent += OnButtonSelected;

            bOptions.onClick.AddListener(() => 
            {
                BOptionsHandler(bOptions);
            });
            bOptions.SelectedEvent += OnButtonSelected;
        }
        void BResumeHandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            MenuManager.instance.Pause(false, 0);
        }
        void BOptionsHandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
            MenuManager.OverlayStateSwitcher(MenuOverlayState.GameOptions);
        }

        void QuitAwake()
        {
            bQuitMatch = transform.Find("Panel/ButtonContainer/B_QuitMatch").GetComponent<UI_Button>();
            tQuitMatch = transform.Find("Panel/ButtonContainer/B_QuitMatch/Text").GetComponent<Text>();

            bQuitMatch.onClick.AddListener(() => 
            {
                bQuitMatchhandler(bQuitMatch);
            });
            bQuitMatch.SelectedEvent += OnButtonSelected;
        }
        const string quitOnlineClientText = "DISCONNECT";
        /// <summary>
        /// Network states not listed here leave the label as it was.
        /// </summary>
        void QuitOnEnable()
        {
            switch(NetworkManager.NetworkState)
            {
                case NetworkState.Tutorial:
                    tQuitMatch.text = "EXIT TRAINING";
                    break;

                case NetworkState.SinglePlayer:
                    tQuitMatch.text = "RETURN TO LOBBY";
                    break;

                case NetworkState.Server:
                    tQuitMatch.text = "RETURN TO LOBBY";
                    break;

                case NetworkState.Client:
                    tQuitMatch.text = quitOnlineClientText;
                    break;
            }
        }
        /// <summary>
        /// In Tutorial this raises MatchEndEvent, clears the menu and shuts networking down.
        /// SinglePlayer and Server return the game to the Lobby state without shutting down. Client
        /// clears the menu and shuts down. Any other state only plays the sound.
        /// </summary>
        void bQuitMatchhandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);

            switch(NetworkManager.NetworkState)
            {
                case NetworkState.Tutorial:
                    if(EventManager.MatchEndEvent != null) EventManager.MatchEndEvent();
                    MenuManager.AbsStateSwitcher(MenuAbsState.None);
                    NetworkManager.NetworkingShutdown();
                    break;

                case NetworkState.SinglePlayer:
                    MenuManager.AbsStateSwitcher(MenuAbsState.None);
                    GameManager.instance.SetGameState(GameState.Lobby);
                    break;

                case NetworkState.Server:
                    MenuManager.AbsStateSwitcher(MenuAbsState.None);
                    GameManager.instance.SetGameState(GameState.Lobby);
                    break;

                case NetworkState.Client:
                    MenuManager.AbsStateSwitcher(MenuAbsState.None);
                    NetworkManager.NetworkingShutdown();
                    break;
            }
        }
    }
}
