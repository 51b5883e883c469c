using UnityEngine;

namespace balmy
{
    // The About screen: what it shows is in its layout. Back or Nav_Back returns to the main menu.
    public class UI_About : MonoBehaviour
    {
        private UI_Button bNavBack;

        private void Awake()
        {
            bNavBack = transform.Find("Navigation/Anchor/Nav_Back").GetComponent<UI_Button>();
            bNavBack.onClick.AddListener(() => { NavBack(); });
        }

        private void FixedUpdate()
        {
            if (MenuManager.overlayState == MenuOverlayState.None && ControllerManager.rewiredPlayers[0].GetButtonDown("Back"))
                NavBack();
        }

        private void NavBack()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            MenuManager.AbsStateSwitcher(MenuAbsState.MainMenu);
        }
    }
}
