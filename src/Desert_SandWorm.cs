/*
 * Runs a networked desert worm enemy. On the owning peer, each physics step drives a
 * Walk/Lunge/Frozen state machine, moves the worm through the PhysicsController using its own walk
 * speed plus decaying external forces, applies timed forces and checks for players touching it.
 * While walking, the worm moves in short speed-curve pulses and turns around at ledges and walls.
 * A box cast ahead starts a lunge coroutine that alerts, waits, then launches the worm at the
 * player for a short damaging window. Networked flags (isAlive, isLunging) and state triggers
 * carry the owner's decisions to other peers, which show trails, sounds and dissolve effects.
 * Stomps and hits send Bolt events, after which the owner plays a short death and deactivates the
 * object; on reactivation the worm dissolves back in.
 */
namespace balmy 
{
    
    /////////////////////
    //--- Libraries ---//
    /////////////////////
    using System.Collections;
    using UnityEngine;

    public class Desert_SandWorm : Bolt.EntityEventListener<IDesert_SandWormState>, IForceable, IHittable, IStompable, ILockonable
    {
        /////////////////////
        //--- Variables ---//
        /////////////////////
        #region VARIABLES
        // Local
        bool isAliveLocal = true; 

        // Transforms
        private Transform renderTransform;
        /// <summary>
        /// The mesh child: it is rotated for facing, scaled for the squash, and used as the
        /// contact-ray origin. renderTransform is the render root handed to Bolt.
        /// </summary>
        private Transform anchorTransform;

        // General
        private PhysicsController physicsController;
        private Freeze freeze;

        // Pickup Raycast
        private Transform traceOriginR;
        /// <summary>
        /// Side-specific origins for the ledge and wall rays in DetectEdges; only the one on the
        /// current facing side is used.
        /// </summary>
        private Transform traceOriginL;

        // Animator
        private Animator anim;

        // Renderer
        private SkinnedMeshRenderer smr;

        // Render
        private TrailRenderer lungeTrail;
        private CamShakeData camShakeData;

        /// <summary>
        /// Layers searched by the contact-damage rays and by the lunge box cast in DetectPlayers.
        /// </summary>
        [SerializeField] LayerMask playerMask;

        // Shader Property IDs
        private int hash_disintegrateProgress;

        // STATE MACHINE //
        private enum SandWormState
        {
            Walk, Lunge, Frozen
        }
        /// <summary>
        /// Starts as Walk, the enum's first value, and is changed only through StateManager; only
        /// the owner runs StateSimulation on it.
        /// </summary>
        private SandWormState sandwormState;

        // MOVEMENT //
        const float movementSpeedDefault = 2f;
        float movementSpeedCurrent;

        /// <summary>
        /// Added as -40 × fixedDeltaTime to externalVelocity.y every step, e.g. -0.8 per step at a
        /// 0.02 s step.
        /// </summary>
        const float gravity = -40f;
        /// <summary>
        /// Smooth time for damping externalVelocity toward zero: 1 s while airborne or lunging, so
        /// a launch carries, and 0.1 s on the ground, so pushes die out quickly.
        /// </summary>
        float accelerationTimeCurrent;
        const float accelerationTimeAir = 1f;
        const float accelerationTimeGround = 0.1f;
        const float skinWidth = 0.015f;

        /// <summary>
        /// Total velocity of the last step. Its y is zeroed after a floor or ceiling contact, and
        /// DetectEdges depends on that zero to tell the worm has settled.
        /// </summary>
        Vector3 velocity = Vector3.zero;
        Vector3 velocityDirection = Vector3.zero;
        Vector3 inputVelocity;

        [SerializeField] AnimationCurve movementSpeedCurve;
        private Coroutine wormWalkRoutine;
        /// <summary>
        /// Each isIn... flag mirrors whether its coroutine is running. The routines clear their own
        /// flag at the end, and Reset clears the ones a stopped coroutine could leave set.
        /// </summary>
        private bool isInWormWalkRoutine;
        

        /// <summary>
        /// Walking sign: +1 right or -1 left. TurnLeft and TurnRight keep it in step with direction
        /// and rotationTarget.
        /// </summary>
        private float inputX = 1;
        Vector3 externalVelocitySmoothing;
        private Vector3 externalVelocity = Vector3.zero;
        const float rotationLerpSpeed = 20f;
        /// <summary>
        /// Length of one walk pulse; movementSpeedCurve is sampled only over 0 to 0.4 s.
        /// </summary>
        float walkMovementTime = 0.4f;
        /// <summary>
        /// Faces right at start, matching direction = true.
        /// </summary>
        Quaternion rotationTarget = Quaternion.Euler(0f, 90f, 0f);

        [SerializeField] LayerMask edgeMask;
        /// <summary>
        /// true means facing and walking right.
        /// </summary>
        bool direction = true;
        private const float groundDistanceThreshold = 0.2f;
        private const float wallDistanceThreshold = 0.1f;

        const float changeDirectionCooldownTime = 0.75f;
        bool isInChangeDirectionCooldownRoutine;

