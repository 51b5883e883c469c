/*
 * QueuePrompt adds to a static queue. When nothing is on screen, it remembers the current
 * selection and shows the first prompt. The instance must have run Awake before any call. ShowNext
 * either loads the next prompt into the panel or, once the queue is empty, hides the panel, clears
 * current and restores the remembered selection. Answer advances before running the callback, so a
 * prompt queued by that callback waits behind any remaining prompts. If none remain, it starts a
 * new run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace balmy
{
    // Modal prompts, shown one at a time in the order they were queued. Each has up to two buttons;
    // clicking one closes the prompt, shows the next and then runs that button's callback.
    public class UI_Modal : MonoBehaviour
    {
        private class Prompt
        {
            public string title, message, leftText, rightText;
            public bool leftEnabled, rightEnabled;
            public Action leftCallback, rightCallback;
        }

        [System.NonSerialized]
        public static UI_Modal instance;

        /// <summary>
        /// Static, so prompts queued from anywhere share one queue, regardless of which instance
        /// displays them.
        /// </summary>
        private static Queue<Prompt> prompts = new Queue<Prompt>();

        private GameObject panel;
        private Text tTitle;
        private Text tMessage;
        private UI_Button bLeft;
        private UI_Button bRight;
        private Text tLeft;
        private Text tRight;

        private Prompt current;
        private GameObject selectionPreModal;

        private void Awake()
        {
            instance = this;

            panel = transform.Find("Panel").gameObject;
            tTitle = transform.Find("Panel/T_Title").GetComponent<Text>();
            tMessage = transform.Find("Panel/T_Message").GetComponent<Text>();
            bLeft = transform.Find("Panel/B_Left").GetComponent<UI_Button>();
            bRight = transform.Find("Panel/B_Right").GetComponent<UI_Button>();
            tLeft = transform.Find("Panel/B_Left/Text").GetComponent<Text>();
            tRight = transform.Find("Panel/B_Right/Text").GetComponent<Text>();

            // The listeners read current when clicked, so they always answer the prompt on screen.
            bLeft.onClick.AddListener(() => { Answer(current.leftCallback); });
            bRight.onClick.AddListener(() => { Answer(current.rightCallback); });
        }

        public static void QueuePrompt(string _title, string _message)
        {
            // One-button form: the left button is hidden and the right reads CONTINUE, with no
            // callback.
            QueuePrompt(_title, _message, false, string.Empty, null, true, "CONTINUE", null);
        }

        public static void QueuePrompt(string _title, string _message, bool _leftEnabled, string _leftText, Action _leftCallback, bool _rightEnabled, string _rightText, Action _rightCallback)
        {
            Prompt _prompt = new Prompt();
            _prompt.title = _title;
            _prompt.message = _message;
            _prompt.leftEnabled = _leftEnabled;
            _prompt.leftText = _leftText;
            _prompt.leftCallback = _leftCallback;
            _prompt.rightEnabled = _rightEnabled;
            _prompt.rightText = _rightText;
            _prompt.rightCallback = _rightCallback;
            prompts.Enqueue(_prompt);

            // A null current means no prompt is on screen. Otherwise the new prompt just waits in
            // the queue.
            if (instance.current == null)
            {
                // Captured only at the start of a run, so chained prompts all return to the
                // selection from before the first one.
                instance.selectionPreModal = EventSystem.current.currentSelectedGameObject;
                instance.ShowNext();
            }
        }

        private void ShowNext()
        {
            if (prompts.Count == 0)
            {
                current = null;
                panel.SetActive(false);
                EventSystem.current.SetSelectedGameObject(selectionPreModal);
                return;
            }

            current = prompts.Dequeue();
            tTitle.text = current.title;
            tMessage.text = current.message;
            tLeft.text = current.leftText;
            tRight.text = current.rightText;
            bLeft.gameObject.SetActive(current.leftEnabled);
            bRight.gameObject.SetActive(current.rightEnabled);
            panel.SetActive(true);

            // The left button is the cautious answer (CANCEL, STAY), so it takes the selection when there is one.
            EventSystem.current.SetSelectedGameObject(current.leftEnabled ? bLeft.gameObject : bRight.gameObject);
        }

        private void Answer(Action _callback)
        {
            // Advancing first means the panel already shows the next prompt, or is hidden, before
            // the callback runs.
            ShowNext();

            if (_callback != null)
                _callback();
        }
    }
}
