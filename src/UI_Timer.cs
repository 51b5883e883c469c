/*
 * Shows the round countdown. Awake stores a static instance and subscribes to round start and
 * round end. On round start it listens for changes to the game state's timeLeft value and opens
 * the panel when a time limit is set; on round end it stops listening and closes the panel. Each
 * timeLeft change recolors the panel, starts the alarm once when 30 seconds or less remain, and
 * rewrites the text as minutes and seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class UI_Timer : MonoBehaviour
    {
        [System.NonSerialized]
        public static UI_Timer instance;
        private GameObject timerPanel;
        private Image timerPanelImage;
        private Text timerText;
        private Animator timerAnimator;
        private GameObject alarm;

        [SerializeField] private Color timerPanelColorNormal;
        [SerializeField] private Color timerPanelColorWarning;

        private void Awake()
        {
            instance = this;
            timerPanel = transform.Find("Panel_Timer").gameObject;
            timerPanelImage = transform.Find("Panel_Timer").GetComponent<Image>();
            timerText = transform.Find("Panel_Timer/Text_Timer").GetComponent<Text>();
            timerAnimator = timerPanel.GetComponent<Animator>();
            alarm = transform.Find("Alarm").gameObject;
            EventManager.RoundStartEvent += OnRoundStartEvent;
            EventManager.RoundEndEvent += OnRoundEndEvent;
        }

        /// <summary>
        /// Unlike the round-end path, this closes the panel and silences the alarm without checking
        /// the time limit.
        /// </summary>
        public void Decommission()
        {
            timerAnimator.SetTrigger("close");
            alarm.SetActive(false);
        }

        /// <summary>
        /// Either just prepared for a new match (first), or a new match has started
        /// </summary>
        private void OnRoundStartEvent()
        {
            GameManager.instance.state.AddCallback("timeLeft", OnTimeLeftChanged);
            if (GameManager.instance.state.timeLimit != 0)
            {
                timerPanel.SetActive(true);
                timerAnimator.SetTrigger("open");
            }
            
        }

        /// <summary>
        /// Match ended, close this thing
        /// </summary>
        private void OnRoundEndEvent()
        {
            GameManager.instance.state.RemoveCallback("timeLeft", OnTimeLeftChanged);

            if (GameManager.instance.state.timeLimit != 0)
            {
                timerAnimator.SetTrigger("close");
                alarm.SetActive(false);
            }
        }

        /// <summary>
        /// Whenever gameManager updates the timeLeft property, we'll need to update the UI
        /// </summary>
        private void OnTimeLeftChanged()
        {
            float time = GameManager.instance.state.timeLeft;

            // Exactly 30 seconds already counts as the warning period.
            if (time > 30)
            {
                timerPanelImage.color = timerPanelColorNormal;
            }
            else
            {
                // For the last 30 seconds of the round, change color to red, and play alarm sound
                timerPanelImage.color = timerPanelColorWarning;
                // The alarm object doubles as a flag, so later ticks skip the sound once it is
                // active; round end or Decommission turns it off again.
                if (!alarm.activeInHierarchy)
                {
                    alarm.SetActive(true);
                    AudioManager.instance.PlaySFX("sfx/UI_30SecondsLeft", gameObject);
                }
            }

            // For 75.4 seconds, minutes is 1 and seconds is floor(15.4) = 15, shown as "1:15"; 9.7
            // seconds shows as "0:09".
            int minutes = Mathf.FloorToInt(time / 60F);
            int seconds = Mathf.FloorToInt(time - minutes * 60);
            timerText.text = string.Format("{0:0}:{1:00}", minutes, seconds);
        }
    }
}
