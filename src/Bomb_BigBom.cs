/*
 * A networked bomb that either explodes at once when its attach token reports contact, or flies
 * under gravity until it touches something, hits a deathline or runs out its six-second timer.
 * Every explosion request goes through the replicated ExplodeTrigger. Each peer then plays a
 * one-second radius warm-up and the blast effects, while only the owner applies damage and
 * schedules the network destroy. Wormhole travel carries the bomb along a randomized tweened path,
 * and collision impacts are ignored while it lasts. Disabling the object resets all per-use state,
 * so a pooled instance starts clean on its next spawn.
 */
using UnityEngine;
using Bolt;
using System.Collections;

namespace balmy
{
	public class Bomb_BigBom : EntityEventListener<IBombState>, IWormholeable
	{
		/// <summary>
		/// Read from entity.attachToken in Attached; supplies contact, the start velocity and the
		/// thrower's ids used for damage and stats.
		/// </summary>
		BombToken token;

		/// <summary>
		/// Seconds between calling Repool and the BoltNetwork.Destroy call.
		/// </summary>
		const float poolTime = 2f;
		const float autoDestructTime = 6f;

		Transform renderTransform;

		GameObject meshObject;
		GameObject radiusObject;
		MeshRenderer radiusRenderer;
		ParticleSystem particleBombNuke;
		/// <summary>
		/// Also the wait in ExplosionRoutine, so the blast effects fire once the radius shader
		/// reaches full progress.
		/// </summary>
		const float radiusAnimationDuration = 1f;
		Coroutine radiusAnimationRoutine;
		/// <summary>
		/// Each coroutine handle is paired with a flag that the routine sets itself; the Start*
		/// helpers read it to stop a running instance before starting another.
		/// </summary>
		bool isInRadiusAnimationRoutine;

		PhysicsController physicsController;
		BoxCollider boxCollider;
		/// <summary>
		/// Applied every fixed step; with a 0.02 s step, velocity.y drops by 0.8 per step.
		/// </summary>
		const float gravity = -40f;
		Vector3 velocity;

		/// <summary>
		/// Set only in OnExplodeTrigger and cleared in ExplosionDecommission; the timer and impact
		/// paths check it so they stop requesting an explosion once one has arrived.
		/// </summary>
		bool explodedLocal;

		const float explosionRadius = 4f;
		const float explosionForce = 100f;
		CamShakeData camShakeData;
		const int damageMin = 25;
		const int damageMax = 50;

		Coroutine autoDestructRoutine;
		bool isInAutoDestructRoutine;

		Coroutine explosionRoutine;
		bool isInExplosionRoutine;

		TrailRenderer wormholeTrailRenderer;
		const float wormholeXYRandomRange = 2f;
		/// <summary>
		/// Used as Random.Range(x, y), so each inner path point is pushed between 1 and 5 units
		/// toward negative z.
		/// </summary>
		Vector2 wormholeZRandomRange = new Vector2(-1f, -5f);
		const float wormholeTravelTime = 0.7f;

		Coroutine wormholeRoutine;
		bool isInWormholeRoutine;
		/// <summary>
		/// Unlike isInWormholeRoutine, stays true after exit until decommission, so an explosion
		/// after a wormhole trip can still count toward the stat.
		/// </summary>
		bool wentThroughWormhole;

		Deathlineable deathlineable;


		#region Init
		void Awake ()
		{
			// BombBolt
			BombAwake();

			// View
			ViewAwake();

			// Movement
			MovementAwake();

			// Explosion
			ExplosionAwake();

			// Wormhole
			WormholeAwake();

			// Deathline
			IDeathlineableAwake();
		}

		/// <summary>
		/// Paired with the unsubscribe in OnDisable, so a pooled bomb holds exactly one RoundEnd
		/// subscription while active.
		/// </summary>
		void OnEnable ()
		{
			// Decommission
			DecommissionOnEnable();
		}

		/// <summary>
		/// The token must be read first, because every *Attached step below reads it.
		/// </summary>
		public override void Attached ()
		{
			// Token
			token = (BombToken)entity.attachToken;

			// BombBolt
			BombAttached();

			// Movement
			MovementAttached();

			// Explosion
			ExplosionAttached();

			// Wormhole
			WormholeAttached();

			// Decommission
			DecommissionAttached();
		}