        /// FORCE TIMED ///
        bool forceTimedSimulationActive;
        /// <summary>
        /// Counts FixedUpdate steps, not seconds, against forceTimedDuration.
        /// </summary>
        int forceTimedTimer;
        float forceTimedStrength;
        int forceTimedDuration;
        bool forceTimedReset;
        float forceTimedRadius;
        ForcerId forceTimedForcerId;
        int forceTimedForcerMatchId;
        bool forceTimedJump;
        bool forceTimedResetState;

        Vector3 forceTimedPosition = Vector3.zero;

        /// CONTACT DAMAGE ///
        const float contactDamageDetectionDistance = 0.125f;
        Vector3 contactDamageOriginOffset = new Vector3(0, 0.1f, 0);

        const float contactDamageCooldownTime = 1f;
        bool isInContactDamageCooldownRoutine;

        /// LUNGE ///
        TriggerHandler lungeTriggerHandler;
        [SerializeField] LayerMask lungeMask;

        const float lungeAlertTime = 0.56f;
        /// <summary>
        /// 12/24 = 0.5 s. It is waited once before launch (together with the alert time) and again
        /// as the damaging window after launch.
        /// </summary>
        const float lungeWindTime = (12f/24f);
        
        /// <summary>
        /// Shared by contact damage and lunge hits, and passed as a negative health adjustment.
        /// </summary>
        const int lungeDamage = -25;
        /// <summary>
        /// Used both as the lunge launch speed and as the knockback given to players that are hit.
        /// </summary>
        const float lungeForce = 15f;
        /// <summary>
        /// Runs from the moment of launch, not from the end of the lunge.
        /// </summary>
        const float lungeCooldownDuration = 2.5f;
        const float lungeMaxDistance = 5f;

        bool lungeDirection = false;
        Coroutine lungeRoutine;
        bool isInLungeRoutine;
        Coroutine lungeCooldownRoutine;
        bool isInLungeCooldownRoutine;

        /// STOMP ///
        [SerializeField] AnimationCurve squishCurveY;
        [SerializeField] AnimationCurve squishCurveXZ;
        const float squishCurveTime = 0.4f;
        const float stompForceDown = 10f;
        bool isInStompViewRoutine;
        const float disintegrateInDuration = 2f;
        const float disintegrateOutDuration = 0.75f;
        Coroutine disintegrateInRoutine;
        bool isInDisintegrateInRoutine;
        Coroutine disintegrateOutRoutine;
        bool isInDisintegrateOutRoutine;

        /// FREEZE ///
        ParticleSystem freezeBurstParticle;
        ParticleSystem freezeSustainedParticle;
        #endregion

        #region INIT
        /// <summary>
        /// Caches children by fixed hierarchy paths. transform.Find returns null for a path that
        /// does not exist, so renaming any of these objects makes the chained calls throw here.
        /// Awake also hooks the head trigger to OnTriggerLungeDamageEnter and hands the mesh
        /// material and the animator to Freeze.
        /// </summary>
        void Awake()
        {
            renderTransform = transform.Find("RenderTransform");
            anchorTransform = transform.Find("RenderTransform/mesh_enemy_sandWorm");

            physicsController = GetComponent<PhysicsController>();
            freeze = GetComponent<Freeze>();
            anim = GetComponent<Animator>();
            smr = GetComponentInChildren<SkinnedMeshRenderer>();

            traceOriginR = transform.Find("TraceOriginR");
            traceOriginL = transform.Find("TraceOriginL");

            lungeTriggerHandler = transform.Find("RenderTransform/mesh_enemy_sandWorm/SandWorm_Rig/Root/tail/mid/head/LungeDamageTrigger").GetComponent<TriggerHandler>();
            lungeTriggerHandler.TriggerEnter += OnTriggerLungeDamageEnter;
            lungeTrail = transform.Find("RenderTransform/Trail_Lunge").gameObject.GetComponent<TrailRenderer>();

            hash_disintegrateProgress = Shader.PropertyToID("_DisintegrateProgress");

            camShakeData.strength = 0.1f;
            camShakeData.decreaseFactor = 0;
            camShakeData.points = 3;
            camShakeData.duration = 0.15f;

            freeze.material = smr.material;
            freeze.animator = anim;

            freezeSustainedParticle = transform.Find("RenderTransform/Particle_FrozenSustained").GetComponent<ParticleSystem>();
            freezeBurstParticle = transform.Find("RenderTransform/Particle_Frozen").GetComponent<ParticleSystem>();

        }

        void OnEnable()
        {
            // On every activation, such as after RePool has deactivated the object, the mesh
            // dissolves back in and any freeze particles from before are stopped.
            PlayDisintegrateEffect(true);
            freezeSustainedParticle.Stop(); freezeBurstParticle.Stop();
        }

        void Start()
        {
            // Freeze events are subscribed here and removed only in OnDestroy, so they stay
            // attached while the object is deactivated and reactivated.
            freeze.FreezeEnterEvent += OnFreezeEnterEvent;
            freeze.FreezeExitEvent += OnFreezeExitEvent;
        }


