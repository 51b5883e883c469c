/*
 * Drives one shared on-screen keyboard: Awake publishes the component through the static instance
 * and finds its panel and two labels. OpenKeyboard takes the caller's id, starting text and limits
 * and puts the cursor on the first key, and Update then polls that local player's Rewired input
 * every frame while isOpen is set. Each change of text or cursor redraws both labels from scratch
 * through UpdateView. Closing hides the panel and, except for a cancel that is not to be reported,
 * hands the caller's id back with the text through VirtualKeyboardSubmitEvent, so one listener can
 * tell several callers apart.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // On-screen keyboard over a fixed grid of characters, worked by one player's menu input:
    // UIHorizontal/UIVertical move over the grid, Select types the key, Back deletes the last character
    // (or cancels when there is none), StartMenu accepts the text when it is not empty.
    public class UI_VirtualKeyboard : MonoBehaviour
    {
        [System.NonSerialized]
        public static UI_VirtualKeyboard instance;

        [System.NonSerialized]
        public static bool isOpen;

        // (id, submitted, text)
        public Action<int, bool, string> VirtualKeyboardSubmitEvent;

        /// <summary>
        /// Every row is as long as row 0, which the column wrapping in Update relies on; the last
        /// key is a space, drawn as an underscore.
        /// </summary>
        private static readonly string[] keys = new string[]
        {
            "ABCDEFGHIJ",
            "KLMNOPQRST",
            "UVWXYZ0123",
            "456789'-. "
        };

        private GameObject panel;
        private Text tText;
        private Text tKeys;

        private int id;
        private string text;
        private string placeholder;
        private int maxLength;
        private bool isPassword;
        private bool reportCancel;
        private int playerLocalId;
        private int openedFrame;

        private int row;
        private int column;
        private bool inputHorizontal;
        private bool inputVertical;

        private void Awake()
        {
            instance = this;

            panel = transform.Find("Panel").gameObject;
            tText = transform.Find("Panel/T_Text").GetComponent<Text>();
            tKeys = transform.Find("Panel/T_Keys").GetComponent<Text>();
        }

        // _placeholder shows while the text is empty; with _reportCancel a cancel is reported as (id, false, text).
        public void OpenKeyboard(int _id, string _text, string _placeholder, int _maxLength, bool _isPassword, bool _reportCancel, int _playerLocalId)
        {
            id = _id;
            text = _text;
            placeholder = _placeholder;
            maxLength = _maxLength;
            isPassword = _isPassword;
            reportCancel = _reportCancel;
            playerLocalId = _playerLocalId;
            openedFrame = Time.frameCount;
            row = 0;
            column = 0;

            isOpen = true;
            panel.SetActive(true);
            UpdateView();
        }

        // Input is read in Update, after the menus' FixedUpdate, so the press that opens or closes
        // the keyboard never reaches a menu as well; the opening frame itself is skipped.
        private void Update()
        {
            if (!isOpen || Time.frameCount == openedFrame)
                return;

            Rewired.Player _player = ControllerManager.rewiredPlayers[playerLocalId];

            float _horizontal = _player.GetAxis("UIHorizontal");
            // This is edge-triggered with hysteresis: a move needs the axis past 0.2, and the next
            // move needs it back under 0.05 first, so a held stick moves just one key. For
            // example, a left push at column 0 gives (0 - 1 + 10) % 10 = 9, the last column.
            if (Mathf.Abs(_horizontal) > 0.2f && !inputHorizontal)
            {
                inputHorizontal = true;
                column = (column + (_horizontal > 0f ? 1 : -1) + keys[0].Length) % keys[0].Length;
                UpdateView();
            }
            else if (Mathf.Abs(_horizontal) < 0.05f)
            {
                inputHorizontal = false;
            }

            float _vertical = _player.GetAxis("UIVertical");
            if (Mathf.Abs(_vertical) > 0.2f && !inputVertical)
            {
                inputVertical = true;
                // A positive vertical axis moves up, so the row goes down by one; rows wrap too,
                // so up from row 0 gives (0 - 1 + 4) % 4 = 3.
                row = (row + (_vertical > 0f ? -1 : 1) + keys.Length) % keys.Length;
                UpdateView();
            }
            else if (Mathf.Abs(_vertical) < 0.05f)
            {
                inputVertical = false;
            }

            // Typing stops silently at maxLength; the key under the cursor is appended as it is,
            // so the space key adds a real space.
            if (_player.GetButtonDown("Select") && text.Length < maxLength)
            {
                text += keys[row][column];
                UpdateView();
            }

            // Back and StartMenu cannot both act in one frame, and Back wins; StartMenu on empty
            // text is ignored, so an empty string is never submitted.
            if (_player.GetButtonDown("Back"))
            {
                if (text.Length > 0)
                {
                    text = text.Substring(0, text.Length - 1);
                    UpdateView();
                }
                else
                {
                    CloseKeyboard(false);
                }
            }
            else if (_player.GetButtonDown("StartMenu") && text.Length > 0)
            {
                CloseKeyboard(true);
            }
        }

        private void CloseKeyboard(bool _submitted)
        {
            isOpen = false;
            panel.SetActive(false);

            // A cancel without reportCancel closes with no event at all; otherwise the handler is
            // invoked directly, so a listener must be subscribed before the keyboard is opened.
            if (_submitted || reportCancel)
                VirtualKeyboardSubmitEvent(id, _submitted, text);
        }

        private void UpdateView()
        {
            // The password mask shows one asterisk per character, and the placeholder is shown
            // unmasked.
            if (text.Length == 0)
                tText.text = placeholder;
            else
                tText.text = isPassword ? new string('*', text.Length) : text;

            string _keys = string.Empty;
            for (int r = 0; r < keys.Length; r++)
            {
                for (int c = 0; c < keys[r].Length; c++)
                {
                    string _key = keys[r][c] == ' ' ? "_" : keys[r][c].ToString();
                    // The key under the cursor is bracketed and every other key is padded with
                    // spaces, so each key takes three characters whether it is selected or not.
                    _keys += (r == row && c == column) ? "[" + _key + "]" : " " + _key + " ";
                }
                _keys += "\n";
            }
            tKeys.text = _keys;
        }
    }
}
