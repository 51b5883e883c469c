/*
 * Drives a networked homing bomb through its life: launch, seeking a target, exploding, passing
 * through wormholes and being returned to the network pool. Unity messages (Awake, OnEnable,
 * FixedUpdate, OnDisable) and Bolt's Attached each fan out to small per-feature methods, so each
 * feature keeps its own setup and reset steps. Only the owner simulates movement, scans for
 * targets, applies explosion damage and destroys the entity. Every peer reacts to the replicated
 * explode and wormhole triggers to play the visuals. OnDisable runs Decommission, which puts the
 * shared flags, coroutines and view back to their starting values so a pooled instance can be
 * reused.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{
    public class Bomb_Homing : Bolt.EntityEventListener<IBomb_HomingState>, IWormholeable
    {
        /// <summary>
        /// Attach token read in Attached; it carries the launch velocity, the contact flag and the
        /// firing player's ids, and is read again at explosion time.
        /// </summary>
        BombToken token;

        // Repool
        const float repoolTime = 2f;
        
        // AutoDestruct
        const float autoDestructTime = 10f;

        /// <summary>
        /// Handle kept so StartAutoDestructRoutine can stop a running timer;
        /// isInAutoDestructRoutine says whether the handle is still live.
        /// </summary>
        Coroutine autoDestructRoutine;

        bool isInAutoDestructRoutine = false;

        // View
        Transform renderTransform;

        GameObject bombMeshObject;
        SkinnedMeshRenderer bombRenderer;

        ParticleSystem particleTrail;

        // Movement
        PhysicsController physicsController;
        BoxCollider boxCollider;
        
        /// <summary>
        /// Speed of the bomb: both the launch velocity and the homing velocity are normalized and
        /// scaled by this, so it always moves at 10 units per second.
        /// </summary>
        const float homingForce = 10f;
        Vector3 velocity;

        const float lockOnMinDetectionTime = 0.1f;
        /// <summary>
        /// Both the radius of the detection sphere and how far ahead of the bomb its centre sits,
        /// so the sphere reaches from the bomb itself out to 8 units along the mesh's forward axis.
        /// </summary>
        float lockonDetectionRadius = 4f;
        bool lockedOn = false;
        bool canLockOn = false;
        Transform homingTransform;
        
        Coroutine detectionDelayRoutine;
        Coroutine detectLockonableRoutine;

        bool isInDetectionDelayRoutine = false;
        bool isInDetectLockonableRoutine = false;

        // Explosion
        const int damage = -35;
        const float explosionRadius = .5f;
        /// <summary>
        /// Distance to the locked target below which LockOn makes the bomb explode without waiting
        /// for a collision.
        /// </summary>
        const float explodeDistanceThreshold = .15f;
        const float explosionForce = 100f;

        /// <summary>
        /// Set when the explosion is triggered locally so Impact and the auto-destruct timer raise
        /// the explode trigger at most once per life; cleared in ExplosionDecommission.
        /// </summary>
        bool explodedLocal = false;
        CamShakeData camShakeData;

        Coroutine explosionRoutine;

        bool isInExplosionRoutine = false;

        // Wormhole
        TrailRenderer wormholeTrail;

        const float wormholeXYRandomRange = 2f;
        /// <summary>
        /// Depth offset range for the wormhole's middle path points; Random.Range returns a value
        /// between -5 and -1 even with the bounds in this order.
        /// </summary>
        Vector2 wormholeZRandomRange = new Vector2(-1, -5f);
        const float wormholeTravelTime = .7f;

        Coroutine wormholeRoutine;

        bool isInWormholeRoutine = false;
        /// <summary>
        /// Remembered until decommission so a hit after a wormhole trip can count toward the
        /// StatsTracker detection.
        /// </summary>
        bool wentThroughWormhole = false;

        // Deathline
        Deathlineable deathlineable;

        #region MonoBehaviour

        /// <summary>
        /// Caches child transforms and components once; the lookups use fixed child paths, so
        /// renaming children in the prefab breaks them.
        /// </summary>
        void Awake()
        {
            BombAwake();
            ViewAwake();
            MovementAwake();
            ExplosionAwake();
            WormholeAwake();

            IDeathlineableAwake();
        }

        /// <summary>
        /// Runs on each reuse from the pool, so the target sound and the round-end subscription are
        /// renewed every life; OnDisable undoes the subscription.
        /// </summary>
        void OnEnable()
        {
            ViewOnEnable();
            DecommissionOnEnable();
        }

        #endregion

        #region Bolt.EntityEventListener

        /// <summary>
        /// The token must be cast first because the movement, explosion and decommission steps
        /// below all read it.
        /// </summary>
        public override void Attached()
        {
            token = (BombToken)entity.attachToken;

            BombAttached();
            ViewAttached();
            MovementAttached();
            ExplosionAttached();
            WormholeAttached();
            DecommissionAttached();
        }

        #endregion

        #region FixedUpdate

        /// <summary>
        /// Rotation is updated before movement, so the mesh faces the velocity from the previous
        /// step.
        /// </summary>
        void FixedUpdate()
        {
            ViewFixedUpdate();
            MovementFixedUpdate();
        }

        #endregion

        #region OnDisable

        void OnDisable()
        {
            EventManager.RoundEndEvent -= OnRoundEnd;

            Decommission();
        }

        #endregion

        #region DecommissionBomb

        void DecommissionOnEnable()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        /// <summary>
        /// A bomb created already in contact explodes in ExplosionAttached, so only free-flying
        /// bombs get the 10 second auto-destruct timer.
        /// </summary>
        void DecommissionAttached()
        {
            if (entity.isOwner && !token.contact)
            {
                StartAutoDestructRoutine(true);
            }
        }

        /// <summary>
        /// Every peer hides the bomb at round end, but only the owner may destroy the network
        /// entity.
        /// </summary>
        void OnRoundEnd()
        {
            ViewHide();

            if (entity.isOwner)
            {
                Repool();
            }
        }

        /// <summary>
        /// Restart helper: any running timer is stopped first, so passing false just cancels and
        /// passing true starts a fresh 10 second count.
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

            // Skips the trigger if Impact already raised it during the wait.
            if (!explodedLocal)
            {
                state.ExplodeTrigger();
            }

            isInAutoDestructRoutine = false;
        }

        void Repool()
        {
            StartCoroutine(RepoolRoutine());
        }

        /// <summary>
        /// The 2 second delay lets the explosion effects play before the entity is removed.
        /// </summary>
        IEnumerator RepoolRoutine()
        {
            yield return new WaitForSeconds(repoolTime);

            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Called from OnDisable so that a pooled bomb starts its next life with no running timers,
        /// visible mesh and cleared flags.
        /// </summary>
        void Decommission()
        {
            StartAutoDestructRoutine(false);

            ViewDecommission();
            MovementDecommission();
            ExplosionDecommission();
            WormholeDecommission();
        }

        #endregion

        #region BombAwake

        void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }

        #endregion

        #region BombAttached

        void BombAttached()
        {
            // Binds the replicated transform to this object, using RenderTransform as the visual
            // child that Bolt moves.
            state.SetTransforms(state.transform, transform, renderTransform);
        }

        #endregion

        #region ViewAwake

        void ViewAwake()
        {
            bombMeshObject = transform.Find("RenderTransform/mesh_bombHoming").gameObject;

            bombRenderer = transform.Find("RenderTransform/mesh_bombHoming/mesh_bombHoming/Homing").GetComponent<SkinnedMeshRenderer>();
            particleTrail = transform.Find("RenderTransform/Particle_BombHoming").GetComponent<ParticleSystem>();
        }

        #endregion

        #region ViewOnEnable

        void ViewOnEnable()
        {
            AudioManager.instance.PlaySFX("sfx/Bomb_Target", gameObject);
        } 

        #endregion

        #region ViewAttached

        void ViewAttached()
        {
            // Replicates the mesh's rotation, which only the owner sets in ViewFixedUpdate, so
            // other peers see the bomb facing its travel direction.
            state.SetTransforms(state.bombRotator, bombMeshObject.transform);
        }

        #endregion

        #region ViewFixedUpdate

        void ViewFixedUpdate()
        {
            if (entity.isOwner && !isInWormholeRoutine)
            {
                // Skipped during a wormhole trip because iTween orients the object along the path
                // and OnWormholeEnterTrigger fixes the mesh rotation.
                bombMeshObject.transform.localRotation = Quaternion.LookRotation(velocity);
            }
        }

        #endregion

        #region ExplosionView

        /// <summary>
        /// Runs on every peer through OnExplodeTrigger; the pooled visuals are sized from
        /// explosionRadius so they match the damage area, and the shockwave is offset 0.05 along z.
        /// </summary>
        void ExplosionView()
        {
            AudioManager.instance.PlaySFX("sfx/BombExplosion", gameObject);

            GameObject bombExplodeVisual = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual",
                                                                         transform.position,
                                                                         Quaternion.identity);

            bombExplodeVisual.GetComponent<Bomb_ExplodeVisual>().Init(explosionRadius, new Color(1, 0.6f, 0.0f, 1f));

            GameObject shockwave = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave",
                                                                 transform.position + new Vector3(0, 0, .05f),
                                                                 Quaternion.identity);

            shockwave.GetComponent<Shockwave>().Init(explosionRadius, .08f, .5f, true, Color.white);

            GameObject particleShapes = ObjectPooler.GetFromPool("prefabs/particles/Particle_Shapes",
                                                                      transform.position,
                                                                      Quaternion.identity);

            particleShapes.GetComponent<Particle_Shapes>().Init(explosionRadius);

            // Passes the shake settings filled in ExplosionAwake to whatever listens for
            // explosions.
            EventManager.ExplosionEvent.Invoke(camShakeData);
        }

        #endregion

        #region Hide

        /// <summary>
        /// Shared by the explosion and round-end paths; the object stays enabled so repooling can
        /// still run its coroutine.
        /// </summary>
        void ViewHide()
        {
            AudioManager.instance.StopSFX("sfx/Bomb_Target", gameObject);

            bombMeshObject.SetActive(false);

            particleTrail.Stop();
        }

        #endregion

        #region ViewDecommission

        /// <summary>
        /// Undoes ViewHide so the next use from the pool starts visible with its trail running.
        /// </summary>
        void ViewDecommission()
        {
            AudioManager.instance.StopSFX("sfx/Bomb_Target", gameObject);

            bombMeshObject.SetActive(true);
            particleTrail.Play();
        }

        #endregion

        #region MovementAwake

        void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
            boxCollider = GetComponent<BoxCollider>();
        }

        #endregion

        #region MovementAttached

        /// <summary>
        /// Only the owner gets a velocity and starts target scanning. Example: token velocity (3,
        /// 4, 0) normalizes to (0.6, 0.8, 0) and becomes (6, 8, 0).
        /// </summary>
        void MovementAttached()
        {
            if (entity.isOwner && !token.contact)
            {
                velocity = Vector3.Normalize(token.velocity) * homingForce;
                
                detectionDelayRoutine = StartCoroutine(DetectionDelayRoutine());
            }
        }

        #endregion

        #region MovementFixedUpdate

        /// <summary>
        /// Non-owners never simulate; their position comes from the replicated transform.
        /// </summary>
        void MovementFixedUpdate()
        {
            if (entity.isOwner)
            {
                MovementSimulation();
                LockOn();
            }
        }

        #endregion

        #region MovementSimulation

        /// <summary>
        /// Any collision side reported by the controller from the previous step stops the bomb and
        /// explodes it, unless it is in a wormhole, where contacts are ignored.
        /// </summary>
        void MovementSimulation()
        {
            // check collisions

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

            // Moves by one physics step's displacement; with velocity (6, 8, 0) and a 0.02 s step
            // the move is (0.12, 0.16, 0).
            physicsController.Simulation(velocity * Time.fixedDeltaTime);
        }

        #endregion

        #region LockOn

        /// <summary>
        /// Once locked, the velocity is recomputed every step to point straight at the target at
        /// constant speed, so the bomb turns instantly rather than curving.
        /// </summary>
        void LockOn()
        {
            if (lockedOn && homingTransform != null)
            {
                Vector3 dirToTarget = Vector3.Normalize(homingTransform.position - transform.position);

                Vector3 newVelocity = dirToTarget * homingForce;

                velocity = newVelocity;

                // Not checked during a wormhole trip, so reaching the target mid-tween does not
                // explode the bomb.
                if (Vector3.Distance(homingTransform.position, transform.position) < explodeDistanceThreshold && !isInWormholeRoutine)
                {
                    Impact();
                }
            }
        }

        #endregion

        #region Impact

        /// <summary>
        /// Owner-side explode request; the explodedLocal guard keeps repeated collisions from
        /// raising the trigger twice.
        /// </summary>
        void Impact()
        {
            if (!explodedLocal)
            {
                explodedLocal = true;

                state.ExplodeTrigger();
            }
        }

        #endregion

        #region DetectionDelayRoutine

        /// <summary>
        /// The 0.1 s delay keeps the bomb from locking on in its first moments after launch.
        /// </summary>
        IEnumerator DetectionDelayRoutine()
        {
            isInDetectionDelayRoutine = true;

            yield return new WaitForSeconds(lockOnMinDetectionTime);

            canLockOn = true;

            StartDetectLockonableRoutine(true);

            isInDetectionDelayRoutine = false;
        }

        #endregion

        #region DetectLockonableRoutine

        /// <summary>
        /// Same stop-then-maybe-start pattern as the auto-destruct helper; passing false only
        /// cancels scanning.
        /// </summary>
        void StartDetectLockonableRoutine(bool _start)
        {
            if (isInDetectLockonableRoutine)
            {
                StopCoroutine(detectLockonableRoutine);

                isInDetectLockonableRoutine = false;
            }

            if (_start)
            {
                detectLockonableRoutine = StartCoroutine(DetectLockonableRoutine());
            }
        }

        /// <summary>
        /// Scans every 0.1 s for the bomb's whole life; once locked it keeps looping but does
        /// nothing until MovementDecommission stops it.
        /// </summary>
        IEnumerator DetectLockonableRoutine()
        {
            isInDetectLockonableRoutine = true;

            while (true)
            {
                if (!lockedOn && canLockOn && !isInWormholeRoutine)
                {
                    // Uses the mesh's forward axis, which follows the velocity, so the sphere
                    // looks ahead along the travel direction.
                    Vector3 lockOnTransformOffset = bombMeshObject.transform.forward * lockonDetectionRadius;

                    Vector3 lockOnTransform = transform.position + lockOnTransformOffset;

                    Collider[] overlaps = Physics.OverlapSphere(lockOnTransform, lockonDetectionRadius);

                    // The loop does not stop at the first match, so if several lockonable
                    // colliders overlap, the last one in the array becomes the target.
                    foreach (Collider collider in overlaps)
                    {
                        ILockonable lockonable = collider.GetComponent<ILockonable>();

                        if (lockonable != null)
                        {
                            lockedOn = true;

                            homingTransform = lockonable.GetTransform();
                        }
                    }
                }
                
                yield return new WaitForSeconds(lockOnMinDetectionTime);
            }
        }

        #endregion
        
        #region MovementDecommission

        /// <summary>
        /// Stops the delay coroutine so a reused bomb cannot enable lock-on late, then clears
        /// target state and turns movement and collider back on, which the explosion and wormhole
        /// paths switch off.
        /// </summary>
        void MovementDecommission()
        {
            if (isInDetectionDelayRoutine)
            {
                StopCoroutine(detectionDelayRoutine);

                isInDetectionDelayRoutine = false;
            }

            velocity = Vector3.zero;
            physicsController.movementEnabled = true;
            physicsController.collisions.Reset();
            boxCollider.enabled = true;
            homingTransform = null;
            StartDetectLockonableRoutine(false);
            canLockOn = false;
            lockedOn = false;
        }

        #endregion

        #region ExplosionAwake

        /// <summary>
        /// CamShakeData is filled once here and sent with every ExplosionEvent.
        /// </summary>
        void ExplosionAwake()
        {
            camShakeData.strength = .1f;
            camShakeData.decreaseFactor = 0f;
            camShakeData.points = 3;
            camShakeData.duration = .25f;
        }

        #endregion

        #region ExplosionAttached

        /// <summary>
        /// The handler is registered before a contact bomb raises its trigger, so a bomb attached
        /// already in contact explodes straight away.
        /// </summary>
        void ExplosionAttached()
        {
            state.OnExplodeTrigger += OnExplodeTrigger;

            if (token.contact)
            {
                state.ExplodeTrigger();
            }
        }

        /// <summary>
        /// Runs wherever the explode trigger fires; all peers play the effects and hide the bomb,
        /// while only the owner stops movement, deals damage and destroys the entity.
        /// </summary>
        void OnExplodeTrigger()
        {
            explodedLocal = true;
            boxCollider.enabled = false;
            
            ExplosionView();
            ViewHide();

            if (entity.isOwner)
            {
                physicsController.movementEnabled = false;

                ExplosionDetection();
                Repool();
            }
        }

        /// <summary>
        /// Owner-only damage pass over every collider within 0.5 units; one collider can be both
        /// hit and damaged.
        /// </summary>
        void ExplosionDetection()
        {
            Collider[] overlaps = Physics.OverlapSphere(transform.position, explosionRadius);

            for (int i = 0; i < overlaps.Length; i++)
            {
                IHittable hittable = overlaps[i].GetComponent<IHittable>();

                if (hittable != null)
                {
                    // Credits the hit to the firing player from the token.
                    hittable.HitLocal(token.playerMatchId);
                }

                IHealth health = overlaps[i].GetComponent<IHealth>();

                if (health != null)
                {
                    // Knockback points from the bomb's centre to the target; at 100 units of
                    // force, a target straight above gets (0, 100, 0).
                    Vector3 dirToTarget = Vector3.Normalize(health.GetPosition() - transform.position);

                    // The damage is passed as a negative adjustment; the achievement check below
                    // runs only when AdjustHealthLocal returns true.
                    if (health.AdjustHealthLocal(damage, token.playerMatchId, token.teamId, dirToTarget * explosionForce)) // Hit Player
                    {
                        // Counts only for bombs that used a wormhole, on the controlling or owning
                        // peer, and for the player with local id 0.
                        if (wentThroughWormhole && entity.isControllerOrOwner && token.playerLocalId == 0)
                        {
                            StatsTracker.instance.AchHoleIn1Detection();
                        }
                    }
                }
            }
        }

        #endregion

        #region ExplosionDecommission

        void ExplosionDecommission()
        {
            if (isInExplosionRoutine)
            {
                StopCoroutine(explosionRoutine);

                isInExplosionRoutine = false;
            }

            // Re-arms the once-only explosion guard for the next life.
            explodedLocal = false;
        } 

        #endregion

        #region WormholeAwake

        void WormholeAwake()
        {
            wormholeTrail = transform.Find("RenderTransform/WormholeTrail").GetComponent<TrailRenderer>();
        } 

        #endregion

        #region WormholeAttached

        void WormholeAttached()
        {
            state.OnWormholeEnterTrigger += OnWormholeEnterTrigger;
            state.OnWormholeExitTrigger += OnWormholeExitTrigger;
        }

        /// <summary>
        /// Owner-only entry point; a second wormhole contact during a trip is ignored.
        /// </summary>
        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            if (entity.isOwner && !isInWormholeRoutine)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        /// <summary>
        /// Flies the bomb along a jittered path from entry to exit with iTween, with physics
        /// movement off, then restores the saved velocity so it keeps its heading after exiting.
        /// </summary>
        IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;

            wentThroughWormhole = true;

            state.WormholeEnterTrigger();

            // Store for wormhole exit
            Vector3 savedVelocity = velocity;
            
            // Points 2 to 5 lie along the entry-to-exit direction from the bomb's current
            // position. Example: with 10 units between the wormholes they sit 2, 4, 6 and 8 units
            // along it before the jitter below.
            Vector3[] path = new Vector3[7];

            float wormholeLength = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 dirToWormholeExitNormalized = Vector3.Normalize(_wormholeExit - _wormholeEnter);

            path[0] = transform.position;
            path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
            path[2] = transform.position + dirToWormholeExitNormalized * (wormholeLength * .2f);
            path[3] = transform.position + dirToWormholeExitNormalized * (wormholeLength * .4f);
            path[4] = transform.position + dirToWormholeExitNormalized * (wormholeLength * .6f);
            path[5] = transform.position + dirToWormholeExitNormalized * (wormholeLength * .8f);
            path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);

            // Only the middle points are jittered, ±2 in x and y and pushed back in z, so the path
            // still starts at the bomb and ends exactly at the exit.
            for (int i = 2; i <= 5; i++) 
            {
                float width = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float height = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float depth = Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);

                path[i] += new Vector3(width, height, depth);
            }

            // Turns off the controller's own movement so it does not compete with the tween.
            physicsController.movementEnabled = false;

            // Named "wormhole" so the tween can be identified; it runs 0.7 s, easing out, and
            // orients the object along the path.
            iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole",
                                                       "path", path,
                                                       "movetopath", true,
                                                       "orienttopath", true,
                                                       "time", wormholeTravelTime,
                                                       "easetype", "easeOutQuad"));

            // Fire half way
            yield return new WaitForSeconds(wormholeTravelTime * .5f);

            // Together with the wait above, the exit fires after 0.525 s, three quarters of the
            // travel time.
            yield return new WaitForSeconds(wormholeTravelTime * .25f);

            state.WormholeExitTrigger();

            // The path dips behind the play plane, so z and rotation are reset to put the bomb
            // back on the z = 0 plane.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);

            physicsController.movementEnabled = true;

            velocity = savedVelocity;

            isInWormholeRoutine = false;
        }

        /// <summary>
        /// Runs on every peer; the collider is off and the bomb is drawn black with a trail while
        /// it travels.
        /// </summary>
        void OnWormholeEnterTrigger()
        {
            boxCollider.enabled = false;

            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);

            // Fixes the mesh facing while ViewFixedUpdate is paused for the trip.
            bombMeshObject.transform.localRotation = Quaternion.LookRotation(Vector3.forward);

            bombRenderer.material.SetColor("_Color", Color.black);

            particleTrail.Stop();

            wormholeTrail.enabled = true;
        }

        /// <summary>
        /// Reverses OnWormholeEnterTrigger's collider, colour, particle and trail changes.
        /// </summary>
        void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;

            bombRenderer.material.SetColor("_Color", Color.white);

            particleTrail.Play();

            wormholeTrail.enabled = false;
        }

        #endregion

        #region WormholeDecommission

        /// <summary>
        /// If the bomb is disabled mid-trip, the exit trigger never runs, so the view changes it
        /// would undo are reset here.
        /// </summary>
        void WormholeDecommission()
        {
            if (isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);

                isInWormholeRoutine = false;

                // Reset View
                bombRenderer.material.SetColor("_Color", Color.white);
                particleTrail.Play();
                wormholeTrail.enabled = false;
            }

            wentThroughWormhole = false;
        } 

        #endregion

        #region IDeathlineableAwake

        /// <summary>
        /// Assigns the callback rather than adding it, so this bomb's handler is the only one on
        /// that Deathlineable.
        /// </summary>
        void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }

        /// <summary>
        /// Only the owner raises the trigger; other peers explode when it replicates.
        /// </summary>
        void OnHitDeathline()
        {
            if (entity.isOwner)
            {
                state.ExplodeTrigger();
            }
        }

        #endregion
    }
}