		void FixedUpdate ()
		{
			// Movement
			MovementFixedUpdate();
		}
		#endregion

		#region Decommission
		void DecommissionOnEnable ()
		{
			EventManager.RoundEndEvent += OnRoundEnd;
		}

		void DecommissionAttached ()
		{
			// Only the owner runs the timer, and only for bombs spawned without contact; contact
			// bombs explode straight away in ExplosionAttached.
			if (entity.isOwner)
			{
				// Untriggered
				if (!token.contact)
				{
					StartAutoDestructRoutine(true);
				}
			}
		}

		void OnDisable ()
		{
			EventManager.RoundEndEvent -= OnRoundEnd;
			// Resetting on disable returns the pooled object to its default view, movement and
			// flags before any reuse.
			Decommission();
		}

		void OnRoundEnd ()
		{
			if (entity.isOwner)
			{
				Repool();
			}
		}

		/// <summary>
		/// Passing false only stops a running timer; passing true restarts it from zero.
		/// </summary>
		void StartAutoDestructRoutine (bool _start)
		{
			if (isInAutoDestructRoutine)
			{
				StopCoroutine(autoDestructRoutine);
				isInAutoDestructRoutine = false;
			}

			if (_start)
			{
				autoDestructRoutine = StartCoroutine(AutoDestructRoutine());
			}
		}

		IEnumerator AutoDestructRoutine ()
		{
			isInAutoDestructRoutine = true;

			yield return new WaitForSeconds(autoDestructTime);

			// Explode
			if (!explodedLocal)
			{
				// Skipped if an explosion already came in during the wait, so the timer never
				// sends a second trigger.
				state.ExplodeTrigger();
			}

			isInAutoDestructRoutine = false;
		}

		void Repool ()
		{
			StartCoroutine(RepoolRoutine());
		}

		IEnumerator RepoolRoutine ()
		{
			yield return new WaitForSeconds(poolTime);
			// Destroying through Bolt removes the entity on every peer, not just here.
			BoltNetwork.Destroy(gameObject);
		}

		void Decommission ()
		{
			StartAutoDestructRoutine(false);

			// View
			ViewDecommission();

			// Movement
			MovementDecommission();

			// Explosion
			ExplosionDecommission();

			// Wormhole
			WormholeDecommission();
		}
		#endregion

		#region Config
		void BombAwake ()
		{
			// RenderTransform
			renderTransform = transform.Find("RenderTransform");
		}

		void BombAttached ()
		{
			// Hands Bolt the transform to sync and the child RenderTransform for display.
			state.SetTransforms(state.transform, transform, renderTransform);
		}
		#endregion

		#region View
		void ViewAwake ()
		{
			// GameObject
			meshObject = transform.Find("RenderTransform/Mesh").gameObject;

			radiusObject = transform.Find("RenderTransform/Radius").gameObject;
			radiusRenderer = transform.Find("RenderTransform/Radius").GetComponent<MeshRenderer>();

			particleBombNuke = transform.Find("RenderTransform/Particle_BombNuke").GetComponent<ParticleSystem>();

			particleBombNuke.gameObject.SetActive(false);
		}

		/// <summary>
		/// Same stop-then-optionally-start pattern as StartAutoDestructRoutine.
		/// </summary>
		void StartRadiusAnimationRoutine (bool _start)
		{
			if (isInRadiusAnimationRoutine)
			{
				StopCoroutine(radiusAnimationRoutine);
				isInRadiusAnimationRoutine = false;
			}

			if (_start)
			{
				radiusAnimationRoutine = StartCoroutine(RadiusAnimationRoutine());
			}
		}

		IEnumerator RadiusAnimationRoutine ()
		{
			isInRadiusAnimationRoutine = true;
			AudioManager.instance.PlaySFX("sfx/Bomb_Nuke", gameObject);
			particleBombNuke.gameObject.SetActive(true);

			float _time = 0f;
			float _timeNormalized = 0f;

			while (_time < radiusAnimationDuration)
			{
				_timeNormalized = _time / radiusAnimationDuration;
				// Example: at _time 0.5 the shader gets 0.5; the loop can end just short of 1,
				// hence the explicit 1 after it.
				radiusRenderer.material.SetFloat("_Progress", _timeNormalized);

				_time += Time.deltaTime;
				yield return null;
			}
			radiusRenderer.material.SetFloat("_Progress", 1f);

			isInRadiusAnimationRoutine = false;
		}

