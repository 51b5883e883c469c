/*
 * A networked bouncing bomb. The owning peer simulates its flight with gravity and wall bounces
 * and fires the shared explode trigger. That trigger fires when impacts run out, a player is
 * touched, the auto-destruct timer expires, a deathline is hit, or the attach token reports
 * contact. Every peer reacts to the trigger by playing effects and hiding the view, but only the
 * owner applies area damage and schedules network destruction. Wormhole travel suspends physics
 * and tweens the bomb along a jittered path. OnDisable resets all per-life state, so the next
 * enable starts from impactLimit, no explosion flag and normal visuals.
 */
using Bolt;
using UnityEngine;
using System.Collections;

namespace balmy
{

    public class Bomb_Bouncy : EntityEventListener<IBombState>, IWormholeable
    {

		private BombToken token;
		/// <summary>
		/// Delay in seconds between the owner deciding to remove the bomb (explosion or round end)
		/// and BoltNetwork.Destroy.
		/// </summary>
		private const float repoolTime = 2f;

		//View
		private Transform renderTransform;
		private GameObject meshObject;
		private GameObject radiusObject;
		private MeshRenderer radiusRenderer;
		private TrailRenderer trailRenderer;
		[SerializeField]
		private Color radiusColor;

		//Movement
		private PhysicsController physicsController;
		private BoxCollider boxCollider;
		/// <summary>
		/// Counts down in Impact; MovementDecommission restores it to impactLimit for the next
		/// life.
		/// </summary>
		private int impactsRemaining = impactLimit;
		private const float gravity = -40f;
		private Vector3 velocity;
		private const float bounciness = 1f;
		private const int impactLimit = 5;

		//Explosion
		private const float explosionForce = 100f;
		private bool explodedLocal;
		private const float autoDestructTime = 3f;
		private CamShakeData camShakeData;
		private Coroutine autoDestructRoutine;
		private bool isInAutoDestructRoutine;
		private const int damageMin = 25;
		private const int damageMax = 50;

		//Wormhole
		private TrailRenderer wormholeTrail;
		/// <summary>
		/// Z offset range for the middle wormhole path points; both ends are negative, so those
		/// points are pushed to negative z before being flattened again on exit.
		/// </summary>
		private Vector2 wormholeZRandomRange = new Vector2(-1f, -5f);
		[SerializeField]
		private Color radiusColorWormhole;
		private const float wormholeXYRandomRange = 2f;
		private const float wormholeTravelTime = 0.7f;
		private Coroutine wormholeRoutine;
		private bool isInWormholeRoutine;
		private bool wentThroughWormhole;

		// Deathline
		private Deathlineable deathlineable;



		void Awake()
        {
            BombAwake();
			ViewAwake();
			MovementAwake();
			ExplosionAwake();
			WormholeAwake();
            IDeathlineableAwake();
		}

		void OnEnable()
        {
            DecommissionOnEnable();
		}

		public override void Attached()
        {
			// The token must be read first, because the view, movement and explosion setup below
			// all read radiusSize, velocity or contact from it.
			token = entity.attachToken as BombToken;
            BombAttached();
			ViewAttached();
			MovementAttached();
			ExplosionAttached();
			WormholeAttached();
			DecommissionAttached();
		}

        void FixedUpdate()
        {
            MovementFixedUpdate();
        }

        void DecommissionOnEnable()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        void DecommissionAttached()
        {
            // Only the owner runs the timer; it fires ExplodeTrigger through the state, so remote
            // peers still see the explosion.
            if(entity.isOwner) StartAutoDestructRoutine(true);
        }

        void OnDisable()
        {
            EventManager.RoundEndEvent -= OnRoundEnd;
            Decommission();
		}

        void OnRoundEnd()
        {
            ViewHide();
            // Every peer hides the mesh immediately, but only the owner destroys the entity, after
            // repoolTime.
            if(entity.isOwner) Repool();
        }