        public override void Attached()
        {
            // Reset runs before binding, so the owner's networked flags start cleared.
            Reset();
            // Binds the networked transform to the root, with renderTransform as the render
            // target; rotation is synced separately through the mesh anchor.
            state.SetTransforms(state.transform, transform, renderTransform);
            state.SetTransforms(state.rotationTransform, anchorTransform);
            state.SetAnimator(anim);

            state.OnLungeDamageViewTrigger += OnLungeDamageViewTrigger;
            state.OnLungeEnterTrigger += OnLungeEnterTrigger;
            state.OnLungeExitTrigger += OnLungeExitTrigger;

            // Only the owner handles round cleanup, and it does so by deactivating the object.
            if(entity.isOwner) 
            {
                EventManager.RoundCleanupEvent += OnRoundCleanup;
            }
        }

        void FixedUpdate()
        {
            // All simulation runs on the owner only, and the order of calls matters.
            // StateSimulation reads velocity.y left by the previous MovementSimulation, and it
            // sets inputVelocity before this step's movement.
            if(!entity.isOwner) { return; }

            StateSimulation();
            MovementSimulation();
            ForceTimedSimulation();
            DetectContactDamage();
        }

        public override void Detached()
        {
            state.OnLungeDamageViewTrigger -= OnLungeDamageViewTrigger;
            state.OnLungeEnterTrigger -= OnLungeEnterTrigger;
            state.OnLungeExitTrigger -= OnLungeExitTrigger;

            if(entity.isOwner) 
            {
                EventManager.RoundCleanupEvent -= OnRoundCleanup;
            }
        }

        void OnDestroy()
        {
            freeze.FreezeEnterEvent -= OnFreezeEnterEvent;
            freeze.FreezeExitEvent -= OnFreezeExitEvent;
        }

        void OnRoundCleanup()
        {
            RePool();
        }

        void Reset()
        {
            // A coroutine halted by deactivation never reaches the line that clears its flag.
            // Clearing the flags here keeps a stale flag from blocking lunges, turns or contact
            // damage for good.
            if(entity.isOwner) 
            {
                state.isAlive = true;
                state.isLunging = false;
                
                if(isInLungeRoutine) 
                {
                    StopCoroutine(lungeRoutine);
                    isInLungeRoutine = false;
                }

                if(isInLungeCooldownRoutine) 
                {
                    StopCoroutine(lungeCooldownRoutine);
                    isInLungeCooldownRoutine = false;
                }

                isInContactDamageCooldownRoutine = false;
                isInChangeDirectionCooldownRoutine = false;
            }

            // View state is restored on every peer. StompViewRoutine disables the animator and
            // squashes the anchor, so both are undone here; 1.5 is the base scale that the squish
            // curves are also multiplied by.
            isAliveLocal = true;
            anim.enabled = true;
            movementSpeedCurrent = 0;
            anchorTransform.localScale = new Vector3(1.5f, 1.5f, 1.5f);


        }

        void RePool()
        {
            gameObject.SetActive(false);
        }

        #endregion 

        ///////////////////
        //--- METHODS ---//
        ///////////////////

        /////////////////////
        //--- MOVEMENT  ---//
        /////////////////////
        #region MOVEMENT
        private void StateSimulation()
        {

            // Walk and Lunge both rotate and feed the animator. Only Walk senses edges and
            // players, only Lunge checks for landing, and Frozen does nothing here, though
            // MovementSimulation still applies gravity and decays forces.
            switch(sandwormState)
            {
                case SandWormState.Walk:
                    WalkBehaviour();
                    LerpRotation();
                    UpdateAnimator();
                    DetectEdges();
                    DetectPlayers();
                    break;
                case SandWormState.Lunge:
                    LungeBehaviour();
                    LerpRotation();
                    UpdateAnimator();
                    DetectLanding();
                    break;
                case SandWormState.Frozen:
                    break;
                    
            }
        }

        /// <summary>
        /// Allowed transitions: Walk to Lunge or Frozen, Lunge to Walk or Frozen, and Frozen only
        /// to Walk. Any other request, including one for the current state, is ignored.
        /// </summary>
        void StateManager(SandWormState requestedState)
        {

            switch(sandwormState)
            {
                case SandWormState.Walk:
                    switch(requestedState)
                    {
                        case SandWormState.Lunge:
                            // The slow 1 s damping keeps the launch velocity set by LungeRoutine
                            // from dying out mid-air.
                            accelerationTimeCurrent = accelerationTimeAir;
                            inputVelocity = Vector3.zero;
                            sandwormState = SandWormState.Lunge;
                            break;
                        case SandWormState.Frozen:
                            inputVelocity = Vector3.zero;
                            sandwormState = SandWormState.Frozen;
                            break;
                    }
                    break;
                case SandWormState.Lunge:
                    switch(requestedState)
                    {
                        case SandWormState.Walk:
                            state.isLunging = false;
                            // After landing, the worm keeps walking the way it lunged. For
                            // example, a lunge at a player on the left turns it left.
                            direction = lungeDirection;

                            switch(direction)
                            {
                                case true:
                                    TurnRight();
                                    break;
                                case false:
                                    TurnLeft();
                                    break;
                                default:
                                    Debug.LogError("ERROR IN SANDWORMSTATE LUNGE CASE");
                                break;
                            }

                            sandwormState = SandWormState.Walk;
                            break;
                        case SandWormState.Frozen:
                            sandwormState = SandWormState.Frozen;
                            break;
                    }
                    break;
                    
                case SandWormState.Frozen:
                    switch(requestedState)
                    {
                        case SandWormState.Walk:
                            sandwormState = SandWormState.Walk;
                            break;
                    }
                    break;
            }

        }

