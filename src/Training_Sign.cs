/*
 * Shows a training tip when something enters this sign's trigger. Once that prompt closes, it can
 * also spawn an item over the network. The sign can be seen and triggered only between the round
 * start and round cleanup events. A 2.5 second cooldown limits how often it reopens the prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using balmy;

namespace balmy {
	public class Training_Sign : MonoBehaviour {

		[SerializeField] private string signTitle;
		[SerializeField] private string signText;
		[SerializeField] private bool spawnItem;
		[SerializeField] private int itemToSpawn;

		private const float cooldown = 2.5f;
		/// <summary>
		/// Set for the cooldown seconds after each trigger; while it is true, entries are ignored.
		/// </summary>
		private bool isInCooldown;

		private BoxCollider boxCollider;
		private GameObject meshObject;

		void Awake() {
			ViewAwake();
		}

		private void Start() {
			EventManager.RoundStartEvent += OnRoundStart;
			EventManager.RoundCleanupEvent += OnRoundCleanup;
		}

		void OnRoundStart() {
			ViewShow();
		}

		private void OnDestroy() {
			EventManager.RoundStartEvent -= OnRoundStart;
			EventManager.RoundCleanupEvent -= OnRoundCleanup;
		}

		void OnRoundCleanup() {
			ViewHide();
		}

		void ViewAwake() {
			boxCollider = GetComponent<BoxCollider>();
			meshObject = transform.Find("mesh_trainingArrow").gameObject;
		}

		void ViewHide() {
			boxCollider.enabled = false;
			meshObject.SetActive(false);
		}

		void ViewShow() {
			boxCollider.enabled = true;
			meshObject.SetActive(true);
		}

		void OnTriggerEnter(Collider col) {

			if (!isInCooldown) {
				UI_TrainingPrompt.instance.OpenPrompt(signTitle, signText);
				// Assigning rather than adding replaces whatever close handler was set before, so
				// only the most recently triggered sign gets the spawn callback.
				UI_TrainingPrompt.TrainingPromptClosedEvent = OnTrainingPromptClosed;

				StartCoroutine(CooldownRoutine());
			}

		}

		void OnTrainingPromptClosed() {
			if (spawnItem) {
				BoltNetwork.Instantiate(BomsyData.itemPrefabIds[itemToSpawn], transform.position, Quaternion.identity);
			}
		}

		IEnumerator CooldownRoutine() {
			isInCooldown = true;

			yield return new WaitForSeconds(cooldown);

			isInCooldown = false;
		}
	}
}
