using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;

namespace balmy
{
    // The remap overlay: its UI_RemapButtons are children of it. The button that started a remap is
    // selected again once the remap is done; Back returns to the game options.
    public class UI_ChangeControls : MonoBehaviour
    {
        [System.NonSerialized]
        public static UI_ChangeControls instance;

        [System.NonSerialized]
        public UI_Button lastSelected;

        private void Awake()
        {
            instance = this;
        }

        private void OnEnable()
        {
            ControllerManager.ActionRemappedEvent += OnActionRemapped;

            if (lastSelected == null)
                lastSelected = GetComponentInChildren<UI_Button>();

            EventSystem.current.SetSelectedGameObject(lastSelected.gameObject);
        }

        private void OnDisable()
        {
            ControllerManager.ActionRemappedEvent -= OnActionRemapped;
        }

        // Read in Update, after the menus' FixedUpdate, so that the game options opened here do not take the same Back.
        private void Update()
        {
            if (ControllerManager.playerCurrent.GetButtonDown("Back") && !InputMapper.Default.isRunning)
            {
                AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
                MenuManager.OverlayStateSwitcher(MenuOverlayState.GameOptions);
            }
        }

        private void OnActionRemapped()
        {
            EventSystem.current.SetSelectedGameObject(lastSelected.gameObject);
        }
    }
}
