/*
 * Shows a modal tutorial prompt built from a fixed table of ten entries, each with a title, a
 * message and a video resource path. OpenPrompt takes an index into that table, fills the texts,
 * loads the clip into the VideoPlayer and starts it, switches controller input to the menu
 * category, and selects Continue one frame later. ClosePrompt hides the container, optionally
 * returns input to the player category, and raises TutorialVideoPromptClosedEvent. Pressing
 * Continue closes with that switch, while a round ending closes an open prompt without it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Video;

namespace balmy
{
    public class UI_TutorialVideoPrompt : MonoBehaviour
    {
        public static UI_TutorialVideoPrompt instance;

        public delegate void TutorialPromptDelegate();
        /// <summary>
        /// Raised on every close, so listeners cannot tell a Continue close from a round-end close.
        /// </summary>
        public static TutorialPromptDelegate TutorialVideoPromptClosedEvent;

        private UI_Button bContinue;
        [System.NonSerialized]
        public static bool isOpen = false;

        private GameObject container;
        private Text tTitle;
        private Text tMessage;
        /// <summary>
        /// Found on the RI_Video child; this class only sets its clip and starts playback.
        /// </summary>
        private VideoPlayer videoPlayer;

        /// <summary>
        /// Listing of all possible tutorial texts
        /// </summary>
        private struct TutorialInfo
        {
            public string title;
            public string message;
            public string videoPath;
        }

        /// <summary>
        /// OpenPrompt indexes this array directly, so order is the public id: id 0 is "Health" and
        /// id 9 is "Special Items". Appending new entries keeps existing ids stable, and an id
        /// outside 0 to 9 throws an index exception.
        /// </summary>
        private TutorialInfo[] tutorialInfo = new TutorialInfo[] {
            new TutorialInfo { title = "Health", message = "Your health is the green bar located above the character.", videoPath = "videos/Vid_Tut01_Health" },
            new TutorialInfo { title = "Current Bomb", message = "The middle icon is the current Bomb type equipped. The number beside it is the amount you currently have. Default bombs regenerate, all other bombs do not.",videoPath = "videos/Vid_Tut02_CurrentBom" },
            new TutorialInfo { title = "Jump", message = "Press Gamepad A/Keyboard Space to jump. Jumping near a wall will cause you to walljump.",videoPath = "videos/Vid_Tut03_Jump" },
            new TutorialInfo { title = "Swing", message = "While in the air, hitting Gamepad A/Keyboard Space again will send out your grapple. If it connects, you swing!",videoPath = "videos/Vid_Tut04_Swing" },
            new TutorialInfo { title = "Roll", message = "Hit Gamepad RB/Keyboard Left Shift to roll in the direction you’re moving.",videoPath = "videos/Vid_Tut05_Roll" },
            new TutorialInfo { title = "Shooting / Charging", message = "To shoot a bomb, hold Gamepad X/LMB, aim with Left Joystick/Mouse, and then release. The longer you hold, the further it will go.",videoPath = "videos/Vid_Tut06_Shoot" },
            new TutorialInfo { title = "BlastJump", message = "To blast jump, hold Gamepad X/LMB to charge, aim downward, then hit Gamepad RT/RMB to launch yourself in the air. There is a short cool down before you can use your cannon again.", videoPath = "videos/Vid_Tut07_BlastJump" },
            new TutorialInfo { title = "Different Bombs", message = "When you pick up a new bomb type, you can cycle through your bomb types with Gamepad LT/Keyboard R.",videoPath = "videos/Vid_Tut08_CycleItems" },
            new TutorialInfo { title = "Quick Swap", message = "To quickly swap back to your default bombs, press Gamepad B/Keyboard Q. This is useful when you have a lot of different bomb types.",videoPath = "videos/Vid_Tut09_QuickSwap" },
            new TutorialInfo { title = "Special Items", message = "The icon to the right is your special item slot. Use Gamepad Y/Keyboard E to consume the currently equipped item.",videoPath = "videos/Vid_Tut10_SpecialItem" }
        };

        private void Awake()
        {
            instance = this;

            NavigationAwake();
            OpenAwake();
        }

        private void Start()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        /// <summary>
        /// Passes false so the controller category is left unchanged when the round ends.
        /// </summary>
        private void OnRoundEnd()
        {
            if (isOpen)
            {
                ClosePrompt(false);
            }
        }

        private void NavigationAwake()
        {
            bContinue = transform.Find("Container/Prompt/Buttons/B_Continue").GetComponent<UI_Button>();

            // Handlers are added once in Awake, so each click runs BContinueHandler a single time.
            bContinue.onClick.AddListener(delegate { BContinueHandler(bContinue); });
        }

        private void BContinueHandler(Button target)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
            ClosePrompt(true);
        }

        /// <summary>
        /// Clearing the selection first makes the next call a real change, so Continue gets
        /// selected even if it was already selected.
        /// </summary>
        private IEnumerator MakeInitialSelectionRoutine()
        {
            // Wait a frame until all possibly other things selectable things are closed, if there are any
            yield return null;

            // Clear selected object
            EventSystem.current.SetSelectedGameObject(null);

            // Make a new initial selection
            EventSystem.current.SetSelectedGameObject(bContinue.gameObject);
        }

        private void OpenAwake()
        {
            container = transform.Find("Container").gameObject;

            tTitle = transform.Find("Container/Prompt/Title/T_Title").GetComponent<Text>();
            tMessage = transform.Find("Container/Prompt/T_Message").GetComponent<Text>();
            // Like the other lookups, this depends on the exact child path under Container/Prompt.
            videoPlayer = transform.Find("Container/Prompt/RI_Video").GetComponent<VideoPlayer>();
        }

        public void OpenPrompt(int _tutorialId)
        {
            isOpen = true;
            container.SetActive(true);
            ControllerManager.SetControllerCategory(ControllerCategory.Menu);

            tTitle.text = tutorialInfo[_tutorialId].title;
            tMessage.text = tutorialInfo[_tutorialId].message;
            // The `as` cast gives null when no VideoClip exists at the path. The file numbers run
            // one above the id, so id 2 loads "videos/Vid_Tut03_Jump".
            videoPlayer.clip = Resources.Load(tutorialInfo[_tutorialId].videoPath) as VideoClip;
            // Playback starts again from the newly assigned clip on every open.
            videoPlayer.Play();

            // The one-frame wait inside the coroutine lets other menus finish closing before
            // Continue takes the selection.
            StartCoroutine(MakeInitialSelectionRoutine());
        }

        public void ClosePrompt(bool _switchToPlayerMap)
        {
            isOpen = false;
            container.SetActive(false);

            if(_switchToPlayerMap)
            {
                ControllerManager.SetControllerCategory(ControllerCategory.Player);
            }
                
            // A delegate field with no subscribers is null, so invoking it without this check
            // would throw.
            if (TutorialVideoPromptClosedEvent != null)
            {
                TutorialVideoPromptClosedEvent();
            }
        }
    }
}
