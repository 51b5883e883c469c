/*
 * Drives a networked flying enemy that wanders toward random nearby points, deals contact damage
 * and dies when hit or stomped. On the owning peer, FixedUpdate runs Movement and then
 * ForceTimedSimulation. Movement steers toward `destination` and hands the combined input and
 * external-force velocity to the PhysicsController. ForceTimedSimulation keeps calling AddForce
 * for a set number of steps. Every peer runs Detection, whose box casts damage and push only
 * locally owned targets. A hit broadcasts a view event that hides the mesh on all peers, while
 * HitGlobal on the owner reports the death to Swamp_Manager and repools.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{
	public class Swamp_Fly : Bolt.EntityEventListener<ISwamp_FlyState>, IForceable, IHittable, IStompable, ILockonable
	{
		#region GameManager components & vars.
		private PhysicsController physicsController;

		private Animator anim;
		private GameObject mesh;
		private SkinnedMeshRenderer smr;

		private Freeze freeze;
		#endregion

		#region Local vars.
		private Transform hipsMainBone;

		private CamShakeData camShakeData;
		#endregion

		#region Movement vars.
		/// <summary>
		/// Units per second at full input; the smoothed direction in Movement is scaled by this.
		/// </summary>
		private float movementSpeed = 4f;

		/// <summary>
		/// Fraction of the gap to the target direction closed per second; with a 0.02 s fixed step,
		/// input moves 15% of the way each step.
		/// </summary>
		private const float inputLerpSpeed = 7.5f;
		private const float accelerationTimeAir = 1f;
		/// <summary>
		/// SmoothDamp times for decaying externalForce to zero: short while touching ground below,
		/// long in the air, so a push lasts longer while airborne.
		/// </summary>
		private const float accelerationTimeGround = 0.1f;

		private Vector2 inputVelocity = Vector2.zero;
		private Vector2 externalForce = Vector2.zero;
		private Vector2 velocity = Vector2.zero;
		private Vector2 input = Vector2.zero;
		private const float rotLerpSpeed = 10f;
		private Vector3 externalForceSmoothing = Vector3.zero;

		private Vector2 destination = Vector2.zero;

		/// <summary>
		/// Bounds for CalculateDestination: each axis first draws a reach in [min, max], then an
		/// offset within plus or minus that reach.
		/// </summary>
		private const float xMinDistance = 1f;
		private const float xMaxDistance = 5f;
		private const float yMinDistance = 1f;
		private const float yMaxDistance = 3f;
		/// <summary>
		/// Used by CalculateRotation as the mesh pitch angle in degrees, not as a force.
		/// </summary>
		private const float stompForceDown = 15f;
		private const float closeEnoughThreshold = 0.5f;
		#endregion

		#region ForceTimed vars.
		/// <summary>
		/// Parameters stored by AddForceTimed and replayed by ForceTimedSimulation on each owner
		/// step until forceTimedTimer reaches forceTimedDuration.
		/// </summary>
		private bool forceTimedSimulationActive = false;
		private Vector3 forceTimedPosition = Vector3.zero;
		private int forceTimedTimer = 0;
		private float forceTimedStrength = 0f;
		private int forceTimedDuration = 0;
		private bool forceTimedReset = false;
		private float forceTimedRadius = 0f;
		private ForcerId forceTimedForcerId = ForcerId.None;
		private int forceTimedForcerMatchId = -1;
		private bool forceTimedJump = false;
		private bool forceTimedResetState = false;
		#endregion

		#region Damage vars.
		[SerializeField]
		LayerMask playerMask;
		/// <summary>
		/// Detection casts a box of the half extents below this far in three directions, and after
		/// one hit ApplyDamage stays blocked for damageCooldownDuration seconds.
		/// </summary>
		private float damagePushForce = 15f;
		private bool isInDamageCooldownRoutine = false;
		private float damageDetectionDistance = 0.2f;
		private Vector3 damageBoxCastHalfExtents = new Vector3(0.2f, 0.2f, 1f);
		private float damageCooldownDuration = 1f;
		#endregion

		#region Dying & Disintegrating vars.
		private Coroutine disintegrateInRoutine;
		/// <summary>
		/// True while the dissolve-in coroutine runs, so StopDisintegrate only stops a live
		/// coroutine.
		/// </summary>
		private bool isInDisintegrateInRoutine = false;
		/// <summary>
		/// Cleared by DeathLocal so a dead fly deals no more contact damage; restored by Repool.
		/// </summary>
		private bool isAliveLocal = true;
		#endregion

		#region Freeze vars.
		/// <summary>
		/// Set by the Freeze enter and exit callbacks; while true, Movement does nothing and the
		/// fly holds position.
		/// </summary>
		private bool isFrozen = false;
		private ParticleSystem freezeBurstParticle;
		#endregion

		#region Override functions.
		/// <summary>
		/// Caches child parts by fixed hierarchy paths and wires the Freeze component to this fly's
		/// material, animator and callbacks; later methods use these references without null
		/// checks.
		/// </summary>
		private void Awake()
		{
			physicsController = GetComponent<PhysicsController>();
			anim = GetComponentInChildren<Animator>();
			mesh = transform.Find("mesh_fly").gameObject;
			smr = GetComponentInChildren<SkinnedMeshRenderer>();
			hipsMainBone = transform.Find("mesh_fly/FlyRig/Root/hips_Main");

			freeze = GetComponent<Freeze>();
			freeze.material = smr.material;
			freeze.animator = anim;
			freeze.FreezeEnterEvent += new Freeze.FreezeDelegate(OnFreezeEnterEvent);
			freeze.FreezeExitEvent += new Freeze.FreezeDelegate(OnFreezeExitEvent);
			freeze.FreezeGetEntityEvent += new Freeze.FreezeGetEntityDelegate(OnFreezeGetEntityEvent);
			freezeBurstParticle = transform.Find("Particle_Frozen").GetComponent<ParticleSystem>();

			camShakeData.strength = 0.1f;
			camShakeData.decreaseFactor = 0f;
			camShakeData.points = 3;
			camShakeData.duration = 0.15f;
		}

		/// <summary>
		/// Each activation, including reuse after Repool deactivates the object, replays the
		/// dissolve-in effect.
		/// </summary>
		private void OnEnable()
		{
			StartDisintegrate();
		}

		private void Start()
		{
			freezeBurstParticle.Stop();
		}

		/// <summary>
		/// Binds the root transform, mesh rotation and animator to Bolt state, so non-owners follow
		/// the owner's motion.
		/// </summary>
		public override void Attached()
		{
			state.SetTransforms(state.transform, transform);
			state.SetTransforms(state.rotationTransform, mesh.transform);
			state.SetAnimator(anim);
			Reset();

			//	Calculate first destination so the fly doesn't idle around the spawn point.
			if (entity.isOwner)
				CalculateDestination();
		}
		#endregion

		#region Core.

		/// <summary>
		/// Only the owner simulates motion and timed forces; Detection runs on every peer because
		/// ApplyDamage acts only on targets this peer owns.
		/// </summary>
		private void FixedUpdate()
		{
			if (entity.isOwner)
			{
				Movement();
				ForceTimedSimulation();
			}
			Detection();
		}

		private void Reset()
		{
			mesh.SetActive(true);
		}

		/// <summary>
		/// Stops the dissolve, clears freeze, revives the fly and lifts the damage cooldown before
		/// deactivating, so the next enable starts clean.
		/// </summary>
		private void Repool()
		{
			StopDisintegrate();
			isFrozen = false;
			freeze.ClientStopFreeze();
			isAliveLocal = true;
			isInDamageCooldownRoutine = false;
			gameObject.SetActive(false);
		}
		#endregion

		#region Movement.
		private void Movement()
		{
			// A collision on any side reported by PhysicsController, or coming within
			// closeEnoughThreshold of the target, picks a new destination.
			if (!isFrozen)
			{ 
				//	If fly is colliding, calculate new destination.
				if (physicsController.collisions.above || physicsController.collisions.below || physicsController.collisions.left || physicsController.collisions.right)
					CalculateDestination();

				if (Vector2.Distance(transform.position, destination) < closeEnoughThreshold)
					CalculateDestination();

				// Unit direction to the target in the XY plane; input only eases toward it, so
				// turns happen over several steps.
				Vector2 _inputTarget = Vector3.Normalize(destination - new Vector2(transform.position.x, transform.position.y));
				input = Vector2.Lerp(input, _inputTarget, inputLerpSpeed * Time.fixedDeltaTime);
				inputVelocity = input * movementSpeed;

				CalculateRotation();

				float _yForceSmoothingTime = physicsController.collisions.below ? accelerationTimeGround : accelerationTimeAir;
				// externalForce decays toward zero, over roughly 1 s in the air or 0.1 s on the
				// ground.
				externalForce = Vector3.SmoothDamp(externalForce, Vector3.zero, ref externalForceSmoothing, _yForceSmoothingTime);

				velocity = inputVelocity + externalForce;

				// Velocity is per second, so it is scaled by the fixed step before the physics
				// simulation moves the fly.
				physicsController.Simulation(velocity * Time.fixedDeltaTime);
			}
		}

		/// <summary>
		/// Replaces or adds to the external force, then rerolls the destination; the forcer, match,
		/// jump and reset-state arguments are not used here.
		/// </summary>
		public void AddForce(Vector2 _force, bool _reset, ForcerId _forcerId, int _forcerMatchId, bool _jump, bool _resetState)
		{
			if (_reset)
				externalForce = _force;
			else
				externalForce += _force;
			CalculateDestination();
		}

		/// <summary>
		/// Only records the parameters and restarts the timer; ForceTimedSimulation applies the
		/// force over the next forceTimedDuration owner steps, and a new call replaces any timed
		/// force in progress.
		/// </summary>
		public void AddForceTimed(Vector3 _position, float _forceStrength, int _duration, float _radius, bool _reset, ForcerId _forcerId, int _forcerMatchId, bool _jump, bool _resetState)
		{
			forceTimedPosition = _position;
			forceTimedStrength = _forceStrength;
			forceTimedDuration = _duration;
			forceTimedRadius = _radius;
			forceTimedReset = _reset;
			forceTimedForcerId = _forcerId;
			forceTimedForcerMatchId = _forcerMatchId;
			forceTimedJump = _jump;
			forceTimedResetState = _resetState;

			forceTimedTimer = 0;
			forceTimedSimulationActive = true;
		}

		private void ForceTimedSimulation()
		{
			if (forceTimedSimulationActive)
			{
				//	Check if the timer has ended.
				if (forceTimedTimer >= forceTimedDuration)
				{
					forceTimedSimulationActive = false;
					return;
				}
				float _distance = Vector3.Distance(transform.position, forceTimedPosition);

				// Strength scales with distance over radius: at distance 2 with radius 4 and
				// strength 10, the pull toward forceTimedPosition has magnitude 5, and it exceeds
				// strength outside the radius.
				float _distanceFactor = _distance / forceTimedRadius;
				Vector3 _forceDir = Vector3.Normalize(forceTimedPosition - transform.position);
				Vector3 _forceVector = _forceDir * (forceTimedStrength * _distanceFactor);
				
				// With forceTimedReset set, each step overwrites externalForce instead of stacking
				// on it.
				AddForce(_forceVector, forceTimedReset, forceTimedForcerId, forceTimedForcerMatchId, forceTimedJump, forceTimedResetState);

				forceTimedTimer++;
			}
		}

		/// <summary>
		/// Rising gives -15 degrees of pitch and falling +15; moving right yaws to 140 degrees,
		/// otherwise 220. The lerp eases the turn over several steps.
		/// </summary>
		private void CalculateRotation()
		{
			float _xRot = (velocity.y > 0) ? -stompForceDown : stompForceDown;
			float _yRot = (velocity.x > 0) ? 140f : 220f;

			Quaternion _newRot = Quaternion.Euler(_xRot, _yRot, 0f);
			mesh.transform.rotation = Quaternion.Lerp(mesh.transform.rotation, _newRot, Time.fixedDeltaTime * rotLerpSpeed);
		}

		/// <summary>
		/// Picks a random point around the current position, clamped to x in [-15, 15] and y in
		/// [-8, 8]; at x = 14 with an offset of +2.5, the raw 16.5 clamps to 15.
		/// </summary>
		private void CalculateDestination()
		{
			float _xDistance = Random.Range(xMinDistance, xMaxDistance);
			float _yDistance = Random.Range(yMinDistance, yMaxDistance);

			float _desX = Mathf.Clamp(transform.position.x + Random.Range(-_xDistance, _xDistance), -15f, 15f);
			float _desY = Mathf.Clamp(transform.position.y + Random.Range(-_yDistance, _yDistance), -8f, 8f);
			destination = new Vector3(_desX, _desY, 0f);
		}
		#endregion

		#region Detection.
		private void Detection()
		{
			RaycastHit _belowHit;
			// Casts start at the hips bone so contact follows the animated body, and they only hit
			// colliders on playerMask.
			bool _belowBool = Physics.BoxCast(hipsMainBone.position, damageBoxCastHalfExtents, Vector3.down, out _belowHit, Quaternion.identity, damageDetectionDistance, playerMask);

			RaycastHit _leftHit;
			bool _leftBool = Physics.BoxCast(hipsMainBone.position, damageBoxCastHalfExtents, Vector3.left, out _leftHit, Quaternion.identity, damageDetectionDistance, playerMask);

			RaycastHit _rightHit;
			bool _rightBool = Physics.BoxCast(hipsMainBone.position, damageBoxCastHalfExtents, Vector3.right, out _rightHit, Quaternion.identity, damageDetectionDistance, playerMask);

			if (_belowBool)
				ApplyDamage(_belowHit.collider);
			if (_leftBool)
				ApplyDamage(_leftHit.collider);
			if (_rightBool)
				ApplyDamage(_rightHit.collider);

		}

		/// <summary>
		/// Several casts hitting in one step deal damage once: StartCoroutine runs
		/// DamageCooldownRoutine up to its first yield, which sets the cooldown flag before the
		/// next ApplyDamage call.
		/// </summary>
		void ApplyDamage(Collider _col)
		{
			if (isAliveLocal && !isInDamageCooldownRoutine)
			{ 
				//	Hurt ally.
				IHealth _health = _col.GetComponent<IHealth>();
				// Only the peer owning the target changes its health, so each hit lands once
				// across the network: 25 damage with a knockback of length 50 pointing away from
				// the fly.
				if (_health != null && _health.GetEntity().isOwner)
				{
					_health.AdjustHealthLocal(-25, -1, -1, Vector3.Normalize(_health.GetPosition() - transform.position) * 50f);
				}

				//	Push ally,
				IForceable _forceable = _col.GetComponent<IForceable>();
				if (_forceable != null && _forceable.GetEntity().isOwner)
				{
					Vector3 _forceVector = Vector3.Normalize(_forceable.GetPosition() - transform.position);
					// The push replaces the target's external force and asks it to reset state.
					_forceable.AddForce(_forceVector * damagePushForce, true, ForcerId.None, -1, false, true);
				} 

				StartCoroutine(DamageCooldownRoutine());
			}
		}

		IEnumerator DamageCooldownRoutine()
		{
			isInDamageCooldownRoutine = true;
			yield return new WaitForSeconds(damageCooldownDuration);
			isInDamageCooldownRoutine = false;
		}
		#endregion

		#region Death.
		/// <summary>
		/// Called on the peer that scored the hit. It broadcasts a view event so every peer plays
		/// the death effects and sends a hit event naming the attacker. It also counts a fly kill
		/// when the attacker's lobby token has local id 0.
		/// </summary>
		public void HitLocal(int _attackerMatchId)
		{
			//	Send hit view event for this entity.
			IHittableHitViewEntityEvent _hitViewEvent = IHittableHitViewEntityEvent.Create(entity);
			_hitViewEvent.Send();

			//	Send hit event with the attacker.
			IHittableHitEvent _hitOwnerEvent = IHittableHitEvent.Create();
			_hitOwnerEvent.targetEntity = entity;
			_hitOwnerEvent.attackerId = _attackerMatchId;
			_hitOwnerEvent.Send();

			//	Stats.
			if (LobbyPlayerRegistry.instance.state.lobbyPlayers[_attackerMatchId].entity.GetComponent<LobbyPlayer>().token.playerLocalId == 0)
				SteamStatsAndAchievements.instance.statPlayerKillsFly++;
		}
		
		/// <summary>
		/// Only the owner queues a replacement with Swamp_Manager and deactivates the fly.
		/// </summary>
		public void HitGlobal()
		{
			if (entity.isOwner)
			{
				Swamp_Manager.instance.FlyDestroyed();
				Repool();
			}
		}
		#endregion

		#region FiVeFX.
		public override void OnEvent(IHittableHitViewEntityEvent evnt)
		{
			HitView();
		}

		/// <summary>
		/// Hides the mesh and stops contact damage; the object stays active until the owner repools
		/// it.
		/// </summary>
		private void DeathLocal()
		{
			isAliveLocal = false;
			mesh.SetActive(false);
		}

		public void HitView()
		{
			// Sound.
			AudioManager.instance.PlaySFX("sfx/Enemy_Death", gameObject);

			// Particles.
			ObjectPooler.GetFromPool("prefabs/particles/Particle_FlyWings", 
				transform.position + new Vector3(0f, 0.8f, 0f), Quaternion.identity);
			ObjectPooler.GetFromPool("prefabs/particles/Particle_HeartBreak",
				transform.position, Quaternion.identity);
			
			// Local death
			DeathLocal();
		}

		private void StartDisintegrate()
		{
			disintegrateInRoutine = StartCoroutine(DisintegrateInRoutine());
		}

		private void StopDisintegrate()
		{
			if (isInDisintegrateInRoutine)
			{
				StopCoroutine(disintegrateInRoutine);
				isInDisintegrateInRoutine = false;
			}
		}

		private IEnumerator DisintegrateInRoutine()
		{
			isInDisintegrateInRoutine = true;
			float _time = 0f;
			float _animationTime = 2f;
			while (_time < _animationTime)
			{
				// The shader value falls from 0.55 to 0 over 2 seconds; the assignment after the
				// loop makes the end value exactly 0 whatever the last frame's time.
				smr.material.SetFloat("_DisintegrateProgress", Mathf.Lerp(0.55f, 0f, _time / _animationTime));
				_time = _time + Time.deltaTime;
				yield return null;
			}
			smr.material.SetFloat("_DisintegrateProgress", 0f);
			isInDisintegrateInRoutine = false;
		}

		/// <summary>
		/// Entering freeze halts Movement and plays the frozen effect and burst particle; exit
		/// restores movement and clears the material effect.
		/// </summary>
		private void OnFreezeEnterEvent()
		{
			isFrozen = true;
			freeze.ClientFreezeStartEffect();
			freezeBurstParticle.Play();
		}

		private void OnFreezeExitEvent()
		{
			isFrozen = false;
			freeze.ClientFreezeStopEffect();
		}

		private BoltEntity OnFreezeGetEntityEvent()
		{
			return entity;
		}
		#endregion

		#region IStompable.
		/// <summary>
		/// A fly can always be stomped, and a stomp counts as a hit by the attacker; the team id is
		/// ignored.
		/// </summary>
		public bool IsCurrentlyStompable()
		{
			return true;
		}

		public void StompLocal(int _attackerId, int _teamId)
		{
			HitLocal(_attackerId);
		}

		public void StompGlobal(int _attackerId, int _teamId)
		{
		}
		#endregion

		#region ILockonable.
		public Transform GetTransform()
		{
			return transform;
		}

		/// <summary>
		/// -1 places the fly on no player team.
		/// </summary>
		public int GetTeamId()
		{
			return -1;
		}

		public Vector3 GetPosition()
		{
			return transform.position;
		}

		public BoltEntity GetEntity()
		{
			return entity;
		}
		#endregion
	}
}