        /// INPUT & ANIMATOR ///
        void WalkBehaviour()
        {
            // Walk speed comes from the current WormWalkRoutine pulse, so between pulses
            // movementSpeedCurrent is 0 and the worm stands still. With inputX = -1 and a speed of
            // 1, the worm moves at -1 units/s in x.
            inputVelocity = new Vector3(inputX * movementSpeedCurrent, 0, 0);
            accelerationTimeCurrent = !physicsController.collisions.below ? accelerationTimeAir : accelerationTimeGround;
        }

        void LungeBehaviour()
        {
            // Faces along the direction of travel, so the worm tilts with its flight. A zero
            // direction is skipped because LookRotation needs a non-zero vector; in that case the
            // last target is kept.
            if(!Mathf.Approximately(velocityDirection.x, 0) || !Mathf.Approximately(velocityDirection.y, 0) || !Mathf.Approximately(velocityDirection.z, 0)) 
            {
                rotationTarget = Quaternion.LookRotation(velocityDirection);
            }
        }

        /// PHYSICS CONTROLLER SIMULATION ///
        void MovementSimulation()
        {
            // External velocity (knockback, lunge launch and accumulated gravity) decays toward
            // zero over accelerationTimeCurrent and then gains this step's gravity. Input velocity
            // is added fresh each step and never accumulates.
            externalVelocity = Vector3.SmoothDamp(externalVelocity, Vector3.zero, ref externalVelocitySmoothing, accelerationTimeCurrent);
            externalVelocity.y += gravity * Time.fixedDeltaTime;

            velocity = externalVelocity + inputVelocity;
            velocityDirection = Vector3.Normalize(velocity);
            // PhysicsController takes a displacement, hence the scaling by the step length.
            physicsController.Simulation(velocity * Time.fixedDeltaTime);
            
            if(physicsController.collisions.below || physicsController.collisions.above) 
            {
                // This changes only the cached velocity, which DetectEdges and UpdateAnimator read
                // on the next step.
                velocity.y = 0; 
            } 
        }

        /// STATE MACHINE METHODS ///
        void DetectLanding()
        {
            // isLunging stays true for the first half second after launch, so touching the ground
            // at take-off does not end the lunge at once.
            if(physicsController.collisions.below && !state.isLunging)
            {
                StateManager(SandWormState.Walk);
            }
        }

        /// <summary>
        /// Each call cancels any pulse still running. A new pulse starts only if the worm is
        /// grounded, alive and not lunging; otherwise the call only stops the worm.
        /// </summary>
        public void WormWalkEvent()
        {
            if(isInWormWalkRoutine)
            {
                StopCoroutine(wormWalkRoutine);
                isInWormWalkRoutine = false;
            }

            if(physicsController.collisions.below && !state.isLunging && !isInLungeRoutine && state.isAlive)
            {
                wormWalkRoutine = StartCoroutine(WormWalkRoutine());
            }
        }

        IEnumerator WormWalkRoutine()
        {
            isInWormWalkRoutine = true;
            float _time = 0f;

            while(_time < walkMovementTime)
            {
                // Speed follows the curve over the pulse time, scaled by movementSpeedDefault; a
                // curve value of 0.5 at 0.2 s gives 1 unit/s.
                movementSpeedCurrent = movementSpeedCurve.Evaluate(_time) * movementSpeedDefault;

                _time += Time.deltaTime;
                yield return null;
            }

            // Each pulse ends with the worm standing still until the next WormWalkEvent.
            movementSpeedCurrent = 0f;
            isInWormWalkRoutine = false;
        }

        /// EXTERNAL FORCES ///
        public void AddForce(Vector2 _force, bool _reset, ForcerId _forcerId, int _forcerMatchId, bool _jump, bool _resetState)
        {
            // Vector3 arguments convert implicitly to this Vector2 parameter, dropping z, and the
            // result is stored with z = 0. With reset, the force replaces the current external
            // velocity, including accumulated gravity; otherwise it is added.
            if(_reset) 
            {
                externalVelocity = _force;
            }
            else 
            {
                externalVelocity += new Vector3(_force.x, _force.y, 0);
            }
        }

        /// <summary>
        /// Stores the parameters and restarts the step count, so a new call overrides any timed
        /// force still running.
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
            if(forceTimedSimulationActive)
            {
                // A duration of 0 ends on the first step without applying any force.
                if(forceTimedTimer >= forceTimedDuration)
                {
                    forceTimedSimulationActive = false;
                    return;
                }

                // The force grows linearly with distance relative to the radius. At radius 4 and
                // distance 2, a strength of 10 gives a force of 5 toward the point each step, or
                // away from it if the strength is negative.
                float distance = Vector3.Distance(transform.position, forceTimedPosition);
                float distancePercentage = distance / forceTimedRadius;

                Vector3 dir = Vector3.Normalize(forceTimedPosition - transform.position);
                Vector3 finalForce = dir * (forceTimedStrength * distancePercentage);

                AddForce(finalForce, forceTimedReset, forceTimedForcerId, forceTimedForcerMatchId, forceTimedJump, forceTimedResetState);

                forceTimedTimer++;
            }
        }

