/*
 * Finds the child "Image_Glyph" image on wake and keeps a serialized action name, with a handler
 * for controller changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class UI_GlyphButton : MonoBehaviour
    {
        private Image imageGlyph;
        [SerializeField]
        private string action;

        private void Awake()
        {
            // get references
            imageGlyph = transform.Find("Image_Glyph").GetComponent<Image>();
        }

        public void OnControllerChanged()
        {
            
        }
    }
}