		void ExplosionView ()
		{
			// Explode
			AudioManager.instance.PlaySFX("sfx/BombExplosion", gameObject);

			GameObject _explodeObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual", transform.position, Quaternion.identity);
			_explodeObject.GetComponent<Bomb_ExplodeVisual>().Init(explosionRadius, new Color(1f, 0.6f, 0f, 1f));

			// Nudged 0.05 along z, so it sits just behind the other blast visuals.
			GameObject _shockwaveObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3(0f, 0f, 0.05f), Quaternion.identity);
			_shockwaveObject.GetComponent<Shockwave>().Init(explosionRadius, 0.25f, 0.5f, true, Color.white);

			GameObject _explodeShapeVisual = ObjectPooler.GetFromPool("prefabs/particles/Particle_Shapes", transform.position, Quaternion.identity);
			_explodeShapeVisual.GetComponent<Particle_Shapes>().Init(explosionRadius);

			// Cam
			EventManager.ExplosionEvent(camShakeData);
		}

		void ViewHide ()
		{
			// The entity stays alive until Repool destroys it, so the mesh and radius are hidden
			// now.
			meshObject.SetActive(false);
			radiusObject.SetActive(false);
			particleBombNuke.Stop();
		}

		void ViewDecommission ()
		{
			// Undoes ViewHide and zeroes the shader progress for the next spawn.
			meshObject.SetActive(true);
			radiusObject.SetActive(true);
			StartRadiusAnimationRoutine(false);
			radiusRenderer.material.SetFloat("_Progress", 0f);
			particleBombNuke.gameObject.SetActive(false);
		}
		#endregion

		#region Movement
		void MovementAwake ()
		{
			// Components
			physicsController = GetComponent<PhysicsController>();
			boxCollider = GetComponent<BoxCollider>();
		}

		void MovementAttached ()
		{
			if (entity.isOwner)
			{
				// Untriggered
				if (!token.contact)
				{
					// Non-owners never simulate, so only the owner needs the thrown velocity.
					velocity = token.velocity;
				}
			}
		}

		void MovementFixedUpdate ()
		{
			if (entity.isOwner)
			{
				MovementSimulation();
			}
		}

		void MovementSimulation ()
		{
			// The flags come from the previous Simulation call; any contact zeroes velocity and
			// asks for an explosion, except during wormhole travel.
			if (physicsController.collisions.left || physicsController.collisions.right)
			{
				if (!isInWormholeRoutine)
				{
					velocity = Vector3.zero;
					Impact();
				}
			}

			if (physicsController.collisions.below || physicsController.collisions.above)
			{
				if (!isInWormholeRoutine)
				{
					velocity = Vector3.zero;
					Impact();
				}
			}

			// Gravity
			velocity.y += gravity * Time.fixedDeltaTime;

			// Simulation
			physicsController.Simulation(velocity * Time.fixedDeltaTime);
		}

		/// <summary>
		/// May run on every fixed step while collided; explodedLocal stops repeat triggers once
		/// OnExplodeTrigger has run here.
		/// </summary>
		void Impact ()
		{
			if (!explodedLocal)
			{
				state.ExplodeTrigger();
			}
		}

		void MovementDecommission ()
		{
			velocity = Vector3.zero;

			// Re-enables movement that an explosion or a wormhole trip switched off.
			physicsController.movementEnabled = true;
			physicsController.collisions.Reset();

			boxCollider.enabled = true;
		}
		#endregion

		#region Explosion
		void ExplosionAwake ()
		{
			// Values
			camShakeData.strength = 0.25f;
			camShakeData.decreaseFactor = 0f;
			camShakeData.points = 4;
			camShakeData.duration = 0.25f;
		}

