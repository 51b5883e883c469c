/*
 * Runs one networked drone player by splitting its behaviour into feature groups: Awake calls each
 * group's setup, Bolt's Attached copies the attach token into replicated state, and every
 * FixedUpdate applies timed forces, then runs the state machine, then moves. A four-state machine
 * (Airborne, Aim, Frozen, Death) changes only through StateSwitcher, which runs the old state's
 * exit handler before the new state's enter handler; the Freeze component's events drive the
 * Frozen transitions. The velocity field is shared by AddForce, timed forces, stomps and the
 * wormhole, and MovementSimulation damps it and passes the per-step displacement to
 * PhysicsController. Bomb counts, cooldown progress and HUD values are written to the Bolt state,
 * and each visual effect runs as a coroutine whose flag lets a new start stop the running one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace balmy
{
    /// <summary>
    /// The public input and inputIsAiming fields are read here but never assigned in this class, so
    /// whatever drives the drone must write them before FixedUpdate reads them.
    /// </summary>
    public class Drone : Bolt.EntityEventListener<IDroneState>, IPlayer, IForceable, ILockonable, IStompable, IWormholeable
    {
        /// <summary>
        /// The field droneState starts at its default of Airborne (0), and no StateEnter call is
        /// made for that first state. In the shown code, Frozen and Death do no per-step work in
        /// StateSimulation.
        /// </summary>
        private enum DroneState
        {
            Airborne = 0,
            Aim = 1,
            Frozen = 2,
            Death = 3
        }

        /// <summary>
        /// Cast from the Bolt attach token in Attached. Its teamId and playerMatchId are used for
        /// the outline colour, the replicated state and stomp forces.
        /// </summary>
        public GamePlayerToken token;
        private Drone_Health health;
        private NodeCanvas.BehaviourTrees.BehaviourTreeOwner bt;
        private Transform anchor;
        private Transform view;
        private SkinnedMeshRenderer meshRenderer;
        private Color teamColor;

        [System.NonSerialized]
        public bool inputIsAiming;

        [System.NonSerialized]
        public Vector2 input = Vector2.zero;

        /// <summary>
        /// Copied from input only while Airborne and zeroed on leaving that state.
        /// MovementSimulation reads it on every step, whatever the state.
        /// </summary>
        private Vector2 inputMovement = Vector2.zero;
        private Vector2 inputAim = Vector2.zero;

        private DroneState droneState;

        private PhysicsController physicsController;
        /// <summary>
        /// moveSpeedCurrent switches to poisonMoveSpeed on poison enter and back to this value on
        /// poison exit.
        /// </summary>
        private readonly float moveSpeedDefault = 6f;
        private float moveSpeedCurrent = 6f;
        /// <summary>
        /// Used as the SmoothDamp smooth time, so it is roughly the time velocity takes to settle
        /// to zero, not a rate of gain.
        /// </summary>
        private const float acceleration = 0.6f;
        private Vector3 velocity = Vector3.zero;
        private Vector3 velocitySmoothing = Vector3.zero;
        /// <summary>
        /// On contact, the velocity component along the hit axis is reversed and multiplied by this
        /// value.
        /// </summary>
        private const float bounciness = 0.25f;

        /// <summary>
        /// true means facing right (yaw 90), false means facing left (yaw 270). SetRotation keeps
        /// the last facing when horizontal input is zero.
        /// </summary>
        [System.NonSerialized]
        public bool directionLast = true;

        /// <summary>
        /// These fields are a snapshot of the latest AddForceTimed call. A new call overwrites
        /// every one of them and restarts the timer, so only one timed force is active at a time.
        /// </summary>
        private bool forceTimedSimulationActive;
        /// <summary>
        /// Counted in FixedUpdate steps, not seconds, and compared against forceTimedDuration,
        /// which uses the same unit.
        /// </summary>
        private int forceTimedTimer;
        private Vector3 forceTimedPosition = Vector3.zero;
        private float forceTimedStrength;
        private int forceTimedDuration;
        private bool forceTimedReset;
        private float forceTimedRadius;
        private ForcerId forceTimedForcerId;
        private int forceTimedForcerMatchId;
        private bool forceTimedJump;
        private bool forceTimedResetState;

        [System.NonSerialized]
        public Transform firePosition;

        private GameObject cannonChargeMesh;

        [System.NonSerialized]
        public GameObject cannonCharge2dfx;

        private Coroutine scaleChargeMeshRoutine;
        private bool isInScaleChargeMeshRoutine;

        private Freeze freeze;
        private ParticleSystem freezeSustainedParticle;
        private ParticleSystem freezeBurstParticle;

        [System.NonSerialized]
        public bool isFrozen;

        private Poison poison;
        private readonly float poisonMoveSpeed = 2f;
        private readonly float poisonDamageRate = 1f;
        private readonly int poisonDamage = -20;
        private Coroutine poisonEffectRoutine;
        private bool isInPoisonEffectRoutine;

        [Header("Poison")]
        [SerializeField]
        private Color poisonEffectBaseColor;

        [SerializeField]
        private Color poisonEffectFresnelColor;

        /// <summary>
        /// Per-bomb-type refill amounts for the current game mode. The cooldown routine copies them
        /// into bombsCurrent.
        /// </summary>
        private List<int> bombsRegen;

        /// <summary>
        /// Remaining bombs per bomb type, indexed by state.bombTypeCurrent.
        /// </summary>
        [System.NonSerialized]
        public List<int> bombsCurrent;

        private const int bombsMax = 4;
        /// <summary>
        /// Both cooldown fields grow by one second for each shot, so the HUD progress is measured
        /// against the total time queued since the last refill.
        /// </summary>
        private float bombCooldownTimeleft;
        private float bombCooldownStartTime;
        private const float bombCooldownTimeAdded = 1f;
        private Coroutine bombCooldownRoutine;
        private bool isInBombCooldownRoutine;

        /// <summary>
        /// Target pitch and yaw in degrees. They persist between steps, so the drone keeps its last
        /// target when no input changes them.
        /// </summary>
        private float xRot = 0;
        private float yRot = 0;
        private const float rotSpeed = 6f;

        private Animator anim;
        private int hash_isAiming;

        private ParticleSystem particleHeartBreak;

        /// <summary>
        /// The damage effect fades in over damageEffectFadeTime, then plays its progress over
        /// damageEffectDamageTime.
        /// </summary>
        private const float damageEffectFadeTime = 0.1f;
        private const float damageEffectDamageTime = 0.8f;
        private Coroutine damageEffectRoutine;
        private bool isinDamageEffectRoutine;

        private const float stompForceDown = 10f;
        private CamShakeData stompCamShakeData;

        [SerializeField]
        private AnimationCurve squishCurveY;

        [SerializeField]
        private AnimationCurve squishCurveXZ;

        private readonly float squishCurveTime = 0.35f;
        private Coroutine squishRoutine;
        private bool isInSquishRoutine;

        [System.NonSerialized]
        public float miningTime;

        /// <summary>
        /// miningTime stops accumulating once it reaches this value.
        /// </summary>
        private readonly float miningTimeThreshold = 5f;
        private Coroutine miningTimeRoutine;
        private bool isInMiningTimeRoutine;

        [System.NonSerialized]
        public float randomMovementTime;

        private readonly float randomMovementTimeThreshold = 5f;
        private Coroutine randomMovementTimeRoutine;
        private bool isInRandomMovementTimeRoutine;

        private TrailRenderer wormholeTrail;
        private readonly float wormholeXYRandomRange = 2f;
        /// <summary>
        /// Random z offsets for the wormhole path fall between these two values, so the
        /// intermediate points sit off the gameplay plane.
        /// </summary>
        private readonly Vector2 wormholeZRandomRange = new Vector2(-1f, -5f);
        private readonly float wormholeTravelTime = 0.7f;
        private bool isInWormholeRoutine;

        private int hash_EffectBaseColor;
        private int hash_EffectFresnelColor;
        private int hash_EffectEmissiveMultiplier;
        private int hash_EffectBandEmissiveMultiplier;
        private int hash_EffectStrength;
        private int hash_EffectBandProgress;
        private int hash_DamageEffectStrength;
        private int hash_EffectBandColor;
        private int hash_DamageProgress;
        private int hash_OutlineColor;
        private int hash_OutlineWidth;
        private int hash_OpacityClip;
        private int hash_DisintegrateProgress;
        private int hash_TintColor;

        /// <summary>
        /// The call order matters. Shader IDs are fetched first. DroneAwake supplies meshRenderer
        /// and AnimationAwake supplies anim, and FreezeAwake hands both to the Freeze component, so
        /// those two must run before it.
        /// </summary>
        private void Awake()
        {
            ShaderHashesAwake();

            DroneAwake();
            AnimationAwake();
            HealthAwake();
            MovementAwake();
            AimAwake();
            FreezeAwake();
            PoisonAwake();
            BombsAwake();
            StompAwake();
            WormholeAwake();
        }

        private void Start()
        {
            DecommissionStart();
        }

        /// <summary>
        /// Runs when Bolt attaches the entity. Both helpers read token, and they write Bolt state
        /// only when this peer owns the entity.
        /// </summary>
        public override void Attached()
        {
            token = (GamePlayerToken)entity.attachToken;

            DroneAttached();

            BombsAttached();
        }

        /// <summary>
        /// The timed force adds velocity before the state machine picks the input and before
        /// MovementSimulation integrates, so a force takes effect in the same physics step.
        /// </summary>
        private void FixedUpdate()
        {
            ForceTimedSimulation();
            StateSimulation();
            MovementSimulation();
        }

        /// <summary>
        /// Subscribed in Start and removed in OnDisable, so a disabled or destroyed drone no longer
        /// receives round cleanup.
        /// </summary>
        private void DecommissionStart()
        {
            EventManager.RoundCleanupEvent += OnRoundCleanupEvent;
        }

        private void OnDisable()
        {
            EventManager.RoundCleanupEvent -= OnRoundCleanupEvent;
        }

        /// <summary>
        /// Stops the looping charge sound explicitly, because destroying the object skips
        /// AimStateExit, which would otherwise stop it.
        /// </summary>
        private void OnRoundCleanupEvent()
        {
            AudioManager.instance.StopSFX("sfx/Player_Charge", gameObject);

            BoltNetwork.Destroy(gameObject);
        }

        private void DroneAwake()
        {
            health = GetComponent<Drone_Health>();
            bt = GetComponent<NodeCanvas.BehaviourTrees.BehaviourTreeOwner>();
            anchor = transform.Find("RenderTransform/Anchor");
            view = transform.Find("RenderTransform/Anchor/View");
            // Material slot 0 carries the effect, poison, damage and wormhole parameters, and slot
            // 1 carries the team outline.
            meshRenderer = transform.Find("RenderTransform/Anchor/View/mesh_drone/Drone").GetComponent<SkinnedMeshRenderer>();
        }

        private void DroneAttached()
        {
            // teamColor is looked up by token.teamId and applied to the outline material together
            // with the shared outline width.
            teamColor = BomsyData.teamData[token.teamId].teamColor;
            meshRenderer.materials[1].SetColor(hash_OutlineColor, teamColor);
            meshRenderer.materials[1].SetFloat(hash_OutlineWidth, BomsyData.outlineSizeGamePlayer);

            // Only the owner writes replicated state. Other peers read playerMatchId and teamId
            // through GetPlayerMatchId and GetTeamId.
            if (entity.isOwner)
            {
                state.playerMatchId = token.playerMatchId;
                state.teamId = token.teamId;
            }
        }

        /// <summary>
        /// Routes the shared input either into movement (Airborne) or into aim (Aim), updates
        /// facing, and checks for the aim toggle. A state change takes effect in input routing on
        /// the next step. Frozen and Death take no input and apply no rotation.
        /// </summary>
        private void StateSimulation()
        {
            switch (droneState)
            {
                case DroneState.Airborne:
                    inputMovement = input;
                    SetRotation(0);
                    DetectAim();
                    break;
                case DroneState.Aim:
                    inputAim = input;
                    SetRotation(1);
                    DetectAimEnd();
                    break;
                case DroneState.Frozen:
                    break;
            }
        }

        /// <summary>
        /// The exit handler for the old state runs before droneState changes and the enter handler
        /// runs after it. Passing the current state again still runs its exit and enter.
        /// </summary>
        private void StateSwitcher(DroneState _state)
        {
            StateExit(droneState);
            droneState = _state;
            StateEnter(droneState);
        }

        private void StateExit(DroneState _state)
        {
            switch (_state)
            {
                case DroneState.Airborne:
                    AirbornStateExit();
                    break;
                case DroneState.Aim:
                    AimStateExit();
                    break;
                case DroneState.Frozen:
                    FreezeStateExit();
                    break;
                case DroneState.Death:
                    DeathExit();
                    break;
            }
        }

        private void StateEnter(DroneState _state)
        {
            switch (_state)
            {
                case DroneState.Airborne:
                    AirborneStateEnter();
                    break;
                case DroneState.Aim:
                    AimStateEnter();
                    break;
                case DroneState.Frozen:
                    FreezeStateEnter();
                    break;
                case DroneState.Death:
                    DeathEnter();
                    break;
            }
        }

        private void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
        }

        /// <summary>
        /// Adds input times speed times step to velocity, then damps velocity toward zero. With
        /// input (1,0), speed 6 and a 0.02 s step, each step adds 0.12, and SmoothDamp pulls back,
        /// so velocity settles where the gain balances the damping. Poison lowers the speed to 2,
        /// which lowers that balance point.
        /// </summary>
        private void MovementSimulation()
        {
            Vector3 _velocity = inputMovement * moveSpeedCurrent * Time.fixedDeltaTime;
            velocity += _velocity;
            velocity = Vector3.SmoothDamp(velocity, Vector3.zero, ref velocitySmoothing, acceleration);

            // Example: velocity.x of 5 on a wall hit becomes -1.25, which sends the drone back
            // with a quarter of its speed.
            if (physicsController.collisions.left || physicsController.collisions.right)
            {
                velocity.x = velocity.x * -bounciness;
            }

            if (physicsController.collisions.above || physicsController.collisions.below)
            {
                velocity.y = velocity.y * -bounciness;
            }

            // velocity is in units per second, so it is scaled by the step before it goes to the
            // controller as a displacement.
            physicsController.Simulation(velocity * Time.fixedDeltaTime);
        }

        #region IForcable

        /// <summary>
        /// Only _force and _reset affect the result; the other parameters are ignored here. With
        /// _reset, the whole velocity is replaced and the z component becomes 0. Without it, the
        /// force is added to the x and y components.
        /// </summary>
        public void AddForce(Vector2 _force, bool _reset, ForcerId _forcerId, int _forcerMatchId, bool _jump, bool _resetState)
        {
            if (_reset)
            {
                velocity = _force;
            }
            else
            {
                velocity += new Vector3(_force.x, _force.y, 0);
            }
        }

        /// <summary>
        /// Stores the parameters for ForceTimedSimulation and restarts its step counter. A call
        /// made during an active timed force replaces it.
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

        /// <summary>
        /// Runs once per FixedUpdate for forceTimedDuration steps. A duration of 0 ends on the
        /// first step without applying any force.
        /// </summary>
        private void ForceTimedSimulation()
        {
            if (forceTimedSimulationActive)
            {
                if (forceTimedTimer >= forceTimedDuration)
                {
                    forceTimedSimulationActive = false;
                    return;
                }

                // The direction points from the drone toward forceTimedPosition, and the magnitude
                // grows with distance. Example: strength 10, radius 5 and distance 2.5 give a
                // force of 5 toward the position each step. At zero distance, Vector3.Normalize
                // returns a zero vector, so no force is applied.
                float _distance = Vector3.Distance(transform.position, forceTimedPosition);
                float _invertNormalized = ((_distance) / forceTimedRadius);
                Vector3 _invertDirection = Vector3.Normalize(forceTimedPosition - transform.position);
                Vector3 _explosion = _invertDirection * (forceTimedStrength * _invertNormalized);
                // If forceTimedReset is true, velocity is overwritten on every step of the
                // duration instead of accumulating.
                AddForce(_explosion, forceTimedReset, forceTimedForcerId, forceTimedForcerMatchId, forceTimedJump, forceTimedResetState);
                forceTimedTimer++;
            }
        }

        #endregion

        private void AirborneStateEnter()
        {
        }

        /// <summary>
        /// MovementSimulation still reads inputMovement in every state, so without this reset the
        /// last stick direction would keep pushing the drone while it aims or is frozen.
        /// </summary>
        private void AirbornStateExit()
        {
            inputMovement = Vector2.zero;
        }

        private void AimAwake()
        {
            firePosition = transform.Find("RenderTransform/Anchor/View/mesh_drone/DroneRig/Root/Body/Front/FirePosition");
            cannonChargeMesh = transform.Find("RenderTransform/Anchor/View/mesh_drone/DroneRig/Root/Body/Front/mesh_cannonCharge").gameObject;
            cannonCharge2dfx = transform.Find("RenderTransform/Anchor/View/mesh_drone/DroneRig/Root/Body/Front/2dfx_charge").gameObject;
        }

        /// <summary>
        /// Checked only while Airborne, after the rotation step.
        /// </summary>
        private void DetectAim()
        {
            if (inputIsAiming)
            {
                StateSwitcher(DroneState.Aim);
            }
        }

        private void DetectAimEnd()
        {
            if (!inputIsAiming)
            {
                StateSwitcher(DroneState.Airborne);
            }
        }

        /// <summary>
        /// Starts the aim visuals: the animator bool, the looping charge sound, the growing charge
        /// mesh and the 2D charge effect.
        /// </summary>
        private void AimStateEnter()
        {
            anim.SetBool(hash_isAiming, true);
            AudioManager.instance.PlaySFX("sfx/Player_Charge", gameObject);
            StartScaleChargeMeshRoutine(true);
            cannonCharge2dfx.SetActive(true);
        }

        /// <summary>
        /// Passing false stops any running scale routine without restarting it, and then the mesh
        /// is hidden, so a half-scaled mesh is not left visible.
        /// </summary>
        private void AimStateExit()
        {
            inputAim = Vector2.zero;
            anim.SetBool(hash_isAiming, false);
            AudioManager.instance.StopSFX("sfx/Player_Charge", gameObject);
            StartScaleChargeMeshRoutine(false);
            cannonChargeMesh.SetActive(false);
            cannonCharge2dfx.SetActive(false);
        }

        /// <summary>
        /// A running instance is stopped first, so at most one scale routine exists at a time.
        /// </summary>
        private void StartScaleChargeMeshRoutine(bool _start)
        {
            if (isInScaleChargeMeshRoutine)
            {
                StopCoroutine(scaleChargeMeshRoutine);
                isInScaleChargeMeshRoutine = false;
            }

            if (_start)
            {
                scaleChargeMeshRoutine = StartCoroutine(ScaleChargeMeshRoutine());
            }
        }

        /// <summary>
        /// Scales the charge mesh from 0.3 to 1.3 over one second (0.8 at 0.5 s). It then sets 1.3
        /// exactly, because the last frame can stop short of the end value.
        /// </summary>
        private IEnumerator ScaleChargeMeshRoutine()
        {
            isInScaleChargeMeshRoutine = true;

            cannonChargeMesh.SetActive(true);

            float _time = 0f;
            float _ratio = 0f;
            float _scale = 0f;

            while (_time < 1f)
            {
                _ratio = _time / 1f;
                _scale = Mathf.Lerp(0.3f, 1.3f, _ratio);
                cannonChargeMesh.transform.localScale = new Vector3(_scale, _scale, _scale);

                _time += Time.deltaTime;
                yield return null;
            }

            cannonChargeMesh.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

            isInScaleChargeMeshRoutine = false;
        }

        /// <summary>
        /// Both particle systems are stopped so they do not play on spawn. The Freeze component
        /// receives the effect material and animator, and it reports back through the subscribed
        /// events.
        /// </summary>
        private void FreezeAwake()
        {
            freeze = GetComponent<Freeze>();

            freezeSustainedParticle = transform.Find("RenderTransform/Particle_FrozenSustained").GetComponent<ParticleSystem>();
            freezeSustainedParticle.Stop();

            freezeBurstParticle = transform.Find("RenderTransform/Particle_Frozen").GetComponent<ParticleSystem>();
            freezeBurstParticle.Stop();

            freeze.material = meshRenderer.materials[0];
            freeze.animator = anim;

            freeze.FreezeEnterEvent += OnFreezeEnterEvent;
            freeze.FreezeExitEvent += OnFreezeExitEvent;
            freeze.FreezeGetEntityEvent += OnFreezeGetEntityEvent;
            freeze.FreezeStartEffectEvent += OnFreezeStartEffectEvent;
            freeze.FreezeStopEffectEvent += OnFreezeStopEffectEvent;
        }

        /// <summary>
        /// isFrozen is set before the state change, so anything that reads it during
        /// FreezeStateEnter already sees true.
        /// </summary>
        private void OnFreezeEnterEvent()
        {
            isFrozen = true;

            StateSwitcher(DroneState.Frozen);
        }

        private void OnFreezeExitEvent()
        {
            isFrozen = false;

            StateSwitcher(DroneState.Airborne);
        }

        /// <summary>
        /// Paired with FreezeStateExit, which re-enables movement when the state leaves Frozen.
        /// </summary>
        private void FreezeStateEnter()
        {
            physicsController.movementEnabled = false;
        }

        private void FreezeStateExit()
        {
            physicsController.movementEnabled = true;
        }

        /// <summary>
        /// Plays both the burst and the sustained particles, but OnFreezeStopEffectEvent stops only
        /// the sustained one.
        /// </summary>
        private void OnFreezeStartEffectEvent()
        {
            freezeBurstParticle.Play();
            freezeSustainedParticle.Play();

            freeze.ClientFreezeStartEffect();
        }

        private void OnFreezeStopEffectEvent()
        {
            freezeSustainedParticle.Stop();

            freeze.ClientFreezeStopEffect();
        }

        /// <summary>
        /// Lets the Freeze component reach this drone's Bolt entity through an event instead of a
        /// component reference.
        /// </summary>
        private BoltEntity OnFreezeGetEntityEvent()
        {
            return entity;
        }

        /// <summary>
        /// Subscribes to the Poison events and sets how often PoisonDamageEvent fires, using
        /// poisonDamageRate.
        /// </summary>
        private void PoisonAwake()
        {
            poison = GetComponent<Poison>();

            poison.PoisonEnterEvent += OnPoisonEnterEvent;
            poison.PoisonExitEvent += OnPoisonExitEvent;
            poison.PoisonDamageEvent += OnPoisonDamageEvent;
            poison.damageRate = poisonDamageRate;
        }

        /// <summary>
        /// Slows movement, sets the poison colours on the effect material, and restarts the pulsing
        /// strength routine. A second enter while already poisoned restarts the pulse instead of
        /// stacking it.
        /// </summary>
        private void OnPoisonEnterEvent()
        {
            moveSpeedCurrent = poisonMoveSpeed;

            meshRenderer.materials[0].SetColor(hash_EffectBaseColor, poisonEffectBaseColor);
            meshRenderer.materials[0].SetColor(hash_EffectFresnelColor, poisonEffectFresnelColor);
            meshRenderer.materials[0].SetFloat(hash_EffectEmissiveMultiplier, 1f);

            if (isInPoisonEffectRoutine)
            {
                StopCoroutine(poisonEffectRoutine);
                isInPoisonEffectRoutine = false;
            }

            poisonEffectRoutine = StartCoroutine(PoisonEffectRoutine());
        }

        /// <summary>
        /// The pulse is stopped before strength is set to 0; if it were still running, its next
        /// frame would overwrite the 0.
        /// </summary>
        private void OnPoisonExitEvent()
        {
            moveSpeedCurrent = moveSpeedDefault;

            if (isInPoisonEffectRoutine)
            {
                StopCoroutine(poisonEffectRoutine);
                isInPoisonEffectRoutine = false;
            }

            meshRenderer.materials[0].SetFloat(hash_EffectStrength, 0f);
        }

        /// <summary>
        /// The causer is ignored. Each tick applies poisonDamage (-20) locally, with -1 for
        /// attacker and team and a zero direction.
        /// </summary>
        private void OnPoisonDamageEvent(int _causer)
        {
            health.AdjustHealthLocal(poisonDamage, -1, -1, Vector3.zero);
        }

        /// <summary>
        /// Never ends on its own and runs until poison exit or re-enter stops it. The ping-pong
        /// clock runs at three times real time, so strength goes 0 to 1 to 0 every two-thirds of a
        /// second.
        /// </summary>
        private IEnumerator PoisonEffectRoutine()
        {
            isInPoisonEffectRoutine = true;

            float _time = 0f;
            float _pingPongTime = 0f;
            float _value = 0f;

            while (true)
            {
                _value = Mathf.PingPong(_pingPongTime, 1f);
                meshRenderer.materials[0].SetFloat(hash_EffectStrength, _value);

                _time += Time.deltaTime;
                _pingPongTime+=Time.deltaTime * 3f;
                yield return null;
            }
        }

        /// <summary>
        /// The ragdoll force is not used; death is handled entirely by the Death state's enter
        /// handler.
        /// </summary>
        public void Death(Vector3 _ragdollForce)
        {
            StateSwitcher(DroneState.Death);
        }

        /// <summary>
        /// Spawns the death particles from the pool at the current position and stops the behaviour
        /// tree before the object is destroyed.
        /// </summary>
        private void DeathEnter()
        {
            AudioManager.instance.PlaySFX("sfx/Player_Death", gameObject);

            ObjectPooler.GetFromPool("prefabs/particles/Particle_HeartBreak", transform.position, Quaternion.identity);
            ObjectPooler.GetFromPool("prefabs/particles/Particle_DronePieceMain", transform.position, Quaternion.identity);
            ObjectPooler.GetFromPool("prefabs/particles/Particle_DronePieceProp", transform.position, Quaternion.identity);

            bt.StopAllCoroutines();
            bt.StopBehaviour();

            Destroy(gameObject);
        }

        private void DeathExit()
        {
        }

        #region Bombs

        /// <summary>
        /// ToList gives each list its own copy of the mode's bomb set, so decrementing bombsCurrent
        /// changes neither the refill values nor the shared set.
        /// </summary>
        private void BombsAwake()
        {
            bombsRegen = new List<int>();
            bombsCurrent = new List<int>();

            bombsRegen = BomsyData.bombSets[(GameMode)GameManager.instance.state.gameMode].ToList();
            bombsCurrent = BomsyData.bombSets[(GameMode)GameManager.instance.state.gameMode].ToList();
        }

        /// <summary>
        /// Sets the initial HUD count for the selected bomb type, and only on the owner.
        /// </summary>
        private void BombsAttached()
        {
            if (entity.isOwner)
            {
                state.hudBombCount = bombsCurrent[state.bombTypeCurrent];
            }
        }

        /// <summary>
        /// Each shot queues one more second of cooldown. Example: fire at t=0 (left 1, total 1),
        /// then again at t=0.5 (left 1.5, total 2); the HUD then shows (2-1.5)/2 = 0.25. The count
        /// is clamped to the range 0 to bombsMax.
        /// </summary>
        public void BombFired()
        {
            bombCooldownTimeleft += bombCooldownTimeAdded;
            bombCooldownStartTime += bombCooldownTimeAdded;

            // Only one cooldown routine runs at a time; extra shots only lengthen the one that is
            // running.
            if (!isInBombCooldownRoutine)
            {
                bombCooldownRoutine = StartCoroutine(BombCooldownRoutine());
            }

            bombsCurrent[state.bombTypeCurrent] = Mathf.Clamp(bombsCurrent[state.bombTypeCurrent] - 1, 0, bombsMax);
            state.hudBombCount = bombsCurrent[state.bombTypeCurrent];
        }

        /// <summary>
        /// Publishes progress from 0 toward 1 while time remains, then refills. Types with a
        /// positive refill value are set back to that value, not added to, and types with zero keep
        /// their current count.
        /// </summary>
        private IEnumerator BombCooldownRoutine()
        {
            isInBombCooldownRoutine = true;

            float _timeNormalized = 0f;

            while (bombCooldownTimeleft > 0f)
            {
                _timeNormalized = (bombCooldownStartTime - bombCooldownTimeleft) / bombCooldownStartTime;
                state.hudBombCooldown = _timeNormalized;

                bombCooldownTimeleft -= Time.deltaTime;
                yield return null;
            }

            state.hudBombCooldown = 1f;

            // Resetting the total makes the next shot start a fresh normalisation base.
            bombCooldownStartTime = 0f;

            for (int i = 0; i < bombsRegen.Count; i++)
            {
                if (bombsRegen[i] > 0)
                {
                    bombsCurrent[i] = bombsRegen[i];
                }
            }

            state.hudBombCount = bombsCurrent[state.bombTypeCurrent];

            isInBombCooldownRoutine = false;
        }

        #endregion Bombs

        #region Animation

        /// <summary>
        /// Type 0 (airborne) only faces left or right with zero pitch. Type 1 (aim) also pitches
        /// toward the stick. Both read the raw input field. The anchor turns toward the target by 6
        /// × 0.02 = 0.12 of the remaining angle per step at a 0.02 s step, so turns ease in rather
        /// than snap.
        /// </summary>
        private void SetRotation(int _type)
        {
            switch (_type)
            {
                case 0:

                    if (input.x > 0)
                    {
                        yRot = 90;
                        xRot = 0;
                        directionLast = true;
                    }
                    else if (input.x < 0)
                    {
                        yRot = 270;
                        xRot = 0f;
                        directionLast = false;
                    }
                    else
                    {
                        yRot = !directionLast ? 270 : 90;
                        xRot = 0;
                    }

                    break;

                case 1:

                    if (input.x > 0)
                    {
                        yRot = 90;
                        directionLast = true;
                    }
                    else if (input.x < 0)
                    {
                        yRot = 270;
                        directionLast = false;
                    }

                    // The angle is mirrored for the left-facing case, so both sides give the same
                    // pitch. Example: right-facing with input (1,1) gives atan2(1,1) = 45, so xRot
                    // = -45. Left-facing with (-1,1) gives atan2(-1,1) = -45, also -45.
                    if (input.y != 0)
                    {
                        if (directionLast)
                        {
                            xRot = Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg * -1;
                        }
                        else
                        {
                            xRot = Mathf.Atan2(input.y * -1, input.x * -1) * Mathf.Rad2Deg;
                        }
                    }
                    else
                    {
                        xRot = 0;
                    }

                    break;
            }

            Quaternion _rotation = Quaternion.Euler(new Vector3(xRot, yRot, 0));
            anchor.transform.rotation = Quaternion.Slerp(anchor.transform.rotation, _rotation, rotSpeed * Time.fixedDeltaTime);
        }

        /// <summary>
        /// The animator sits on the mesh child. The bool parameter hash is cached once for
        /// AimStateEnter and AimStateExit.
        /// </summary>
        private void AnimationAwake()
        {
            anim = transform.Find("RenderTransform/Anchor/View/mesh_drone").GetComponent<Animator>();

            hash_isAiming = Animator.StringToHash("isAiming");
        }

        #endregion Animation

        #region Health

        /// <summary>
        /// Stopped at start so the heart-break effect plays only when HealthDamageView calls it.
        /// </summary>
        private void HealthAwake()
        {
            particleHeartBreak = transform.Find("RenderTransform/Particle_HeartBreak").GetComponent<ParticleSystem>();
            particleHeartBreak.Stop();
        }

        /// <summary>
        /// Bolt entity event from health. Only damaging adjustments trigger the hit visuals.
        /// </summary>
        public override void OnEvent(IHealthAdjustHealthViewEntityEvent evnt)
        {
            if (evnt.damaged)
            {
                HealthDamageView();
            }
        }

        /// <summary>
        /// Sets fixed damage colours and a high emissive multiplier on the effect material, then
        /// runs the timed fade.
        /// </summary>
        private void HealthDamageView()
        {
            particleHeartBreak.Play();
            meshRenderer.materials[0].SetColor(hash_EffectBaseColor, new Color(0.737f, 0.011f, 0.011f, 1f));
            meshRenderer.materials[0].SetColor(hash_EffectFresnelColor, new Color(0.988f, 0.407f, 0.019f, 1f));
            meshRenderer.materials[0].SetFloat(hash_EffectEmissiveMultiplier, 8f);
            StartDamageEffectRoutine();
        }

        /// <summary>
        /// Restarts the effect if it is already running and plays the hit sound on every call.
        /// </summary>
        public void StartDamageEffectRoutine()
        {
            if (isinDamageEffectRoutine)
            {
                StopCoroutine(damageEffectRoutine);
                isinDamageEffectRoutine = false;
            }

            damageEffectRoutine = StartCoroutine(DamageEffectRoutine());

            AudioManager.instance.PlaySFX("sfx/Player_Hit", gameObject);
        }

        public void StopDamageEffectRoutine()
        {
            if (isinDamageEffectRoutine)
            {
                StopCoroutine(damageEffectRoutine);
                isinDamageEffectRoutine = false;
            }
        }

        /// <summary>
        /// Phase one ramps the damage strength from 0 to 1 over 0.1 s. Phase two drives the damage
        /// progress from 0 to 1 over 0.8 s. Strength then returns to 0. Each phase sets its end
        /// value explicitly, because the last frame usually stops short.
        /// </summary>
        private IEnumerator DamageEffectRoutine()
        {
            isinDamageEffectRoutine = true;

            float _time = 0f;
            float _normalizedTime = 0f;
            while (_time < damageEffectFadeTime)
            {
                _normalizedTime = _time / damageEffectFadeTime;
                meshRenderer.materials[0].SetFloat(hash_DamageEffectStrength, _normalizedTime);

                _time += Time.deltaTime;

                yield return null;
            }
            meshRenderer.materials[0].SetFloat(hash_DamageEffectStrength, 1f);

            _time = 0f;
            while (_time < damageEffectDamageTime)
            {
                _normalizedTime = _time / damageEffectDamageTime;
                meshRenderer.materials[0].SetFloat(hash_DamageProgress, _normalizedTime);

                _time += Time.deltaTime;

                yield return null;
            }
            meshRenderer.materials[0].SetFloat(hash_DamageProgress, 1f);
            meshRenderer.materials[0].SetFloat(hash_DamageEffectStrength, 0f);

            isinDamageEffectRoutine = false;
        }

        #endregion Health

        #region IPlayer

        public void ItemPickupLocal(int _itemId)
        {
        }

        public bool ItemPickupDodgeballLocal()
        {
            return false;
        }

        /// <summary>
        /// Reads the replicated state that the owner set in DroneAttached, so it gives the same
        /// answer on every peer once that state has synced.
        /// </summary>
        public int GetPlayerMatchId()
        {
            return state.playerMatchId;
        }

        public int GetTeamId()
        {
            return state.teamId;
        }

        public BoltEntity GetEntity()
        {
            return entity;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        /// <summary>
        /// Returns the render anchor's position rather than the root transform's.
        /// </summary>
        public Vector3 GetPosition()
        {
            return anchor.position;
        }

        public Transform GetTransform()
        {
            return anchor.transform;
        }

        #endregion IPlayer

        #region IStompable

        /// <summary>
        /// Shake settings sent with each stomp through EventManager.ExplosionEvent.
        /// </summary>
        private void StompAwake()
        {
            stompCamShakeData.strength = 0.1f;
            stompCamShakeData.decreaseFactor = 0f;
            stompCamShakeData.points = 3;
            stompCamShakeData.duration = 0.15f;
        }

        /// <summary>
        /// The drone can be stomped in every state, including Frozen.
        /// </summary>
        public bool IsCurrentlyStompable()
        {
            return true;
        }

        /// <summary>
        /// Applies 10 damage attributed to the attacker, plays the local shake and squash, then
        /// sends a Bolt event naming this entity and the attacker.
        /// </summary>
        public void StompLocal(int _attackerId, int _teamId)
        {
            health.AdjustHealthLocal(-10, _attackerId, _teamId, Vector3.down);
            StompView();

            IStompableStompEvent _evnt = IStompableStompEvent.Create();
            _evnt.targetEntity = entity;
            _evnt.attackerId = _attackerId;
            _evnt.Send();
        }

        /// <summary>
        /// Runs only on the owner. It replaces all current velocity with a downward push of 10,
        /// cancelling any momentum.
        /// </summary>
        public void StompGlobal(int _attackerId, int _teamId)
        {
            if (entity.isOwner)
            {
                AddForce(Vector3.down * stompForceDown, true, ForcerId.None, token.playerMatchId, false, true);
            }
        }

        private void StompView()
        {
            EventManager.ExplosionEvent(stompCamShakeData);

            PlaySquishRoutine();
        }

        private void PlaySquishRoutine()
        {
            if (isInSquishRoutine)
            {
                StopCoroutine(squishRoutine);
                isInSquishRoutine = false;
            }

            squishRoutine = StartCoroutine(SquishRoutine());
        }

        /// <summary>
        /// Evaluates both curves on a time axis from 0 to 0.35 s, so only that span of the curves
        /// is used. The view scale is then reset to one, so an interrupted or finished squish does
        /// not leave the drone distorted.
        /// </summary>
        private IEnumerator SquishRoutine()
        {
            isInSquishRoutine = true;

            float _time = 0f;
            float _curveValueY = 0f;
            float _curveValueXZ = 0f;

            while (_time < squishCurveTime)
            {
                _curveValueY = squishCurveY.Evaluate(_time);
                _curveValueXZ = squishCurveXZ.Evaluate(_time);

                view.transform.localScale = new Vector3(_curveValueXZ, _curveValueY, _curveValueXZ);

                _time += Time.deltaTime;

                yield return null;
            }

            view.transform.localScale = Vector3.one;

            isInSquishRoutine = false;
        }

        #endregion IStompable

        #region Achievements

        /// <summary>
        /// Stops the random-movement timer and clears its time, then resumes mining time from its
        /// current value, because miningTime is not reset here.
        /// </summary>
        public void StartMiningTimeRoutine(bool _start)
        {
            if (isInMiningTimeRoutine)
            {
                StopCoroutine(miningTimeRoutine);
                isInMiningTimeRoutine = false;
            }

            if (_start)
            {
                StartRandomMovementTimeRoutine(false);
                randomMovementTime = 0f;
                miningTimeRoutine = StartCoroutine(MiningTimeRoutine());
            }
        }

        /// <summary>
        /// Accumulates only up to miningTimeThreshold, then ends. Its value stays until random
        /// movement reaches its own threshold.
        /// </summary>
        private IEnumerator MiningTimeRoutine()
        {
            isInMiningTimeRoutine = true;

            while (miningTime < miningTimeThreshold)
            {
                miningTime += Time.deltaTime;
                yield return null;
            }

            isInMiningTimeRoutine = false;
        }

        /// <summary>
        /// Starting with false only stops a running timer, and randomMovementTime keeps its value.
        /// </summary>
        public void StartRandomMovementTimeRoutine(bool _start)
        {
            if (isInRandomMovementTimeRoutine)
            {
                StopCoroutine(randomMovementTimeRoutine);
                isInRandomMovementTimeRoutine = false;
            }

            if (_start)
            {
                randomMovementTimeRoutine = StartCoroutine(RandomMovementTimeRoutine());
            }
        }

        /// <summary>
        /// Reaching five seconds of random movement clears the accumulated mining time.
        /// </summary>
        private IEnumerator RandomMovementTimeRoutine()
        {
            isInRandomMovementTimeRoutine = true;

            while (randomMovementTime < randomMovementTimeThreshold)
            {
                randomMovementTime += Time.deltaTime;
                yield return null;
            }

            miningTime = 0f;
            isInRandomMovementTimeRoutine = false;
        }

        #endregion Achievements

        #region IWormholeable

        private void WormholeAwake()
        {
            wormholeTrail = transform.Find("RenderTransform/Anchor/View/mesh_drone/DroneRig/Root/Body/WormholeTrail").GetComponent<TrailRenderer>();
        }

        /// <summary>
        /// Entering again during an active trip is ignored. The coroutine is not stored, so nothing
        /// else can stop it early.
        /// </summary>
        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            if (!isInWormholeRoutine)
            {
                StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        /// <summary>
        /// Builds a seven-point path: current position, the entrance flattened to z=0, four points
        /// at 20/40/60/80 percent of the entrance-to-exit distance measured from the current
        /// position, then the exit flattened to z=0. Example: with the drone and entrance at (0,0)
        /// and the exit at (10,0), the middle points start at x = 2, 4, 6 and 8.
        /// </summary>
        private IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;

            Vector3[] _wormholePath = new Vector3[7];
            float _distance = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 _direction = Vector3.Normalize(_wormholeExit - _wormholeEnter);
            _wormholePath[0] = transform.position;
            _wormholePath[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
            _wormholePath[2] = transform.position + (_direction * (_distance * 0.2f));
            _wormholePath[3] = transform.position + (_direction * (_distance * 0.4f));
            _wormholePath[4] = transform.position + (_direction * (_distance * 0.6f));
            _wormholePath[5] = transform.position + (_direction * (_distance * 0.8f));
            _wormholePath[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);

            // Only the four middle points are jittered: up to ±2 in x and y, and a z offset
            // between -1 and -5.
            for (int i = 2; i <= 5; i++)
            {
                float _randomX = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float _randomY = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float _randomZ = Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);

                _wormholePath[i] += new Vector3(_randomX, _randomY, _randomZ);
            }

            // Physics is off during the tween, so collisions and MovementSimulation do not fight
            // iTween's movement.
            physicsController.movementEnabled = false;
            anchor.transform.localRotation = Quaternion.LookRotation(Vector3.down);

            wormholeTrail.enabled = true;
            meshRenderer.materials[0].SetColor(hash_EffectBaseColor, new Color(9f, 0f, 23f, 1f));
            meshRenderer.materials[0].SetColor(hash_EffectFresnelColor, new Color(9f, 0f, 23f, 1f));
            meshRenderer.materials[0].SetColor(hash_EffectBandColor, new Color(9f, 0f, 23f, 1f));

            meshRenderer.materials[0].SetFloat(hash_EffectEmissiveMultiplier, 0f);
            meshRenderer.materials[0].SetFloat(hash_EffectBandEmissiveMultiplier, 0f);

            meshRenderer.materials[0].SetFloat(hash_EffectBandProgress, 0f);
            meshRenderer.materials[0].SetFloat(hash_EffectStrength, 1f);

            // iTween follows the path in 0.7 s with easeOutQuad and turns to face along it. The
            // wait of 0.75 s is slightly longer than the travel time, so the tween is done before
            // the drone is snapped back.
            iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", _wormholePath, "movetopath", true, "orienttopath", true, "time", wormholeTravelTime, "easetype", "easeOutQuad"));
            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);

            yield return new WaitForSeconds(0.75f);

            // Restores the drone to the z=0 plane with zero rotation and clears velocity, so no
            // momentum from before the trip carries through the exit.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            anchor.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            anchor.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            velocity = Vector3.zero;

            physicsController.movementEnabled = true;
            wormholeTrail.enabled = false;

            meshRenderer.materials[0].SetFloat(hash_EffectStrength, 0f);

            isInWormholeRoutine = false;
        }

        #endregion IWormholeable

        #region PropertyToID

        /// <summary>
        /// Caches the integer IDs of the shader properties so material calls avoid string lookups.
        /// It runs first in Awake, before anything sets material values.
        /// </summary>
        private void ShaderHashesAwake()
        {
            hash_EffectBaseColor = Shader.PropertyToID("_EffectBaseColor");
            hash_EffectFresnelColor = Shader.PropertyToID("_EffectFresnelColor");
            hash_EffectEmissiveMultiplier = Shader.PropertyToID("_EffectEmissiveMultiplier");
            hash_EffectBandEmissiveMultiplier = Shader.PropertyToID("_EffectBandEmissiveMultiplier");
            hash_EffectStrength = Shader.PropertyToID("_EffectStrength");
            hash_EffectBandColor = Shader.PropertyToID("_EffectBandColor");
            hash_EffectBandProgress = Shader.PropertyToID("_EffectBandProgress");
            hash_DamageEffectStrength = Shader.PropertyToID("_DamageEffectStrength");
            hash_DamageProgress = Shader.PropertyToID("_DamageProgress");
            hash_OutlineColor = Shader.PropertyToID("_OutlineColor");
            hash_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
            hash_OpacityClip = Shader.PropertyToID("_OpacityClip");
            hash_DisintegrateProgress = Shader.PropertyToID("_DisintegrateProgress");
            hash_TintColor = Shader.PropertyToID("_TintColor");
        }

        #endregion PropertyToID
    }
}
