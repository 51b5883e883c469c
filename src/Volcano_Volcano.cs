/*
 * Runs a networked volcano hazard that erupts periodically, damaging and pushing anything inside
 * its growing lava collider. The entity's owner fires a replicated erupt trigger every 11.5
 * seconds. Each peer's handler then plays a 1.5 second rumble and a 5 second eruption with
 * animation, particles, camera shake and sound. During the eruption a child collider scales out
 * along eruptionDirection, and trigger contacts apply damage and knockback. The object destroys
 * itself on round cleanup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using balmy;

namespace balmy {
	public class Volcano_Volcano : Bolt.EntityEventListener<IVolcano_VolcanoState> {

		private Animator anim;
		private ParticleSystem particleLavaErupt;
		private ParticleSystem particleLavaEruptBubbles;

		private Transform colliderScaler;

		private const float eruptionCooldown = 5.0f;
		private const float eruptionPrepDuration = 1.5f;
		private const float eruptionDuration = 5.0f;
		private const float maxColliderScale = 14.0f;

		private const int damage = -50;

		/// <summary>
		/// True only during the 5 second erupt phase; OnTriggerEnter ignores contacts while it is
		/// false, including during the rumble.
		/// </summary>
		private bool isErupting;

		/// <summary>
		/// Only the magnitudes of its x and y components are used, both to size the collider and to
		/// choose the knockback axis.
		/// </summary>
		[SerializeField]
		private Vector3 eruptionDirection = new Vector3(0.0f, 1.0f, 0.0f);

		private CamShakeData prepCamShakeData = new CamShakeData();
		private CamShakeData eruptionCamShakeData = new CamShakeData();

		void Awake() {
			anim = GetComponent<Animator>();
			particleLavaErupt = transform.Find("Particle_LavaErupt").GetComponent<ParticleSystem>();
			particleLavaEruptBubbles = transform.Find("Particle_LavaEruptBubbles").GetComponent<ParticleSystem>();

			colliderScaler = transform.Find("ColliderScaler");

			particleLavaErupt.Stop();
			particleLavaEruptBubbles.Stop();

			prepCamShakeData.strength = 0.1f;
			prepCamShakeData.decreaseFactor = 0.0f;
			prepCamShakeData.points = 25;
			prepCamShakeData.duration = eruptionPrepDuration;

			eruptionCamShakeData.strength = 0.15f;
			eruptionCamShakeData.decreaseFactor = 0.0f;
			eruptionCamShakeData.points = 4;
			eruptionCamShakeData.duration = 0.5f;

			EventManager.RoundCleanupEvent += OnRoundCleanup;
		}

		public override void Attached() {
			state.OnEruptEnterTrigger += OnEruptEnterTrigger;
			if (entity.isOwner) {
				// Only the owner runs the timer, so each eruption is started once and reaches the
				// other peers through the state trigger.
				StartCoroutine(VolcanoTimerRoutine());
			}
			
		}

		public override void Detached() {
			state.OnEruptEnterTrigger -= OnEruptEnterTrigger;
		}
		private void OnDestroy() {
			EventManager.RoundCleanupEvent -= OnRoundCleanup;
		}

		void OnRoundCleanup() {
			Destroy(gameObject);
		}

		// Loops over and over, calling the object to erupt when it is time to erupt. 
		IEnumerator VolcanoTimerRoutine() {
			yield return new WaitForSeconds(11.5f);
			state.EruptEnterTrigger();
			// Restarts itself instead of looping; each 6.5 second cycle fits inside the 11.5
			// second wait, so one eruption ends before the next is triggered.
			StartCoroutine(VolcanoTimerRoutine());
		}

		
		void OnEruptEnterTrigger() {
			StartCoroutine(EruptionCycleRoutine());
		}

		// Volcano Eruption (prepare, erupt)
		IEnumerator EruptionCycleRoutine() {
			// Prepare to erupt
			yield return StartCoroutine(PrepEruptionRoutine());
			
			// Erupt
			yield return StartCoroutine(EruptionRoutine());
		}
		
		IEnumerator PrepEruptionRoutine() {
			anim.SetTrigger("prepStart");
			EventManager.ExplosionLobbyPlayer.Invoke(prepCamShakeData);
			AudioManager.instance.PlaySFX("sfx/VolcanoRumble", gameObject);

			yield return new WaitForSeconds(eruptionPrepDuration);
		}

		IEnumerator EruptionRoutine() {
			isErupting = true;
			StartCoroutine(ScaleCollisionRoutine());

			anim.SetTrigger("erupt");
			particleLavaErupt.Play();
			particleLavaEruptBubbles.Play();

			EventManager.ExplosionLobbyPlayer.Invoke(eruptionCamShakeData);
			AudioManager.instance.PlaySFX("sfx/VolcanoErupt", gameObject);

			yield return new WaitForSeconds(eruptionDuration);

			isErupting = false;
			// Shrinking to zero removes the hit area until the next eruption rescales it.
			colliderScaler.localScale = Vector3.zero;
			
			anim.SetTrigger("eruptEnd");
			particleLavaErupt.Stop();
			particleLavaEruptBubbles.Stop();
		}


		IEnumerator ScaleCollisionRoutine() {
			float _time = 0.0f;
			float _lerpTime = 0.8f;
			float _scale = 0.0f;

			// Grows toward 14 over 0.8 seconds. With direction (0,1,0) at 0.4 seconds, _scale is
			// 7, so x clamps up to 1 and y is 7, and the collider stretches only along the
			// eruption axis.
			while (_time < _lerpTime) {
				_scale = Mathf.Lerp(0.0f, maxColliderScale, _time/_lerpTime);

				float _scaleX = Mathf.Clamp(Mathf.Abs(eruptionDirection.x) * _scale, 1.0f, maxColliderScale);
				float _scaleY = Mathf.Clamp(Mathf.Abs(eruptionDirection.y) * _scale, 1.0f, maxColliderScale);
				
				colliderScaler.localScale = new Vector3(_scaleX, _scaleY, 1.0f);

				_time += Time.deltaTime;
				yield return null;
			}

		}


		void OnTriggerEnter(Collider col) {

			if (isErupting) {

				IHealth _iHealth = col.GetComponent<IHealth>();
				

				if (_iHealth != null) {
					Vector3 _colliderPos = _iHealth.GetPosition();
				
				
					// Knockback direction
					Vector3 _knockbackDir = Vector3.zero;
					// A vertical eruption pushes horizontally, away from the volcano's x: a target
					// at x 3 with the volcano at x 0 and z 0 gets (1,0,0). An x eruption overrides
					// this with a vertical push.
					if (Mathf.Abs(eruptionDirection.y) > 0.1f) {
						_knockbackDir = Vector3.Normalize(_colliderPos - new Vector3(transform.position.x, _colliderPos.y, 0.0f));
					}
					if (Mathf.Abs(eruptionDirection.x) > 0.1f) {
						_knockbackDir = Vector3.Normalize(_colliderPos - new Vector3(_colliderPos.x, transform.position.y, 0.0f));
					}

					// Damage is passed as a negative health adjustment, with the knockback scaled
					// by 75; forceable objects below get the same direction scaled by 20.
					_iHealth.AdjustHealthLocal(damage, -1, -1, _knockbackDir * 75.0f);
				}

				IForceable _iForceable = col.GetComponent<IForceable>();
				if (_iForceable != null) {
					Vector3 _colliderPos = _iForceable.GetPosition();

					Vector3 _knockbackDir = Vector3.zero;
					if (Mathf.Abs(eruptionDirection.y) > 0.1f) {

						_knockbackDir = Vector3.Normalize(_colliderPos - new Vector3(transform.position.x, _colliderPos.y, 0.0f));
					}
					if (Mathf.Abs(eruptionDirection.x) > 0.1f) {
						_knockbackDir = Vector3.Normalize(_colliderPos - new Vector3(_colliderPos.x, transform.position.y, 0.0f));
					}

					_iForceable.AddForce(_knockbackDir * 20.0f, false, ForcerId.None, -1, false, false);
				}
			}
			
		}
	}
}