        /// <summary>
        /// Always cancels a running timer first, so passing false simply stops it and passing true
        /// restarts the full autoDestructTime countdown.
        /// </summary>
        void StartAutoDestructRoutine(bool _start)
        {
            if(isInAutoDestructRoutine)
            {
                StopCoroutine(autoDestructRoutine);
                isInAutoDestructRoutine = false;
            }

            if(_start) autoDestructRoutine = StartCoroutine(AutoDestructRoutine());
        }

        IEnumerator AutoDestructRoutine()
        {
            isInAutoDestructRoutine = true;
            yield return new WaitForSeconds(autoDestructTime);
            // Skipped when an impact, player hit or deathline already exploded the bomb during the
            // wait.
            if(!explodedLocal) state.ExplodeTrigger();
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

        void Decommission()
        {
            StartAutoDestructRoutine(false);
            ViewDecommission();
			MovementDecommission();
			ExplosionDecommission();
            WormholeDecommission();
		}

        void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }

        void BombAttached()
        {
            // Links the networked transform to this object while using RenderTransform as the
            // rendered child.
            state.SetTransforms(state.transform, transform, renderTransform);
        }

        void ViewAwake()
        {
            meshObject = transform.Find("RenderTransform/Mesh").gameObject;
            radiusObject = transform.Find("RenderTransform/Radius").gameObject;
            radiusRenderer = radiusObject.GetComponent<MeshRenderer>();
            trailRenderer = transform.Find("RenderTransform/Trail").GetComponent<TrailRenderer>();
        }

        void ViewAttached()
        {
            // The radius mesh is scaled to twice radiusSize per axis, e.g. radiusSize 3 gives
            // scale 6, so a unit mesh matches the explosion diameter.
            radiusObject.transform.localScale = new Vector3(2f, 2f, 2f) * token.radiusSize;
        }

        void ExplosionView()
        {
            AudioManager.instance.PlaySFX("sfx/BombExplosion", gameObject);

            GameObject visual = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual", transform.position, Quaternion.identity);
            visual.GetComponent<Bomb_ExplodeVisual>().Init(token.radiusSize, new Color(255f/255f, 153f/255f, 0f, 255f/255f));

            GameObject shockwave = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3(0f, 0f, 0.05f), Quaternion.identity);
            shockwave.GetComponent<Shockwave>().Init(token.radiusSize, 0.08f, 0.5f, true, Color.white);
            
			GameObject boxParticles = ObjectPooler.GetFromPool("prefabs/particles/Particle_BouncyShapes", transform.position, Quaternion.identity);
			boxParticles.GetComponent<Particle_Shapes>().Init(token.radiusSize);

            // Camera shake
            EventManager.ExplosionEvent(camShakeData);
        }

        void ViewHide()
        {
            meshObject.SetActive(false);
            radiusObject.SetActive(false);
            trailRenderer.enabled = false;
        }

        void ViewDecommission()
        {
            meshObject.SetActive(true);
            radiusObject.SetActive(true);
            trailRenderer.enabled = true;
        }

