/*
 * Abstract base for a picker that steps through a list of options: subclasses supply the option
 * count and how one option is shown, and the base keeps the current index. ChangeSelection works
 * out the neighbouring index and passes it to SetSelection, which stores it, calls ShowOption and,
 * when asked, raises ChangedSelectionEvent. OnSelect and OnDeselect report focus through
 * SelectedEvent with true or false. A subclass must have its options set before any selection is
 * shown, since ShowOption indexes straight into them.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace balmy
{
    // What the three slider buttons share: a selected option index that SliderLeft/SliderRight move
    // (wrapping round when looping, else stopping at the ends), reported through ChangedSelectionEvent.
    public abstract class UI_SliderButtonBase : Selectable, ISliderButton
    {
        public Action<ISliderButton, bool> SelectedEvent;
        public Action<int> ChangedSelectionEvent;

        protected bool loop;
        private int selection;

        protected abstract int OptionCount { get; }

        protected abstract void ShowOption(int _index);

        public abstract void InitSliderButton();

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            if (SelectedEvent != null)
                SelectedEvent(this, true);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            if (SelectedEvent != null)
                SelectedEvent(this, false);
        }

        /// <summary>
        /// There is no range check, so the caller must pass an index from 0 to OptionCount - 1.
        /// Without _raiseChanged the shown option changes and listeners of ChangedSelectionEvent
        /// hear nothing.
        /// </summary>
        public void SetSelection(int _index, bool _raiseChanged = false)
        {
            selection = _index;
            ShowOption(_index);

            if (_raiseChanged && ChangedSelectionEvent != null)
                ChangedSelectionEvent(_index);
        }

        public void ChangeSelection(int _direction)
        {
            if (!IsActive() || !IsInteractable())
                return;

            // With 4 options at index 0 and a direction of -1, looping gives (0 - 1 + 4) % 4 = 3,
            // the last option, while clamping gives 0. Adding OptionCount keeps the dividend
            // non-negative for a step of -1.
            int _index = loop ? (selection + _direction + OptionCount) % OptionCount : Mathf.Clamp(selection + _direction, 0, OptionCount - 1);

            // The event fires only when the index really moves, so pushing against an end with
            // looping off does nothing.
            if (_index != selection)
                SetSelection(_index, true);
        }
    }
}
