/*
 * Shows a tutorial welcome prompt once, on the first round start after this object wakes; it
 * subscribes in Awake and unsubscribes on destroy.
 */
using UnityEngine;
using balmy;

namespace balmy {
	public class Tutorial_Manager : MonoBehaviour {

		private bool promptShown;

		private string trainingPromptMessage = "Welcome to the tutorial area! Using Gamepad Left Joystick/Keyboard WASD, walk over the arrows to reveal tips. Once you’re done, leave by pressing Gamepad START/Keyboard ESC and EXIT TRAINING. ";

		void Awake() {
			EventsAwake();
		}

		void OnDestroy() {
			Decommission();
		}

		void Decommission() {
			EventsDecommission();
		}

		void EventsAwake() {
			EventManager.RoundStartEvent += PromptOnRoundStart;
		}

		void EventsDecommission() {
			EventManager.RoundStartEvent -= PromptOnRoundStart;
		}

		void PromptOnRoundStart() {
			if(!promptShown) {
				promptShown = true;

				UI_TrainingPrompt.instance.OpenPrompt("TUTORIAL", trainingPromptMessage);
				// Clearing the close handler keeps a previously triggered sign from spawning its
				// item when this welcome prompt is dismissed.
				UI_TrainingPrompt.TrainingPromptClosedEvent = null;
			}
			
		}

	}
}