        /// DIRECTION ///
        void DetectEdges()
        {

            Vector3 traceOrigin = !direction ? traceOriginL.position : traceOriginR.position;
            RaycastHit hit;
            // Looks for ground below the leading origin. If that ground is more than 0.2 units
            // down, the worm is at a ledge.
            Physics.Raycast(traceOrigin, Vector3.down, out hit, 50, edgeMask);

            float edgeDistance = Vector3.Distance(traceOrigin, hit.point);

            // Turning at a ledge needs the worm grounded, settled vertically, not lunging, alive
            // and out of the 0.75 s turn cooldown. The cooldown keeps a single ledge from flipping
            // it back and forth each step.
            if(edgeDistance > groundDistanceThreshold && physicsController.collisions.below && Mathf.Approximately(0, velocity.y) && !state.isLunging && !isInLungeRoutine && !isInChangeDirectionCooldownRoutine && state.isAlive) 
            {
                ToggleDirection();
            }

            // The wall ray reaches as far as the worm moves this step plus the skin width, with a
            // minimum of twice the skin width. At velocity.x 2 and a 0.02 s step it is 0.04 +
            // 0.015 = 0.055; at 0.5 the travel of 0.01 is under 0.015, so the ray is 0.03.
            float wallRayDistance = Mathf.Abs(velocity.x) * Time.fixedDeltaTime;
            float rayLength = wallRayDistance + skinWidth; 
    
            if (wallRayDistance < skinWidth) 
            { 
                rayLength = 2f * skinWidth; 
            }

            Vector3 wallRayDirection = !direction ? Vector3.left : Vector3.right;
            bool raycastCollision = Physics.Raycast(traceOrigin, wallRayDirection, rayLength, edgeMask);
            
            // Unlike the ledge test, a wall hit does not check the turn cooldown.
            if(raycastCollision && physicsController.collisions.below && Mathf.Approximately(0, velocity.y) && !state.isLunging && !isInLungeRoutine && state.isAlive) 
            {
                ToggleDirection();
            }
        }

        /// ROTATION ///
        void LerpRotation()
        {
            // Moves a fixed fraction of the remaining angle toward rotationTarget each step, e.g.
            // 20 × 0.02 = 0.4 at a 0.02 s step.
            anchorTransform.rotation = Quaternion.Lerp(anchorTransform.rotation, rotationTarget, rotationLerpSpeed * Time.fixedDeltaTime);
        }

        void ToggleDirection()
        {
            if(direction)
            {
                TurnLeft();
            }
            else
            {
                TurnRight();
            }

            // Every toggle starts a fresh cooldown.
            StartCoroutine(ChangeDirectionCooldownRoutine());
        }

        void TurnLeft()
        {
            direction = false;
            inputX = -1;
            rotationTarget = Quaternion.Euler(0f, -90f, 0f);
        }

        void TurnRight()
        {
            direction = true;
            inputX = 1;
            rotationTarget = Quaternion.Euler(0f, 90f, 0f);
        }

        IEnumerator ChangeDirectionCooldownRoutine()
        {
            isInChangeDirectionCooldownRoutine = true;
            yield return new WaitForSeconds(changeDirectionCooldownTime);
            isInChangeDirectionCooldownRoutine = false;
        }
        #endregion

        ///////////////////////
        //--- Bump Damage ---//
        ///////////////////////
        #region BUMPDAMAGE
        void DetectContactDamage() 
        {
            // Touch damage is off while lunging (the head trigger handles that case), after a
            // local stomp, and during its 1 s cooldown.
            if(!state.isLunging && isAliveLocal && !isInContactDamageCooldownRoutine) 
            {
                // Two rays of 0.125 units, one left and one right, start slightly above the mesh
                // anchor and catch a player standing against either side.
                Vector3 originPosition = anchorTransform.position + contactDamageOriginOffset;

                RaycastHit hitLeft;
                bool hitLeftSuccess = Physics.Raycast(originPosition, Vector3.left, out hitLeft, contactDamageDetectionDistance, playerMask);

                RaycastHit hitRight;
                bool hitRightSuccess = Physics.Raycast(originPosition, Vector3.right, out hitRight, contactDamageDetectionDistance, playerMask);

                // If both rays hit in one step, both colliders are damaged and each hit starts its
                // own cooldown.
                if(hitLeftSuccess)
                {
                    ApplyContactDamage(hitLeft.collider);
                }

                if(hitRightSuccess)
                {
                    ApplyContactDamage(hitRight.collider);
                }
            }
        }

