/*
 * Runs a scripted rescue sequence for a player: lift them upward, move them off to one side while
 * a translucent dock marks the landing spot beneath them, then slam them down onto it.
 * StartLifeline starts one coroutine, which fires the networked state triggers in a fixed order:
 * enter, start dock, slam, stop dock, exit. The handlers subscribed in Attached carry out each
 * step's audio, material, particle, wing-animation and camera changes. Two dock coroutines run
 * between start dock and stop dock; their handles and running flags let the stop handler end them
 * partway through.
 */
using System.Collections;

using UnityEngine;

namespace balmy {
	public class GamePlayer_Lifeline : Bolt.EntityEventListener<IGamePlayerState> {
		//declare reference variables
		private GamePlayer gamePlayer;
		private PhysicsController physicsController;
		private GamePlayer_Motor motor;

		private TrailRenderer lifelineTrail;
		private ParticleSystem lifelineParticles;
		[System.NonSerialized]
		public ParticleSystem lifelineLandedParticles;

		private GameObject lifelineWings;
		private Animator lifelineWingsAnimator;

		//declare lifeline variables
		private const float lifelineLerpUpTime = 1f;

		private const float lifelineDockFadeInTime = .5f;
		private const float showLifelineDockTime = 2f;
		private const float lifelineDockMoveSpeed = 12f;
		private GameObject lifelineDock;
		private MeshRenderer lifelineDockMR;

		/// <summary>
		/// Filled once in Awake and passed to the explosion event on exit to shake the camera.
		/// </summary>
		private CamShakeData camShakeData;

		//declare state variables
		[System.NonSerialized]
		public bool hasLifeline = false;
		[System.NonSerialized]
		public bool isInLifelineSlam = false;

		private Coroutine fadeInLifelineDockRoutine;
		/// <summary>
		/// Each flag is set when its coroutine starts. The fade routine clears its own flag when it
		/// finishes, but the position routine never finishes, so only the stop handler clears its
		/// flag.
		/// </summary>
		private bool isInFadeInLifelineDockRoutine = false;
		private Coroutine updateLifelineDockPositionRoutine;
		private bool isInUpdateLifelineDockPositionRoutine = false;

		//initialise reference variables on awake
		private void Awake() {
			gamePlayer = GetComponent<GamePlayer>();
			physicsController = GetComponent<PhysicsController>();
			motor = GetComponent<GamePlayer_Motor>();

			lifelineTrail = transform.Find("RenderTransform/Lifeline_Trail").GetComponent<TrailRenderer>();
			lifelineParticles = transform.Find("RenderTransform/Particle_Lifeline").GetComponent<ParticleSystem>();
			// Both particle systems are stopped up front so they play only when the lifeline
			// triggers fire.
			lifelineParticles.Stop();
			lifelineLandedParticles = transform.Find("RenderTransform/Particle_LifelineLanded").GetComponent<ParticleSystem>();
			lifelineLandedParticles.Stop();

			lifelineWings = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/Lifeline_Wings").gameObject;
			lifelineWingsAnimator = lifelineWings.GetComponent<Animator>();

			lifelineDock = transform.Find("RenderTransform/Lifeline_Dock").gameObject;
			lifelineDockMR = lifelineDock.GetComponent<MeshRenderer>();

			camShakeData.strength = .1f;
			camShakeData.decreaseFactor = 0f;
			camShakeData.points = 4;
			camShakeData.duration = .35f;
		}

		//subscribe to state triggers on attach
		public override void Attached() {
			state.OnLifelineEnterTrigger += OnLifelineEnterTrigger;
			state.OnLifelineExitTrigger += OnLifelineExitTrigger;
			state.OnLifelineSlamTrigger += OnLifelineSlamTrigger;
			state.OnLifelineStartDockTrigger += OnLifelineStartDockTrigger;
			state.OnLifelineStopDockTrigger += OnLifelineStopDockTrigger;
		}

		//starts the lifeline
		public void StartLifeline() {
			hasLifeline = false;
			StartCoroutine(LifelineRoutine());
		}