		void ExplosionAttached ()
		{
			// OnExplodeTrigger
			state.OnExplodeTrigger += OnExplodeTrigger;

			// Triggered
			if (entity.isOwner)
			{
				if (token.contact)
				{
					state.ExplodeTrigger();
				}
			}
		}

		/// <summary>
		/// Runs on every peer; the collider is turned off so nothing keeps colliding, and the owner
		/// also freezes the physics movement.
		/// </summary>
		void OnExplodeTrigger ()
		{
			explodedLocal = true;

			boxCollider.enabled = false;
			StartExplosionRoutine(true);

			if (entity.isOwner)
			{
				physicsController.movementEnabled = false;
			}
		}

		void StartExplosionRoutine (bool _start)
		{
			if (isInExplosionRoutine)
			{
				StopCoroutine(explosionRoutine);
				isInExplosionRoutine = false;
			}

			if (_start)
			{
				explosionRoutine = StartCoroutine(ExplosionRoutine());
			}
		}

		/// <summary>
		/// Timeline: radius animation for one second, then effects and hiding; the owner then deals
		/// damage and starts the two-second repool.
		/// </summary>
		IEnumerator ExplosionRoutine ()
		{
			isInExplosionRoutine = true;

			StartRadiusAnimationRoutine(true);
			yield return new WaitForSeconds(radiusAnimationDuration);

			ExplosionView();
			ViewHide();

			if (entity.isOwner)
			{
				ExplosionDetection();
				Repool();
			}

			isInExplosionRoutine = false;
		}

		/// <summary>
		/// Owner only; every collider in the sphere is checked for both IHittable and IHealth, so
		/// one collider can be both hit and damaged.
		/// </summary>
		void ExplosionDetection ()
		{
			// StatsTracker stat:
			int _hits = 0;

			Collider[] _colliders = Physics.OverlapSphere(transform.position, explosionRadius);
			for (int i = 0; i < _colliders.Length; i++)
			{
				// Bomb
				IHittable _hittable = _colliders[i].GetComponent<IHittable>();
				if (_hittable != null)
				{
					_hittable.HitLocal(token.playerMatchId);
				}

				// Player
				IHealth _health = _colliders[i].GetComponent<IHealth>();
				if (_health != null)
				{
					Vector3 _closestPoint = _colliders[i].ClosestPointOnBounds(transform.position);
					// Distance is to the nearest bounds point, not the centre, so large targets
					// take damage as if closer.
					float _distance = Vector3.Distance(transform.position, _closestPoint);
					if (_distance < 0.3f)
					{
						_distance = 0f;
					}

					// Example: distance 2 remaps to 0.5, giving Lerp(25, 50, 0.5) = 37.5, cast to
					// 37; under 0.3 gives 50; 4 or more clamps to 25.
					float _damageNormalized = 1f - Mathf.Clamp(_distance.Remap(0f, explosionRadius, 0f, 1f), 0f, 1f);
					int _damage = (int)Mathf.Lerp(damageMin, damageMax, _damageNormalized);

					// Pushes away from the bomb; if the closest point equals the centre, Normalize
					// yields a zero vector and no push.
					Vector3 _force = Vector3.Normalize(_closestPoint - transform.position);

					// Register entity hit only once
					if (_health.AdjustHealthLocal(-_damage, token.playerMatchId, token.teamId, _force * explosionForce))
					{
						_hits++;

						// StatsTracker stat:
						if (wentThroughWormhole && entity.isControllerOrOwner && token.playerLocalId == 0)
						{
							StatsTracker.instance.AchHoleIn1Detection();
						}
					}
				}
			}

			// StatsTracker stat:
			if (_hits >= 2 && entity.isControllerOrOwner && token.playerLocalId == 0)
			{
				StatsTracker.instance.AchTwoBirdsOneGiganticBombDetection();
			}
		}

		void ExplosionDecommission ()
		{
			// Clears the explosion flag and stops any pending explosion so a reused bomb can
			// explode again.
			explodedLocal = false;
			StartExplosionRoutine(false);
		}
		#endregion

		#region Wormhole
		void WormholeAwake ()
		{
			// TrailRenderer
			wormholeTrailRenderer = transform.Find("RenderTransform/WormholeTrail").GetComponent<TrailRenderer>();
		}