        void ApplyContactDamage(Collider _collider) 
        {
            // Health and knockback are applied only on the peer that owns the player's entity. The
            // 0.2 upward bias added before normalizing lifts the push slightly.
            IHealth health = _collider.GetComponent<IHealth>();
            if(health != null)
            {
                if(health.GetEntity().isOwner)
                {
                    health.AdjustHealthLocal(lungeDamage, -1, -1, Vector3.Normalize(health.GetPosition() - transform.position) * 50f);
                }
            }

            IForceable forceable = _collider.GetComponent<IForceable>();
            if(forceable != null)
            {
                if(forceable.GetEntity().isOwner)
                {
                    Vector3 forceDir = Vector3.Normalize(forceable.GetPosition() - transform.position + new Vector3(0, 0.2f, 0));
                    forceable.AddForce(forceDir * lungeForce, true, ForcerId.None, -1, false, true);
                }
            }

            // The cooldown starts even when the collider has neither interface.
            StartCoroutine(ContactDamageCooldownRoutine());
        }

        IEnumerator ContactDamageCooldownRoutine() 
        {
            isInContactDamageCooldownRoutine = true;
            yield return new WaitForSeconds(contactDamageCooldownTime);
            isInContactDamageCooldownRoutine = false;
        }
        #endregion
        ////////////////////
        //--- Detection ---//
        ////////////////////
        #region DETECTION
        void DetectPlayers()
        {

            // Sweeps a 1 × 2 × 1 box up to 4 units ahead in the facing direction. A hit starts a
            // lunge only when no lunge, launch window or 2.5 s cooldown is active.
            RaycastHit hit;
            Vector3 halfExtents = new Vector3(0.5f, 1f, 0.5f);
            Vector3 castDirection = new Vector3(direction ? 1f : -1f, 0f, 0f);
            bool boxCastSuccess = Physics.BoxCast(transform.position, halfExtents, castDirection, out hit, Quaternion.identity, 4f, playerMask);
            
            if(boxCastSuccess && !isInLungeRoutine && !state.isLunging && !isInLungeCooldownRoutine && state.isAlive)
            {
                //INITIALIZE LUNGE 
                lungeRoutine = StartCoroutine(LungeRoutine(hit.collider.transform));
            }

        }
        #endregion

        /////////////
        //--lunge--//
        /////////////
        #region LUNGE
        IEnumerator LungeRoutine(Transform _target)
        {
            // The flag is set first so DetectPlayers, WormWalkEvent and DetectEdges all hold off
            // through the alert, launch and damage window.
            isInLungeRoutine = true;

            if(isInWormWalkRoutine)
            {
                StopCoroutine(wormWalkRoutine);
                isInWormWalkRoutine = false;
            }

            // Any walk pulse is cancelled so the worm stands still during the alert.
            movementSpeedCurrent = 0;

            state.lunge();

            PlaySFXEntityEvent _alertSFXEvent = PlaySFXEntityEvent.Create(entity);
            _alertSFXEvent.sfxId = "sfx/Sandworm_Alert";
            _alertSFXEvent.Send();

            // Waits 0.56 + 0.5 = 1.06 s before aiming, so the direction uses where the target is
            // now, not where it was first seen.
            yield return new WaitForSeconds(lungeAlertTime + lungeWindTime);

            Vector3 _from = _target.position;
            // The aim point keeps the target's x and y and puts z at 0. The y part of the
            // direction tilts the launch up or down.
            Vector3 _targetPos = new Vector3(_from.x, _target.position.y, 0f);
            Vector3 _direction = Vector3.Normalize(_targetPos - transform.position);
            // Mathf.Sign returns 1 for 0, so a target straight above or below counts as being on
            // the right.
            lungeDirection = Mathf.Sign(_direction.x) > 0 ? true : false;
            
            state.LungeEnterTrigger();

            StateManager(SandWormState.Lunge);

            state.isLunging = true;
            // Replaces external velocity outright. For a target straight to the right, the worm
            // launches at 15 units/s along x, which then damps over about 1 s.
            externalVelocity = (_direction) * lungeForce;

            lungeCooldownRoutine = StartCoroutine(LungeCooldownRoutine());

            yield return new WaitForSeconds(lungeWindTime);

            // After the 0.5 s window, the head trigger stops dealing damage, DetectLanding may
            // return to Walk, and contact damage resumes.
            state.isLunging = false;

            state.LungeExitTrigger();

            isInLungeRoutine = false;
        }

        IEnumerator LungeCooldownRoutine() 
        {
            isInLungeCooldownRoutine = true;
            yield return new WaitForSeconds(lungeCooldownDuration);
            isInLungeCooldownRoutine = false;
        }

        /// <summary>
        /// Runs on each peer that receives the lunge-enter trigger, turning the trail on and
        /// playing the lunge sound there.
        /// </summary>
        void OnLungeEnterTrigger()
        {
            lungeTrail.enabled = true;
            AudioManager.instance.PlaySFX("sfx/Sandworm_Lunge", gameObject);
        }

        void OnLungeExitTrigger()
        {
            lungeTrail.enabled = false;
        }

        /// <summary>
        /// Runs on each peer that receives the trigger, so the impact sound and camera shake happen
        /// everywhere.
        /// </summary>
        void OnLungeDamageViewTrigger()
        {
            AudioManager.instance.PlaySFX("sfx/Sandworm_Blockbreak", gameObject);
            EventManager.ExplosionEvent(camShakeData);
        }

