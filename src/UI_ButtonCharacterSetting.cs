/*
 * Labels a list button and greys it while it is locked. VirtualSelect and VirtualSubmit raise its
 * events directly with the index given to Init, bypassing the EventSystem.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // List button of the lobby widgets and the profile: the widget selects and submits it virtually, per player.
    public class UI_ButtonCharacterSetting : Button
    {
        [System.NonSerialized]
        public bool unlocked;

        public Action<int, bool, bool> SelectedEvent;
        public Action<UI_ButtonCharacterSetting, int> SubmitEvent;

        private int index;
        private Text tText;

        public void Init(int _index, string _name, bool _unlocked)
        {
            tText = transform.Find("Text").GetComponent<Text>();

            index = _index;
            unlocked = _unlocked;

            tText.text = _name;
            // Only the text colour shows the lock. The button stays interactable, and callers read
            // the unlocked field.
            tText.color = _unlocked ? Color.white : Color.gray;
        }

        public void UpdateText(string _title, string _value)
        {
            // Replaces the name set by Init; the title and value are joined with no separator.
            tText.text = _title + _value;
        }

        public void UpdateSprite(Sprite _sprite)
        {
            image.sprite = _sprite;
        }

        public void VirtualSelect()
        {
            // SelectedEvent and SubmitEvent must be assigned before the virtual calls, because
            // neither is null-checked.
            SelectedEvent(index, true, false);
        }

        public void VirtualSubmit()
        {
            SubmitEvent(this, index);
        }
    }
}
