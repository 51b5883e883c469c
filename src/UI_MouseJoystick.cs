/*
 * Awake subscribes to colour changes, applies the current colour setting at once, then hides both
 * images; OnDestroy unsubscribes. Callers show the images, place the tether, then move the stick
 * toward the mouse. mouseJoystickActive mirrors whether the images are shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // The on-screen stick of the tether mouse aim: the tether where the fire button went down,
    // the stick towards the mouse, at most joystickRadius pixels from the tether.
    public class UI_MouseJoystick : MonoBehaviour
    {
        [System.NonSerialized]
        public static UI_MouseJoystick instance;

        [System.NonSerialized]
        public bool mouseJoystickActive;

        private const float joystickRadius = 60f;

        private Image imageTether;
        private Image imageJoystick;

        private void Awake()
        {
            instance = this;

            imageTether = transform.Find("Image_Tether").GetComponent<Image>();
            imageJoystick = transform.Find("Image_Joystick").GetComponent<Image>();

            EventManager.MouseJoystickColorChangedEvent += OnMouseJoystickColorChanged;
            // Applies the stored setting immediately, so the images match it before any change
            // event arrives.
            OnMouseJoystickColorChanged(SettingsManager.mouseJoystickColorSettings[SettingsManager.mouseJoystickColorSetting]);

            SetJoystickEnabled(false);
        }

        private void OnDestroy()
        {
            EventManager.MouseJoystickColorChangedEvent -= OnMouseJoystickColorChanged;
        }

        public void SetJoystickEnabled(bool _enabled)
        {
            mouseJoystickActive = _enabled;
            imageTether.gameObject.SetActive(_enabled);
            imageJoystick.gameObject.SetActive(_enabled);
        }

        public void SetTetherPosition(Vector3 _screenPosition)
        {
            imageTether.transform.position = _screenPosition;
        }

        public void SetJoystickPosition(Vector3 _screenPosition)
        {
            // Measures from the tether's current position, so SetTetherPosition has to be called
            // first.
            Vector3 _offset = _screenPosition - imageTether.transform.position;

            // Clamps the offset to the radius. With the tether at (100,100), a mouse at (200,100)
            // gives an offset of 100, so the stick sits at (160,100). A mouse at (130,140) gives
            // 50, so the stick follows it exactly.
            if (_offset.magnitude > joystickRadius)
                _offset = _offset.normalized * joystickRadius;

            imageJoystick.transform.position = imageTether.transform.position + _offset;
        }

        private void OnMouseJoystickColorChanged(Color _color)
        {
            imageTether.color = _color;
            imageJoystick.color = _color;
        }
    }
}
