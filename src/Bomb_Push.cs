/*
 * A networked push-back bomb that falls under simulated gravity on its owner and explodes on a
 * collision, a timeout, a contact spawn or a deathline hit. On explosion it pushes nearby
 * forceables and damages whatever sits at its centre. Awake caches components for each concern,
 * and Attached reads the spawn token and hooks the Bolt state triggers. Raising the state's
 * explode trigger leads to OnExplodeTrigger, which plays the visuals on every peer but applies
 * force, damage and destruction only on the owner. OnDisable resets each concern so the pooled
 * object can spawn again, and wormhole travel suspends physics while an iTween path moves the
 * bomb.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{	
	public class Bomb_Push : Bolt.EntityEventListener<IBombState>, IWormholeable
	{
		BombToken token;
		
		/// <summary>
		/// Seconds RepoolRoutine waits after Repool is called before the entity is destroyed.
		/// </summary>
		const float repoolTime=2f;
		/// <summary>
		/// Seconds after a non-contact spawn before the owner raises the explode trigger itself,
		/// unless the bomb has already exploded.
		/// </summary>
		const float autoDestructTime = 3f;
		Coroutine autoDestructRoutine;
		/// <summary>
		/// Lets StartAutoDestructRoutine stop the timer only while it is actually running.
		/// </summary>
		bool isInAutoDestructRoutine=false;

		#region View
		Transform renderTransform;
		GameObject bombMeshObject;
		GameObject bombRadiusObject;
		Material bombRadiusMaterial;
		SkinnedMeshRenderer bombRenderer;

		[SerializeField] Color radiusColor;
		int hash_Progress;
		#endregion

		#region Movement
		//PRIVATE VARS
		PhysicsController physicsController;
		BoxCollider boxCollider;

		/// <summary>
		/// Added to velocity.y every fixed step, so a bomb thrown flat is falling at 40 units per
		/// second after one second.
		/// </summary>
		const float gravity=-40f;
		
		Vector3 velocity;
		#endregion

		#region Explosion
		/// <summary>
		/// The push sphere; the force inside it scales between pushForceMin and pushForceMax by
		/// closeness.
		/// </summary>
		const float forceRadius = 4f;
		const float pushForceMin = 15f;
		const float pushForceMax = 25f;

		/// <summary>
		/// Only colliders this close to the centre take the negative health adjustment below.
		/// </summary>
		const float damageRadius = 0.3f;
		const int damage = -10;

		const float explosionTime=0.25f;
		const float explosionForce=100f;

		//PRIVATE VARS
		bool explodedLocal = false;

		CamShakeData camShakeData;
		#endregion

		#region Wormhole
		TrailRenderer wormholeTrail;

		const float wormholeXYRandomRange=2f;
		/// <summary>
		/// The z offset for the middle path points; Random.Range returns values between -5 and -1.
		/// </summary>
		Vector2 wormholeZRandomRange=new Vector2(-1,-5);
		const float wormholeTravelTime=0.7f;

		Coroutine wormholeRoutine;
		bool isInWormholeRoutine=false;

		/// <summary>
		/// Stays true until WormholeDecommission, so any explosion after a wormhole trip can count
		/// toward the StatsTracker detection.
		/// </summary>
		bool wentThroughWormhole=false;
		#endregion

		#region Acqua Alta
		Deathlineable deathlineable;
		#endregion
		#region Code


		private void Awake()
		{
			BombAwake();
			ViewAwake();
			MovementAwake();
			ExplosionAwake();
			WormholeAwake();
			IDeathlineableAwake();
		}

		/// <summary>
		/// This subscription is paired with the unsubscription in OnDisable, so a pooled object
		/// never holds two handlers.
		/// </summary>
		void OnEnable()
		{
			DecommissionOnEnable();
		}
		

        public override void Attached()
        {
			// Read first because the Attached steps below branch on token.contact and
			// token.velocity.
			token = (BombToken)entity.attachToken;
			BombAttached();
			MovementAttached();
			ExplosionAttached();
			WormholeAttached();
			DecommissionAttached();
		}

		void FixedUpdate()
		{
			MovementFixedUpdate();
		}

		#region Decommission

		void DecommissionOnEnable()
		{
			EventManager.RoundEndEvent += OnRoundEnd;
		}
		void DecommissionAttached()
		{
			// Only a bomb spawned without contact gets the timeout, because a contact spawn
			// explodes at once in ExplosionAttached.
			if (entity.isOwner && !token.contact)
			{
				StartAutoDestructRoutine(true);
			}
		}

		void OnDisable()
		{
			EventManager.RoundEndEvent -= OnRoundEnd;
			Decommission();
		}
		void OnRoundEnd()
		{
			// Hides the bomb on every peer, while only the owner schedules the network destroy.
			ViewHide();
			if (entity.isOwner)
			{
				Repool();
			}
		}

		/// <summary>
		/// Always cancels a running timer first, so passing false just cancels and passing true
		/// restarts the countdown from zero.
		/// </summary>
		void StartAutoDestructRoutine(bool _start)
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
		IEnumerator AutoDestructRoutine()
		{
			isInAutoDestructRoutine = true;
			yield return new WaitForSeconds(autoDestructTime);
			// Skips the trigger if an impact already exploded the bomb, and sets the flag before
			// raising the trigger so it fires only once here.
			if (!explodedLocal)
			{
				explodedLocal = true;
				state.ExplodeTrigger();
			}			
			isInAutoDestructRoutine = false;
		}

		void Repool()
		{
			StartCoroutine(RepoolRoutine());
		}

		IEnumerator RepoolRoutine()
		{
			yield return new WaitForSeconds(repoolTime);
			BoltNetwork.Destroy(gameObject);
		}

		/// <summary>
		/// Runs from OnDisable and puts every concern back to its spawn state for reuse.
		/// </summary>
		void Decommission()
		{
			StartAutoDestructRoutine(false);
			MovementDecommission();
			ExplosionDecommission();
			ViewDecommission();
			WormholeDecommission();
		}
		#endregion

		#region Bomb
		void BombAwake()
		{
			renderTransform = transform.Find("RenderTransform");
		}

		void BombAttached()
		{
			// Registers the render child with the Bolt transform state, which carries the owner's
			// position to other peers.
			state.SetTransforms(state.transform, transform, renderTransform);
		}
		#endregion

		#region View
		void ViewAwake()
		{
			bombMeshObject = transform.Find("RenderTransform/Mesh").gameObject;
			bombRadiusObject = transform.Find("RenderTransform/BombRadius").gameObject;

			bombRadiusMaterial = bombRadiusObject.GetComponent<MeshRenderer>().material;
			bombRenderer = transform.Find("RenderTransform/Mesh/bombPushBack").GetComponent<SkinnedMeshRenderer>();
			hash_Progress = Shader.PropertyToID("_Progress");
		}

		void ExplodeView()
		{
			AudioManager.instance.PlaySFX("sfx/Bomb_Pushback", gameObject);

			StartCoroutine(BombRadiusAnimationRoutine());

			// The shockwave spawns 0.05 further along z than the bomb.
			GameObject _shockwave = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3(0, 0, 0.05f), Quaternion.identity);
			// The shockwave is sized to forceRadius and lasts explosionTime, matching the push
			// area and the radius fade.
			_shockwave.GetComponent<Shockwave>().Init(forceRadius, explosionTime, explosionTime, false, Color.white);
			ObjectPooler.GetFromPool("prefabs/particles/Particle_BombPushBack", transform.position, Quaternion.identity);

			EventManager.ExplosionEvent(camShakeData);
		}

		/// <summary>
		/// Fades _Progress from 0.1 to 0 over explosionTime: at 0.125 s the normalized time is 0.5,
		/// giving 0.05. It then forces 0 and hides the bomb.
		/// </summary>
		IEnumerator BombRadiusAnimationRoutine()
		{
			float _time = 0;
			float _timeNormalized = 0;

			while (_time < explosionTime)
			{
				_timeNormalized = _time / explosionTime;
				bombRadiusMaterial.SetFloat(hash_Progress, Mathf.Lerp(0.1f, 0, _timeNormalized));
				_time += Time.deltaTime;
				yield return null;
			}
			bombRadiusMaterial.SetFloat(hash_Progress, 0);
			ViewHide();
			if (entity.isOwner)
			{
				Repool();
			}
		}

		void ViewHide()
		{
			bombMeshObject.SetActive(false);
			bombRadiusObject.SetActive(false);
		}		

		void ViewDecommission()
		{
			bombMeshObject.SetActive(true);
			bombRadiusObject.SetActive(true);
		}

		#endregion


		#region Movement

		void MovementAwake()
		{
			physicsController = GetComponent<PhysicsController>();
			boxCollider = GetComponent<BoxCollider>();
		}

		void MovementAttached()
		{
			if (entity.isOwner && !token.contact)
			{
				velocity = token.velocity;
			}
		}

		void MovementFixedUpdate()
		{
			// Only the owner simulates, and other peers follow the synced transform.
			if (entity.isOwner)
			{
				MovementSimulation();
			}
		}

		void MovementSimulation()
		{
			// Any side or vertical contact stops the bomb and requests an explosion, except during
			// wormhole travel.
			if(physicsController.collisions.left || physicsController.collisions.right)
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
			// Gravity is applied after the collision checks, so a stopped bomb still moves one
			// step of -40 times fixedDeltaTime downward.
			velocity.y += gravity * Time.fixedDeltaTime;
			physicsController.Simulation(velocity * Time.fixedDeltaTime);
		}

		void Impact()
		{
			if (!explodedLocal)
			{
				state.ExplodeTrigger();
			}			
		}

		void MovementDecommission()
		{
			// Re-enables movement and the collider, which an explosion or a wormhole trip may have
			// left off.
			velocity = Vector3.zero;
			physicsController.movementEnabled = true;
			physicsController.collisions.Reset();
			boxCollider.enabled = true;
		}

		#endregion

		#region Explosion
		void ExplosionAwake()
		{
			camShakeData.strength = 0.1f;
			camShakeData.decreaseFactor = 0;
			camShakeData.points = 3;
			camShakeData.duration = explosionTime;
		}

		void ExplosionAttached()
		{
			// Subscribed on every peer so all of them play the explosion view.
			state.OnExplodeTrigger += OnExplodeTrigger;

			// A contact spawn explodes immediately on the owner.
			if (entity.isOwner && token.contact)
			{
				state.ExplodeTrigger();				
			}
		}

		void OnExplodeTrigger()
		{
			explodedLocal = true;
			// The collider is turned off on every peer so the spent bomb stops colliding.
			boxCollider.enabled = false;

			ExplodeView();

			
			if (entity.isOwner)
			{
				// Freezes the owner's simulation so the bomb stays where it exploded until it is
				// destroyed.
				physicsController.movementEnabled = false;

				// Push events go out before the damage pass.
				ForceableDetection();
				ExplosionDetection();
				Repool();
			}
		}

		void ExplosionDetection()
        {
			// A single collider can be both IHealth and IHittable, and both are handled.
			Collider[] _hittableColliders = Physics.OverlapSphere(transform.position, damageRadius);
			for (int i = 0; i < _hittableColliders.Length; i++)
			{
				IHealth _hittableHealth = _hittableColliders[i].GetComponent<IHealth>();
				if (_hittableHealth != null)
				{
					Vector3 _toHittableFromPush = Vector3.Normalize(_hittableHealth.GetPosition() - transform.position);
					// The StatsTracker call needs four conditions: the damage call returns true,
					// the bomb went through a wormhole, this peer controls or owns the entity, and
					// playerLocalId is 0.
					if (_hittableHealth.AdjustHealthLocal(damage, token.playerMatchId, token.teamId, _toHittableFromPush * explosionForce) && wentThroughWormhole && entity.isControllerOrOwner && token.playerLocalId == 0)
                    {
						StatsTracker.instance.AchHoleIn1Detection();
					}
				}

				IHittable _hittable = _hittableColliders[i].GetComponent<IHittable>();
				if (_hittable != null)
				{
					_hittable.HitLocal(token.playerMatchId);
				}
			}
		}

		void ForceableDetection()
		{
			Collider[] _hittableColliders = Physics.OverlapSphere(transform.position, forceRadius);
			foreach (var hittable in _hittableColliders)
			{
				IForceable _forceableComponent = hittable.GetComponent<IForceable>();
				if (_forceableComponent != null)
				{
					Vector3 _toForceableFromExplosion = Vector3.Normalize(_forceableComponent.GetPosition() - transform.position);

					float hittableDistance = Vector3.Distance(transform.position, _forceableComponent.GetPosition());
					// Targets inside damageRadius count as distance 0, so they get the strongest
					// push.
					if (hittableDistance < damageRadius)
					{
						hittableDistance = 0;
					}

					// The value is clamped to 0..1 and inverted: 1 gives 25, 0 gives 15, and 0.5
					// gives 20 through the Lerp.
					float distanceNormalized = 1 - Mathf.Clamp(hittableDistance.Remap(0, forceRadius, 0, 1), 0, 1);		
					float pushForceAdjusted = Mathf.Lerp(pushForceMin, pushForceMax, distanceNormalized);

					IForceableAddForceEvent _forceEvent = IForceableAddForceEvent.Create();
					_forceEvent.entity = _forceableComponent.GetEntity();
					_forceEvent.force = _toForceableFromExplosion * pushForceAdjusted;
					// Sent as a network event to the forceable's entity, carrying a direction, a
					// force and the thrower's match id.
					_forceEvent.reset = true;
					_forceEvent.forcerId = 2;
					_forceEvent.forcerMatchId = token.playerMatchId;
					_forceEvent.jump = false;
					_forceEvent.resetState = true;
					_forceEvent.Send();
				}
			}
		}
		
		void ExplosionDecommission()
		{
			explodedLocal = false;
		}

		#endregion

		#region Wormhole
		void WormholeAwake()
		{
			wormholeTrail = transform.Find("RenderTransform/WormholeTrail").GetComponent<TrailRenderer>();
		}

		void WormholeAttached()
		{
			state.OnWormholeEnterTrigger += OnWormholeEnterTrigger;
			state.OnWormholeExitTrigger += OnWormholeExitTrigger;
		}

		public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
		{
			// Calls made while the bomb is already travelling are ignored.
			if (!isInWormholeRoutine)
			{
				wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
			}
		}

		IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
		{
			isInWormholeRoutine = true;
			wentThroughWormhole = true;
			state.WormholeEnterTrigger();

			// The velocity is saved so the bomb resumes its flight after the exit.
			Vector3 _preWormholeVelocity = velocity;

			//BEZIER
			Vector3[] _bezierPoints = new Vector3[7];
			float _wormholeDistance=Vector3.Distance(_wormholeEnter, _wormholeExit);
			Vector3 _wormholeDistanceNormalized=Vector3.Normalize(_wormholeExit-_wormholeEnter);


			// Seven points are used: the start, the entry at z 0, four points spaced along the
			// straight line from the current position, and the exit at z 0.
			_bezierPoints[0]=transform.position;
			_bezierPoints[1]=new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0);
			_bezierPoints[2]=transform.position + (_wormholeDistanceNormalized*(_wormholeDistance*0.2f));
			_bezierPoints[3]=transform.position + (_wormholeDistanceNormalized*(_wormholeDistance*0.4f));
			_bezierPoints[4]=transform.position + (_wormholeDistanceNormalized*(_wormholeDistance*0.6f));
			_bezierPoints[5]=transform.position + (_wormholeDistanceNormalized*(_wormholeDistance*0.8f));
			_bezierPoints[6]=new Vector3(_wormholeExit.x, _wormholeExit.y, 0);

			// Only the four middle points are jittered, by up to ±2 in x and y and between -5 and
			// -1 in z.
			for (int i = 2; i <= 5; i++)
			{
				float _randomX=Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
				float _randomY=Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
				float _randomZ=Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);

				_bezierPoints[i]+=new Vector3(_randomX, _randomY, _randomZ);
			}

			// Physics is disabled so iTween alone moves the transform along the path.
			physicsController.movementEnabled=false;

			iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", _bezierPoints, "movetopath", true, "orienttopath", false, "time", wormholeTravelTime, "easetype", "easeOutQuad"));

			// Waits 0.05 s past the tween time so the path has finished before the bomb is snapped
			// back to the plane.
			yield return new WaitForSeconds(wormholeTravelTime + 0.05f);
			state.WormholeExitTrigger();
			// Flattens z to 0 and clears the rotation.
			transform.position=new Vector3(transform.position.x, transform.position.y, 0);
			transform.rotation=Quaternion.Euler(0,0,0);

			physicsController.movementEnabled=true;
			velocity=_preWormholeVelocity;
			isInWormholeRoutine=false;
		}

		void OnWormholeEnterTrigger()
		{
			// Disabling the collider during transit stops collisions from ending the trip.
			boxCollider.enabled = false;
			AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);
			bombRadiusMaterial.SetColor("_Color", Color.black);
			wormholeTrail.enabled=true;
			bombRenderer.material.SetColor("_Color", Color.black);
		}
		
		void OnWormholeExitTrigger()
		{
			boxCollider.enabled = true;
			bombRadiusMaterial.SetColor("_Color", radiusColor);
			wormholeTrail.enabled=false;
			bombRenderer.material.SetColor("_Color", Color.white);
		}

		void WormholeDecommission()
		{
			// If the trip is cut short, this restores the colours and trail that the exit trigger
			// would have reset; MovementDecommission re-enables physics and the collider.
			if (isInWormholeRoutine)
			{
				StopCoroutine(wormholeRoutine);
				isInWormholeRoutine = false;
				bombRadiusMaterial.SetColor("_Color", radiusColor);
				wormholeTrail.enabled = false;
				bombRenderer.material.SetColor("_Color", Color.white);
			}
			wentThroughWormhole=false;
		}
		#endregion

		#region Acqua Alta Tracking

		void IDeathlineableAwake()
		{
			deathlineable = GetComponent<Deathlineable>();
			// Plain assignment, so this handler replaces any previous one.
			deathlineable.HitDeathlineEvent = OnHitDeathline;
		}

		void OnHitDeathline()
		{
			// Only the owner raises the trigger, which keeps the explosion authoritative.
			if (entity.isOwner)
			{
				state.ExplodeTrigger();
			}
		}

		#endregion
		#endregion

	}
}
