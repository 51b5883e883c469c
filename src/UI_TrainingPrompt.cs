/*
 * Shows a modal prompt with a title, a message and one Continue button. OpenPrompt fills the
 * texts, shows the container, switches controller input to the menu category and selects Continue
 * one frame later. ClosePrompt hides the container, optionally switches input back to the player
 * category, and raises TrainingPromptClosedEvent. Pressing Continue closes with that switch back,
 * while a round ending closes an open prompt without it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace balmy
{
    public class UI_TrainingPrompt : MonoBehaviour
    {
        public static UI_TrainingPrompt instance;

        public delegate void TrainingPromptDelegate();
        /// <summary>
        /// Raised on every close, including the one forced by round end.
        /// </summary>
        public static TrainingPromptDelegate TrainingPromptClosedEvent;

        private UI_Button bContinue;
        [System.NonSerialized]
        public static bool isOpen = false;

        private GameObject container;
        private Text tTitle;
        private Text tMessage;

        private void Awake()
        {
            instance = this;

            NavigationAwake();
            OpenAwake();
        }

        private void Start()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        private void OnRoundEnd()
        {
            if (isOpen)
            {
                ClosePrompt(false);
            }
        }

        private void NavigationAwake()
        {
            bContinue = transform.Find("Container/Prompt/Buttons/B_Continue").GetComponent<UI_Button>();

            // The anonymous delegate passes the cached button to the handler on each click.
            bContinue.onClick.AddListener(delegate { BContinueHandler(bContinue); });
        }

        private void BContinueHandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
            ClosePrompt(true);
        }

        /// <summary>
        /// Clearing the selection first makes the later selection a real change, so Continue gets
        /// selected even if it was already the selected object.
        /// </summary>
        private IEnumerator MakeInitialSelectionRoutine()
        {
            // Wait a frame until all possibly other things selectable things are closed, if there are any
            yield return null;
            // Clear selected object
            EventSystem.current.SetSelectedGameObject(null);

            // Make a new initial selection
            EventSystem.current.SetSelectedGameObject(bContinue.gameObject);
        }

        private void OpenAwake()
        {
            container = transform.Find("Container").gameObject;

            tTitle = transform.Find("Container/Prompt/Title/T_Title").GetComponent<Text>();
            tMessage = transform.Find("Container/Prompt/T_Message").GetComponent<Text>();
        }

        public void OpenPrompt(string _title, string _message)
        {
            isOpen = true;
            container.SetActive(true);
            ControllerManager.SetControllerCategory(ControllerCategory.Menu);

            tTitle.text = _title;
            tMessage.text = _message;

            // The texts are already set here; the coroutine delays only the button selection.
            StartCoroutine(MakeInitialSelectionRoutine());
        }

        public void ClosePrompt(bool _switchToPlayerMap)
        {
            isOpen = false;
            container.SetActive(false);

            if(_switchToPlayerMap)
            {
                ControllerManager.SetControllerCategory(ControllerCategory.Player);
            }
                
            if (TrainingPromptClosedEvent != null)
            {
                TrainingPromptClosedEvent();
            }
        }
    }
}
