using UnityEngine;
using UnityEngine.EventSystems;

namespace balmy
{
    // The controller map overlay, over the game options: Back or Nav_Close returns to them, where the selection is put back.
    public class UI_JoystickMap : MonoBehaviour
    {
        private UI_Button bNavClose;

        private void Awake()
        {
            bNavClose = transform.Find("Navigation/Anchor/Nav_Close").GetComponent<UI_Button>();
            bNavClose.onClick.AddListener(() => { NavClose(); });
        }

        // Read in Update, after the menus' FixedUpdate, so that the game options opened here do not take the same Back.
        private void Update()
        {
            if (ControllerManager.playerCurrent.GetButtonDown("Back"))
                NavClose();
        }

        private void NavClose()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            EventSystem.current.SetSelectedGameObject(MenuManager.selectionPreOverlay);
            MenuManager.OverlayStateSwitcher(MenuOverlayState.GameOptions);
        }
    }
}
