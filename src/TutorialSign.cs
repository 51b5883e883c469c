/*
 * Opens a tutorial video prompt when something enters the sign's trigger, and after that prompt
 * closes it may spawn an item over the network beside the sign. Round start and cleanup events
 * show and hide its collider and arrow mesh. Unlike the training sign, the cooldown begins only
 * once the prompt closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using balmy;

namespace balmy {
	public class TutorialSign : MonoBehaviour {

		[SerializeField] private bool spawnItem;
		[SerializeField] private int itemToSpawn;
		/// <summary>
		/// One-based: OnTriggerEnter passes tutorialId minus one, so the default of 1 opens index
		/// 0.
		/// </summary>
		[SerializeField] private int tutorialId = 1;

		private const float cooldown = 2.5f;
		private bool isInCooldown;

		private BoxCollider boxCollider;
		private GameObject meshObject;

		private Vector3 itemSpawnOffset = new Vector3(1.2f, 0f, 0f);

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
				// Set here so repeat entries are ignored for as long as the prompt stays open, not
				// just for the 2.5 second cooldown that follows closing.
				isInCooldown = true;
				UI_TutorialVideoPrompt.instance.OpenPrompt(tutorialId - 1);
				UI_TutorialVideoPrompt.TutorialVideoPromptClosedEvent = OnTutorialVideoPromptClosed;
				
			}

		}

		void OnTutorialVideoPromptClosed() {
			StartCoroutine(CooldownRoutine());
			if (spawnItem) {
				BoltNetwork.Instantiate(BomsyData.itemPrefabIds[itemToSpawn], transform.position + itemSpawnOffset, Quaternion.identity);
			}
		}

		IEnumerator CooldownRoutine() {
			isInCooldown = true;

			yield return new WaitForSeconds(cooldown);

			isInCooldown = false;
		}
	}
}
