/*
 * Slider button whose options are sprites, shown on a child image named Image; SetSettings also
 * chooses whether the selection wraps round.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // Slider button over images (the online lobby's map picker).
    public class UI_SliderButtonImage : UI_SliderButtonBase
    {
        private Image imageOption;
        private Sprite[] options = new Sprite[0];

        protected override int OptionCount { get { return options.Length; } }

        public override void InitSliderButton()
        {
            imageOption = transform.Find("Image").GetComponent<Image>();
        }

        public void SetSettings(Sprite[] _images, bool _loop)
        {
            // The stored selection is neither re-shown nor checked against the new array's length
            // here.
            options = _images;
            loop = _loop;
        }

        protected override void ShowOption(int _index)
        {
            imageOption.sprite = options[_index];
        }
    }
}