		//handles the lifeline routine
		private IEnumerator LifelineRoutine() {
			state.LifelineEnterTrigger();
			state.lifeline();

			// Movement is turned off so physics does not fight the scripted position lerp below.
			physicsController.movementEnabled = false;

			float _time = 0f;
			float _normalizedTime = 0f;

			Vector3 _startPos = new Vector3(transform.position.x, transform.position.y, -5f);
			Vector3 _endPos = new Vector3(_startPos.x, 10f, -5f);

			// The normalised time is elapsed time divided by 1 s. At 0.5 s the player is halfway
			// between the start height and y = 10. The last step stops just short of 10, but the
			// position is overwritten right after the loop.
			while(_time < lifelineLerpUpTime) {
				_normalizedTime = _time / lifelineLerpUpTime;

				transform.position = Vector3.Lerp(_startPos, _endPos, _normalizedTime);

				_time += Time.deltaTime;
				yield return null;
			}

			state.LifelineStartDockTrigger();
			
			// The player is moved to y = -40, z = 0 with movement back on, and stays there for the
			// 2 s dock display.
			transform.position = new Vector3(transform.position.x, -40f, 0f);
			physicsController.movementEnabled = true;

			_time = 0f;

			while(_time < showLifelineDockTime) {
				_time += Time.deltaTime;
				yield return null;
			}

			physicsController.movementEnabled = true;
			// The player is placed at y = 10 above the dock and set airborne, and a -75 downward
			// force is applied for the slam.
			transform.position = new Vector3(transform.position.x, 10f, 0f);

			state.LifelineSlamTrigger();

			gamePlayer.StateManager(PlayerState.Airborne);
			motor.AddForce(new Vector3(0f, -75f, 0f), true, ForcerId.None, gamePlayer.token.playerMatchId, false, false);

			// The dock routine keeps the dock under the player. For example, with the dock at y =
			// 2, the loop ends once the player's y is 2.75 or lower.
			while(transform.position.y - lifelineDock.transform.position.y > .75f) {
				yield return null;
			}

			// Stop dock is fired before exit, so the dock is hidden and its routines are stopped
			// before the landing effects play.
			state.LifelineStopDockTrigger();
			state.LifelineExitTrigger();
		}

		//initialise stuff when entering lifeline
		private void OnLifelineEnterTrigger() {
			AudioManager.instance.PlaySFX("sfx/Item_LifelineStart", this.gameObject);

			// Slot 0 of the shared material array is swapped. Assigning the array to each of the
			// three renderers is what actually applies the change.
			gamePlayer.rendererMaterials[0] = gamePlayer.materialMatcapGold;

			gamePlayer.rendererBody.materials = gamePlayer.rendererMaterials;
			gamePlayer.rendererHeadgear.materials = gamePlayer.rendererMaterials;
			gamePlayer.rendererCannon.materials = gamePlayer.rendererMaterials;

			lifelineParticles.Play();
			lifelineTrail.enabled = true;

			lifelineWings.SetActive(true);
			lifelineWingsAnimator.ResetTrigger("closeWings");
			lifelineWingsAnimator.SetTrigger("openWings");


			// Hides this player's off-screen indicator, looked up by match id, for the duration of
			// the sequence.
			UI_OffScreenIndicatorManager.indicators[state.playerMatchId].allowIndicator = false;
		}

		//initialise stuff when starting the lifeline slam
		private void OnLifelineSlamTrigger() {
			gamePlayer.rendererMaterials[0] = gamePlayer.materialOpaque;
			
			gamePlayer.rendererBody.materials = gamePlayer.rendererMaterials;
			gamePlayer.rendererHeadgear.materials = gamePlayer.rendererMaterials;
			gamePlayer.rendererCannon.materials = gamePlayer.rendererMaterials;

			// These effect colours and emission go only onto the body renderer's slot 0 material,
			// after the opaque material has been restored.
			gamePlayer.rendererBody.materials[0].SetColor("_EffectBaseColor", new Color(.137f, .105f, .000f, 1.0f));
			gamePlayer.rendererBody.materials[0].SetColor("_EffectFresnelColor", new Color(.988f, .89f, .266f, 1.0f));
			gamePlayer.rendererBody.materials[0].SetFloat("_EffectEmissiveMultiplier", 8f);

			gamePlayer.StartPickupEffectRoutine();
		}

