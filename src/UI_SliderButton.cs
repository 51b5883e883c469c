/*
 * Provides the base slider's options and display. OptionCount comes from the options array, and
 * ShowOption writes the chosen string into the label. InitSliderButton must run before ShowOption
 * or SetEnabled, both of which use the label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // Slider button over text options.
    public class UI_SliderButton : UI_SliderButtonBase
    {
        private Text tOption;
        private Color textColor;
        /// <summary>
        /// Empty by default, so OptionCount is zero until SetSettings supplies options.
        /// </summary>
        private string[] options = new string[0];

        protected override int OptionCount { get { return options.Length; } }

        public override void InitSliderButton()
        {
            tOption = transform.Find("Text").GetComponent<Text>();
            textColor = tOption.color;
        }

        public void SetSettings(string[] _options, bool _loop = false)
        {
            options = _options;
            // loop is a base-class field; looping is off unless a caller asks for it.
            loop = _loop;
        }

        protected override void ShowOption(int _index)
        {
            tOption.text = options[_index];
        }

        // A disabled slider keeps showing its option, greyed, and ignores left/right.
        public void SetEnabled(bool _enabled)
        {
            enabled = _enabled;
            // Greys the label and later restores the colour saved in InitSliderButton.
            tOption.color = _enabled ? textColor : Color.gray;
        }
    }
}