        void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
            boxCollider = GetComponent<BoxCollider>();
        }
        
		void MovementAttached()
		{
			// With contact set, the bomb explodes in ExplosionAttached, so its velocity stays at
			// the zero left by MovementDecommission.
			if(entity.isOwner && !token.contact)
			{
                velocity = token.velocity;
			}
		}

		void MovementFixedUpdate()
		{
			// Only the owner simulates; other peers receive position through the state transform.
			if(entity.isOwner)
			{
                MovementSimulation();
                DetectPlayer();
			}
		}

		void MovementSimulation()
		{
            // Horizontal and vertical checks are separate, so a corner hit flips both axes and
            // costs two impacts in one step.
            if(physicsController.collisions.left || physicsController.collisions.right)
            {
                if(!isInWormholeRoutine)
                {
                    // bounciness 1 reverses direction with no speed loss.
                    velocity.x *= -bounciness;
                    Impact();
                }
            }
            
            if(physicsController.collisions.below || physicsController.collisions.above)
            {
                if(!isInWormholeRoutine)
                {
                    velocity.y *= -bounciness;
				    Impact();
                }
            }
            
            // Gravity is added after the bounce check, e.g. at a 0.02 s step velocity.y drops by
            // 0.8 per step.
            velocity.y += gravity * Time.fixedDeltaTime;
			physicsController.Simulation(velocity * Time.fixedDeltaTime);
		}

        void Impact()
        {
            // Pre-decrement with impactLimit 5: impacts one to four go to 4, 3, 2 and 1 and play
            // the bounce sound, and the fifth reaches 0 and explodes.
            if(--impactsRemaining < 1)
            {
                if(!explodedLocal) state.ExplodeTrigger();
            }
            else
            {
                // Sent as an entity event so every peer plays the bounce sound through OnEvent.
                PlaySFXEntityEvent pse = PlaySFXEntityEvent.Create(entity);
                pse.sfxId = "sfx/Bomb_Bounce";
                pse.Send();
            }
        }


        void DetectPlayer()
		{
			if(physicsController.collisions.hitInfo.collider != null)
			{
				// Touching a player explodes the bomb at once, unless it is already exploded or
				// travelling through a wormhole.
				if(physicsController.collisions.hitInfo.collider.gameObject.tag == "Player" && !explodedLocal && !isInWormholeRoutine)
				{
					state.ExplodeTrigger();
				}
			}
		}

        void MovementDecommission()
        {
            // Restores everything that OnExplodeTrigger and the wormhole routine switch off.
            velocity = Vector3.zero;
            physicsController.movementEnabled = true;
            boxCollider.enabled = true;
            physicsController.collisions.Reset();
            impactsRemaining = impactLimit;
        }

        void ExplosionAwake()
        {
			camShakeData.strength = 0.1f;
			camShakeData.decreaseFactor = 0f;
			camShakeData.points = 3;
			camShakeData.duration = 0.25f;
		}

        void ExplosionAttached()
        {
            // Subscribed on every peer, so effects play everywhere while damage stays owner-only.
            state.OnExplodeTrigger += OnExplodeTrigger;
            
            if(entity.isOwner && token.contact)
            {
                state.ExplodeTrigger();
            }
        }

        void OnExplodeTrigger()
        {
            // Set before anything else so later triggers from impacts, timers or player contact
            // are ignored.
            explodedLocal = true;
            boxCollider.enabled = false;
            ExplosionView();
            ViewHide();
            
            if(entity.isOwner)
            {
                // Movement is frozen so the bomb stays at the blast point during the repool delay.
                physicsController.movementEnabled = false;
                ExplosionDetection();
                Repool();
            }
        }

		void ExplosionDetection()
		{
			Collider[] hit = Physics.OverlapSphere(transform.position, token.radiusSize);
			for(int i = 0; i < hit.Length; i++)
			{
                IHittable h = hit[i].GetComponent<IHittable>();
                // Any collider with an IHittable is notified of the team, whether or not it also
                // takes damage.
                if(h != null) h.HitLocal(token.teamId);

				IHealth damageable = hit[i].GetComponent<IHealth>();
				if(damageable != null)
				{
					// Calculate Damage
					Vector3 pointOnBounds = hit[i].ClosestPointOnBounds(transform.position);
                    float dist = Vector3.Distance(transform.position, pointOnBounds);
                    // Distance is measured to the collider's closest bounds point, not its centre,
                    // so large targets count as closer.
                    if(dist < 0.3f) dist = 0; // Full damage on a direct hit
					float t = 1f - Mathf.Clamp(ExtensionMethods.Remap(dist, 0f, token.radiusSize, 0f, 1f), 0f, 1f);
					// t is clamped to 0..1, giving damage from damageMin 25 to damageMax 50; the
					// int cast truncates, e.g. t 0.5 gives 37.5 and deals 37.
					int damage = (int)Mathf.Lerp(damageMin, damageMax, t);

					// Calculate Knockback
					Vector3 direction = Vector3.Normalize(pointOnBounds - transform.position);

					bool dead = damageable.AdjustHealthLocal(-damage, token.playerMatchId, token.teamId, direction * explosionForce);

                    // Counts toward the stat only when this hit killed the target after a wormhole
                    // trip, on the controlling or owning peer, with playerLocalId 0.
                    if (dead && wentThroughWormhole && entity.isControllerOrOwner && token.playerLocalId == 0)
                    {
                        StatsTracker.instance.AchHoleIn1Detection();
                    }
                 }
			}
		}

		void ExplosionDecommission()
		{
			explodedLocal = false;
		}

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
            // Ignored on non-owners and while a trip is already running, so overlapping wormholes
            // cannot stack routines.
            if(entity.isOwner && !isInWormholeRoutine)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;
            wentThroughWormhole = true;
            state.WormholeEnterTrigger();

            // Velocity is saved so the bomb leaves the exit moving as it entered.
            Vector3 storedVelocity = velocity;

            // The path runs from the current position to the entry at z 0, then through four
            // points at 20, 40, 60 and 80 percent of the entry-to-exit distance, measured from the
            // current position, and ends at the exit at z 0.
            Vector3[] wormholePath = new Vector3[7];
            float distance = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 direction = Vector3.Normalize(_wormholeExit - _wormholeEnter);

            wormholePath[0] = transform.position;
            wormholePath[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
            wormholePath[2] = transform.position + direction * (distance * 0.2f);
            wormholePath[3] = transform.position + direction * (distance * 0.4f);
            wormholePath[4] = transform.position + direction * (distance * 0.6f);
            wormholePath[5] = transform.position + direction * (distance * 0.8f);
            wormholePath[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);
            // Only the interior points 2 to 5 are jittered, by up to 2 units in x and y plus a
            // negative z offset, so the path still starts and ends exactly.
            for(int i = 2; i <= 5; i ++)
            {
                float randomX = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float randomY = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float randomZ = Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);
                wormholePath[i] += new Vector3(randomX, randomY, randomZ);
            }

            physicsController.movementEnabled = false;
            iTween.MoveTo(
                gameObject, 
                iTween.Hash(
                    "name", "wormhole",
                    "path", wormholePath,
                    "movetopath", true,
                    "orienttopath", false,
                    "time", wormholeTravelTime,
                    "easetype", "easeOutQuad"
                )
            );

            // The wait is slightly longer than the 0.7 s tween, so the exit runs after the
            // movement has finished.
            yield return new WaitForSeconds(0.75f);
            state.WormholeExitTrigger();

            // The tween moves through negative z, so z and rotation are reset before physics
            // resumes in the gameplay plane.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            physicsController.movementEnabled = true;
            velocity = storedVelocity;
            isInWormholeRoutine = false;
        }

        void OnWormholeEnterTrigger()
        {
            // The collider is off during travel so physics contacts do not act on the bomb
            // mid-path.
            boxCollider.enabled = false;

            // Audio
            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);

            // Visual
            radiusRenderer.material.SetColor("_Color", radiusColorWormhole);
            trailRenderer.enabled = false;
            wormholeTrail.enabled = true;
        }

        void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;

            // Visual
            radiusRenderer.material.SetColor("_Color", radiusColor);
            trailRenderer.enabled = true;
            wormholeTrail.enabled = false;
        }

        void WormholeDecommission()
        {
            // Stopping the routine skips its exit step, so the visuals it would have restored are
            // reset here directly.
            if(isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);
                isInWormholeRoutine = false;
                radiusRenderer.material.SetColor("_Color", radiusColor);
                trailRenderer.enabled = true;
                wormholeTrail.enabled = false;
            }

            // Cleared every time, so the stat check in ExplosionDetection only counts a wormhole
            // used in the current life.
            wentThroughWormhole = false;
        }

        void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            // Assignment replaces any handler already stored on the Deathlineable component rather
            // than adding to it.
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }

        void OnHitDeathline()
        {
            if(entity.isOwner) state.ExplodeTrigger();
        }


		public override void OnEvent(PlaySFXEntityEvent evnt)
		{
			// Receives the bounce events sent in Impact and plays the named sound on this object.
			AudioManager.instance.PlaySFX(evnt.sfxId, gameObject);
		}


	}
}