		//finalise stuff when exiting lifeline
		private void OnLifelineExitTrigger() {
			AudioManager.instance.PlaySFX("sfx/Item_LifelineEnd", this.gameObject);

			lifelineTrail.enabled = false;
			lifelineParticles.Stop();
			lifelineLandedParticles.Play();

			lifelineWingsAnimator.ResetTrigger("openWings");
			lifelineWingsAnimator.SetTrigger("closeWings");

			EventManager.ExplosionEvent.Invoke(camShakeData);
		}

		//initialise stuff when visualising lifeline dock
		private void OnLifelineStartDockTrigger() {
			// Opacity is zeroed before the dock is activated, so the fade starts from invisible.
			lifelineDockMR.material.SetFloat(HashManager.hash_Opacity, 0f);

			lifelineDock.SetActive(true);
			lifelineTrail.enabled = false;

			// The null check skips the call when nothing is subscribed to the camera event.
			if(EventManager.CameraUpdateTargetsEvent != null) {
				EventManager.CameraUpdateTargetsEvent(0f);
			}

			// The handles are kept so OnLifelineStopDockTrigger can stop these routines if they
			// are still running.
			fadeInLifelineDockRoutine = StartCoroutine(FadeInLifelineDockRoutine());
			updateLifelineDockPositionRoutine = StartCoroutine(UpdateLifelineDockPositionRoutine());
		}

		//finalise stuff when hiding lifeline dock
		private void OnLifelineStopDockTrigger() {
			if(isInFadeInLifelineDockRoutine) {
				StopCoroutine(fadeInLifelineDockRoutine);
				isInFadeInLifelineDockRoutine = false;
			}
			
			if(isInUpdateLifelineDockPositionRoutine) {	
				StopCoroutine(updateLifelineDockPositionRoutine);
				isInUpdateLifelineDockPositionRoutine = false;
			}

			// Opacity is reset so that the next time the dock is shown, it starts hidden.
			lifelineDockMR.material.SetFloat(HashManager.hash_Opacity, 0f);

			lifelineDock.SetActive(false);

			if(EventManager.CameraUpdateTargetsEvent != null) {
				EventManager.CameraUpdateTargetsEvent(0f);
			}
		}

		//handles fading in the lifeline dock mesh
		private IEnumerator FadeInLifelineDockRoutine() {
			isInFadeInLifelineDockRoutine = true;
			float _time = 0f;
			float _normalizedTime;

			// Opacity rises linearly from 0 to 0.2 over 0.5 s. At 0.25 s it is 0.1.
			while(_time < lifelineDockFadeInTime) {
				_normalizedTime = _time / lifelineDockFadeInTime;
				lifelineDockMR.material.SetFloat(HashManager.hash_Opacity, Mathf.Lerp(0f, .2f, _normalizedTime));

				_time += Time.deltaTime;
				yield return null;
			}
			isInFadeInLifelineDockRoutine = false;
		}

		//updates lifeline dock height
		private IEnumerator UpdateLifelineDockPositionRoutine() {
			isInUpdateLifelineDockPositionRoutine = true;

			float _time = 0f;

			// Loops until the stop handler stops it, moving the dock on every frame.
			while(true) {
				// The dock follows the player's x position, sits at the ground height found below,
				// and stays on the z = 0 plane.
				lifelineDock.transform.position = new Vector3(transform.position.x, CalculateLifelineDockHeight(), 0f);
				

				_time += Time.deltaTime;
				yield return null;
			}
		}

		/// <summary>
		/// Casts a thin box downward from y = 15 at the player's x for up to 150 units against the
		/// physics controller's collision mask, and returns the y of the surface it hits.
		/// </summary>
		private float CalculateLifelineDockHeight() {
			Vector3 _origin = new Vector3(transform.position.x, 15f, 0f);
			Vector3 _halfExtents = new Vector3(.22875f, 0f, 1f);

			RaycastHit _raycastHit;
			Physics.BoxCast(_origin, _halfExtents, Vector3.down, out _raycastHit, Quaternion.identity, 150f, physicsController.collisionMask);

			return _raycastHit.point.y;
		}
	}
}
