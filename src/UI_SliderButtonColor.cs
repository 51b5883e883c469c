/*
 * Slider button whose options are colours, each tinting a child image named Image_Color; it never
 * sets loop, so its selection stops at both ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // Slider button over colours, shown as a swatch.
    public class UI_SliderButtonColor : UI_SliderButtonBase
    {
        private Image imageColor;
        private Color[] options = new Color[0];

        protected override int OptionCount { get { return options.Length; } }

        public override void InitSliderButton()
        {
            // This must run before any selection is shown, because ShowOption writes through this
            // image.
            imageColor = transform.Find("Image_Color").GetComponent<Image>();
        }

        public void SetSettings(Color[] _options)
        {
            options = _options;
        }

        protected override void ShowOption(int _index)
        {
            imageColor.color = options[_index];
        }
    }
}
