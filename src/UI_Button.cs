/*
 * Adds two callbacks to the standard button. SelectedEvent receives true on select and false on
 * deselect, and SubmitEvent runs before the base submit. SetEnabled greys the label and later
 * restores the colour that Init captured.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace balmy
{
    // Menu button that also reports its selection and submission.
    public class UI_Button : Button
    {
        public Action<bool> SelectedEvent;
        public Action SubmitEvent;

        private Text tText;
        private Color textColor;

        /// <summary>
        /// Must run before SetEnabled, which uses tText and the saved textColor.
        /// </summary>
        public void Init()
        {
            tText = transform.Find("Text").GetComponent<Text>();
            textColor = tText.color;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            if (SelectedEvent != null)
                SelectedEvent(true);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            if (SelectedEvent != null)
                SelectedEvent(false);
        }

        // A submit or a click: SubmitEvent first, then the onClick listeners.
        public override void OnSubmit(BaseEventData eventData)
        {
            // SubmitEvent fires only when the button is active and interactable. A disabled button
            // stays silent, but base.OnSubmit still runs.
            if (IsActive() && IsInteractable() && SubmitEvent != null)
                SubmitEvent();

            base.OnSubmit(eventData);
        }

        public void SetEnabled(bool _enabled)
        {
            interactable = _enabled;
            tText.color = _enabled ? textColor : Color.gray;
        }
    }
}