        /// <summary>
        /// Callback for the head trigger; it acts only while the networked isLunging flag is set.
        /// </summary>
        public void OnTriggerLungeDamageEnter(Collider col) 
        {
            if(state.isLunging)
            {
                IHealth health = col.GetComponent<IHealth>();
                if(health != null)
                {
                    if(health.GetEntity().isOwner)
                    {
                        health.AdjustHealthLocal(lungeDamage, -1, -1, Vector3.Normalize(health.GetPosition() - transform.position) * 50f);
                    }
                }

                IHittable hittable = col.GetComponent<IHittable>();
                if(hittable != null)
                {
                    // Unlike health and force, HitLocal is called here without an ownership check.
                    hittable.HitLocal(-1);
                }

                IForceable forceable = col.GetComponent<IForceable>();
                if(forceable != null)
                {
                    if(forceable.GetEntity().isOwner)
                    {
                        Vector3 forceDir = Vector3.Normalize(forceable.GetPosition() - transform.position + new Vector3(0, 0.2f, 0));
                        forceable.AddForce(forceDir * lungeForce, true, ForcerId.None, -1, false, true);
                    }
                }

                // The view trigger fires for any collider that enters while the worm is lunging,
                // even one with none of these interfaces.
                state.LungeDamageViewTrigger();
            }
        }


        #endregion

        ////////////////
        //--- Stomp ---//
        ////////////////
        #region STOMPING
        public bool IsCurrentlyStompable()
        {
            // The worm stays stompable until a stomp lands on this peer, which blocks a second
            // stomp before the owner's death routine finishes.
            return isAliveLocal;
        }
        public void StompLocal(int _attackerId, int _teamId) 
        {
            // Marks the worm dead locally at once, then sends an entity event for the squash
            // visuals and a global event naming the attacker.
            isAliveLocal = false;
            IStompableStompViewEntityEvent.Create(entity).Send();
        
            IStompableStompEvent evnt = IStompableStompEvent.Create();
            evnt.targetEntity = entity;
            evnt.attackerId = _attackerId;
            evnt.Send();
        }

        public void StompGlobal(int _attackerId, int _teamId) 
        {
            // Only the owner runs the death routine and the deactivation that follows it.
            if(entity.isOwner) 
            {
                StartCoroutine(StompDeathRoutine());
            }
        }

        public override void OnEvent(IStompableStompViewEntityEvent evnt)
        {
            // Guarded so that repeated view events do not start overlapping squashes.
            if(!isInStompViewRoutine)
            {
                StartCoroutine(StompViewRoutine());
            }
        }

        IEnumerator StompViewRoutine()
        {
            isInStompViewRoutine = true;

            anim.enabled = false;

            ObjectPooler.GetFromPool("prefabs/particles/Particle_HeartBreak", transform.position, Quaternion.identity);
            AudioManager.instance.PlaySFX("sfx/Enemy_Death", gameObject);
            EventManager.ExplosionEvent(camShakeData);
            
            float _time = 0f;
            float _curveValueY = 0; float _curveValueXZ = 0;

            while(_time < squishCurveTime)
            {
                // The curves are sampled over 0 to 0.4 s and multiplied by the base scale 1.5, so
                // a curve value of 1 keeps the normal size.
                _curveValueY = squishCurveY.Evaluate(_time) * 1.5f;
                _curveValueXZ = squishCurveXZ.Evaluate(_time) * 1.5f;
                anchorTransform.localScale = new Vector3(_curveValueXZ, _curveValueY, _curveValueXZ);

                // After 0.1 s of squashing the dissolve starts, once, because the guard blocks a
                // restart while it runs.
                if(_time > 0.1f && !isInDisintegrateOutRoutine)
                {
                    PlayDisintegrateEffect(false);
                }

                _time += Time.deltaTime;
                yield return null;
            }
            
            isInStompViewRoutine = false;
        }

        #endregion 

        ////////////////
        //--- Hit ----//
        ////////////////
        #region HITTING
        public void HitLocal(int _attackerMatchId) 
        {
            IHittableHitViewEntityEvent.Create(entity).Send();

            IHittableHitEvent evnt = IHittableHitEvent.Create();
            evnt.targetEntity = entity;
            evnt.attackerId = _attackerMatchId;
            evnt.Send();
                           
            // Counts toward the Steam sand worm kill stat only when there is a real attacker whose
            // lobby player has local id 0.
            if(_attackerMatchId != -1 && LobbyPlayerRegistry.instance.state.lobbyPlayers[_attackerMatchId].entity.GetComponent<LobbyPlayer>().token.playerLocalId == 0)
            {
                SteamStatsAndAchievements.instance.statPlayerKillsSandWorm++;
            }
        }

        public void HitGlobal() 
        {
            if(entity.isOwner) 
            {
                StartCoroutine(HitDeathRoutine());
            }
        }

        public override void OnEvent(IHittableHitViewEntityEvent evnt)
        {
            AudioManager.instance.PlaySFX("sfx/Enemy_Death", gameObject);
            ObjectPooler.GetFromPool("prefabs/particles/Particle_HeartBreak", transform.position, Quaternion.identity);
            PlayDisintegrateEffect(false);
        }