		void WormholeAttached ()
		{
			// OnEnterWormhole
			state.OnWormholeEnterTrigger += OnWormholeEnterTrigger;

			// OnExitWormhole
			state.OnWormholeExitTrigger += OnWormholeExitTrigger;
		}

		/// <summary>
		/// Owner only; a call during an ongoing trip is ignored.
		/// </summary>
		public void EnterWormhole (Vector3 _wormholeEnter, Vector3 _wormholeExit)
		{
			if (entity.isOwner)
			{
				if (!isInWormholeRoutine)
				{
					wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
				}
			}
		}

		/// <summary>
		/// Seven path points: current position, entrance at z 0, four points at 20/40/60/80% of the
		/// entrance–exit distance measured from the current position, then exit at z 0. Example:
		/// entrance (0,0), exit (10,0) gives points at +2, +4, +6 and +8 along x before jitter.
		/// </summary>
		IEnumerator WormholeRoutine (Vector3 _wormholeEnter, Vector3 _wormholeExit)
		{
			isInWormholeRoutine = true;
			wentThroughWormhole = true;

			// Enter
			state.WormholeEnterTrigger();

			// Velocity
			Vector3 _velocityLocal = velocity;

			// Path
			Vector3[] _path = new Vector3[7];
			float _distance = Vector3.Distance(_wormholeEnter, _wormholeExit);
			Vector3 _dir = Vector3.Normalize(_wormholeExit - _wormholeEnter);
			_path[0] = transform.position;
			_path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
			_path[2] = transform.position + _dir * (_distance * 0.2f);
			_path[3] = transform.position + _dir * (_distance * 0.4f);
			_path[4] = transform.position + _dir * (_distance * 0.6f);
			_path[5] = transform.position + _dir * (_distance * 0.8f);
			_path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);

			// Path -> Random offset
			for (int i = 2; i <= 5; i++)
			{
				float _randomX = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
				float _randomY = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
				float _randomZ = Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);
				
				_path[i] = _path[i] + new Vector3(_randomX ,_randomY, _randomZ);
			}

			// Move
			physicsController.movementEnabled = false;
			iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", _path, "movetopath", true, "orienttopath", false, "time", wormholeTravelTime, "easetype", "easeOutQuad"));
			// The extra 0.05 s lets the 0.7 s tween finish before position and rotation are
			// snapped.
			yield return new WaitForSeconds(wormholeTravelTime + 0.05f);

			// Exit
			state.WormholeExitTrigger();
			// The inner path points leave z offsets and the tween may tilt the bomb, so both are
			// flattened back to the play plane.
			transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
			transform.rotation = Quaternion.Euler(0f, 0f, 0f);
			physicsController.movementEnabled = true;
			velocity = _velocityLocal;
			isInWormholeRoutine = false;
		}

		/// <summary>
		/// Triggers run on every peer, so the collider, sound and trail change everywhere.
		/// </summary>
		void OnWormholeEnterTrigger ()
		{
			boxCollider.enabled = false;
			AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);
			wormholeTrailRenderer.enabled = true;
		}

		void OnWormholeExitTrigger ()
		{
			boxCollider.enabled = true;
			wormholeTrailRenderer.enabled = false;
		}

		void WormholeDecommission ()
		{
			// A trip cut short by disabling also needs its trail turned off, since
			// OnWormholeExitTrigger never runs.
			if (isInWormholeRoutine)
			{
				StopCoroutine(wormholeRoutine);
				isInWormholeRoutine = false;
				wormholeTrailRenderer.enabled = false;
			}
			wentThroughWormhole = false;
		}
		#endregion

		#region IDeathlineable
		private void IDeathlineableAwake ()
		{
			// Deathline
			deathlineable = GetComponent<Deathlineable>();
			// Plain assignment replaces any handler already stored in HitDeathlineEvent.
			deathlineable.HitDeathlineEvent = OnHitDeathline;
		}

		void OnHitDeathline ()
		{
			// Explode
			if (entity.isOwner)
			{
				// Only the owner sends the trigger; the explosion itself is handled by
				// OnExplodeTrigger on each peer.
				state.ExplodeTrigger();
			}
		}
		#endregion
	}
}