        #endregion 

        /////////////
        //--death--//
        /////////////
        #region DEATH
        IEnumerator StompDeathRoutine()
        {
            // Stomp and hit deaths share DeathControl and differ only in how long the body stays
            // before deactivation: 0.85 s versus 0.75 s.
            DeathControl();
            yield return new WaitForSeconds(0.85f);
            RePool();
        }

        IEnumerator HitDeathRoutine()
        {
            DeathControl();
            yield return new WaitForSeconds(0.75f);
            RePool();
        }

        void DeathControl()
        {
            // A downward force of 10 with reset replaces any current motion, sending a mid-air
            // worm to the ground.
            AddForce(Vector3.down * stompForceDown, true, ForcerId.None, -1, false, false);

            state.isAlive = false;
            state.isLunging = false;
            movementSpeedCurrent = 0;

            // Stopping a running lunge skips its own exit trigger, so the trigger is fired here to
            // turn the trail off.
            if(isInLungeRoutine) 
            {
                StopCoroutine(lungeRoutine);
                isInLungeRoutine = false;
                state.LungeExitTrigger();
            }
        }
        #endregion

        ///////////////////
        //--disintegrate--//
        ///////////////////
        #region DISINTEGRATE
        void PlayDisintegrateEffect(bool _in)
        {
            // Any running dissolve is stopped first so the two routines never write the shader
            // value at the same time.
            StopDisintegrateEffect();
            
            if(_in)
            {
                disintegrateInRoutine = StartCoroutine(DisintegrateInRoutine());
            }
            else
            {
                disintegrateOutRoutine = StartCoroutine(DisintegrateOutRoutine());
            }
        }

        void StopDisintegrateEffect()
        {
            if(isInDisintegrateInRoutine)
            {
                StopCoroutine(disintegrateInRoutine);
                isInDisintegrateInRoutine = false;
            }

            if(isInDisintegrateOutRoutine)
            {
                StopCoroutine(disintegrateOutRoutine);
                isInDisintegrateOutRoutine = false;
            }
        }

        IEnumerator DisintegrateInRoutine()
        {
            isInDisintegrateInRoutine = true;
            float _time = 0f;

            while(_time < disintegrateInDuration)
            {
                // Fades the property from 0.55 to 0 over 2 s, e.g. 0.275 at 1 s. The loop stops
                // before the end, so the final set pins the value to 0.
                smr.material.SetFloat(hash_disintegrateProgress, Mathf.Lerp(0.55f, 0f, _time/disintegrateInDuration));
                _time += Time.deltaTime;
                yield return null;
            }

            smr.material.SetFloat(hash_disintegrateProgress, 0f);
            isInDisintegrateInRoutine = false;
        }

        IEnumerator DisintegrateOutRoutine()
        {
            isInDisintegrateOutRoutine = true;
            float _time = 0f;

            while(_time < disintegrateOutDuration)
            {
                // The reverse fade: 0 to 0.55 over 0.75 s, pinned to 0.55 at the end.
                smr.material.SetFloat(hash_disintegrateProgress, Mathf.Lerp(0f, 0.55f, _time/disintegrateOutDuration));
                _time += Time.deltaTime;
                yield return null;
            }

            smr.material.SetFloat(hash_disintegrateProgress, 0.55f);
            isInDisintegrateOutRoutine = false;
        }
        #endregion

        ////////////////
        //--- FREEZE ---//
        ////////////////
        #region FREEZE
        void OnFreezeEnterEvent()
        {
            // If the worm is already frozen the state request is ignored, but the effects still
            // play.
            StateManager(SandWormState.Frozen);
            freeze.ClientFreezeStartEffect();
            freezeBurstParticle.Play();
            freezeSustainedParticle.Play();
        }

        void OnFreezeExitEvent()
        {
            // Thawing always returns to Walk, even when the worm was frozen mid-lunge. The burst
            // particle is left to finish on its own.
            StateManager(SandWormState.Walk);
            freeze.ClientFreezeStopEffect();
            freezeSustainedParticle.Stop();
        }
        #endregion
        //////////////////
        //--- Getters --//
        //////////////////
        #region GETTERS
        public Transform GetTransform()
        {
            return transform;
        }

        public int GetTeamId()
        {
            return -1;
        }
        #endregion

        ///////////////////
        //--- Setters ---//
        ///////////////////
        #region SETTERS
        void UpdateAnimator()
        {
            // Copies the distance to the ground and the vertical velocity into networked state on
            // each Walk or Lunge step; after a floor contact velocity.y reads 0.
            state.distanceToGround = physicsController.collisions.belowDistance;
            state.velocityY = velocity.y;
        }
        #endregion

        //////////////////
        //--- Events ---//
        //////////////////
        #region
        public override void OnEvent(PlaySFXEntityEvent evnt)
        {
            // Plays the sound named in the event, such as the alert sent by LungeRoutine, on each
            // peer that receives it.
            AudioManager.instance.PlaySFX(evnt.sfxId, gameObject);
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
