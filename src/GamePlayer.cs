/*
 * Drives one networked player character. The owning instance reads input each physics tick and
 * runs a hand-written state machine over movement, aim and status states, writing the results into
 * the replicated Bolt state. Every instance reacts to state triggers and entity events with
 * particles, sounds, shader-property animation and scale changes. Sibling components (motor, aim,
 * wall jump, swing, roll, blast jump, lifeline, special, freeze, poison) are cached in Awake;
 * their C# events become StateManager requests or Bolt triggers, whose handlers guard gameplay
 * changes with entity.isOwner. Awake must run before Attached, and most effects are coroutines
 * kept in a Coroutine field plus a bool flag so a new request can stop the running one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class GamePlayer : Bolt.EntityEventListener<IGamePlayerState>, IPlayer, IDeathlineable, IWormholeable, ILockonable
    {
        //--- AUDIO ---
        string[] dust = { "prefabs/2dfx/2dfx_Dust10", "prefabs/2dfx/2dfx_Dust11" };
        /// <summary>
        /// Shared index into dust and stepSounds, so the dust puff and the footstep sound of one
        /// step always use the same slot; SpawnRunDust flips it between 0 and 1.
        /// </summary>
        int nextStep = 0;
        string[] stepSounds = { "sfx/Player_Footstep01", "sfx/Player_Footstep02" };
        /// <summary>
        /// Wall-slide dust prefabs picked in turn by SpawnWallSlideDust through nextWallSlideDust,
        /// which wraps after the third entry.
        /// </summary>
        string[] wallSlideDust = {  "prefabs/2dfx/2dfx_WallSlideDust04", "prefabs/2dfx/2dfx_WallSlideDust05",
                                    "prefabs/2dfx/2dfx_WallSlideDust06"};
        /// <summary>
        /// Cycles 0, 1, 2, 0 so consecutive wall-slide puffs rotate through the three prefabs.
        /// </summary>
        int nextWallSlideDust = 0;

        //--- TOKEN ---
        public GamePlayerToken token;

        //--- TRANSFORMS ---
        float xRot = 0;
        /// <summary>
        /// Starts at 90, the yaw CalculateRotation uses for facing right, which matches
        /// directionFacing being set to true in GamePlayerAttached.
        /// </summary>
        float yRot = 90;
        Color teamColor;

        //--- RENDERING ---
        [SerializeField]
        Material playerMaterial;
        Transform renderTransform;
        [System.NonSerialized]
        public Transform rotationTransform;
        [System.NonSerialized]
        public Transform scaleTransform;
        /// <summary>
        /// Two-slot array assigned to all three skinned renderers: slot 0 is the base material
        /// (opaque, or diamond skin while that special is active), slot 1 the outline. Effects swap
        /// a slot and reassign the whole array; the disintegration at death replaces it with a
        /// one-slot array.
        /// </summary>
        [System.NonSerialized]
        public Material[] rendererMaterials = new Material[2];

        //--- HITBOX ---
        BoxCollider boxCollider;

        //--- PHYSICS ---
        Rigidbody rb;
        /// <summary>
        /// Gravity passed to aim.UpdateTrajectory for the aiming preview; it is only used for the
        /// drawn arc here, not applied to this player.
        /// </summary>
        Vector3 bombGravity = new Vector3(0f, -40f, 0f);

        //--- SCRIPTS ---
        [System.NonSerialized]
        public GamePlayer_Input input;
        [System.NonSerialized]
        public PhysicsController physicsController;
        [System.NonSerialized]
        public GamePlayer_Motor motor;
        [System.NonSerialized]
        public GamePlayer_Health health;

        // status effects
        Freeze freeze;
        Poison poison;

        // Move
        [System.NonSerialized]
        public GamePlayer_Stompable stompable;
        [System.NonSerialized]
        public GamePlayer_WallJump wallJump;
        [System.NonSerialized]
        public GamePlayer_Swing swing;
        [System.NonSerialized]
        public GamePlayer_Roll roll;

        // Combat
        [System.NonSerialized]
        public GamePlayer_Aim aim;
        [System.NonSerialized]
        public GamePlayer_BlastJump blastJump;

        // Specials
        GamePlayer_Special special;
        GamePlayer_Lifeline lifeline;

        /// <summary>
        /// Owner-side current state read by StateManager and StateSimulation. It is a plain field,
        /// not part of the replicated state, so other instances only see its effects through
        /// triggers and replicated values.
        /// </summary>
        [System.NonSerialized]
        public PlayerState playerState = PlayerState.Airborne;

        //--- CHARACTER ---
        GameObject meshBody;
        GameObject meshHeadgear;
        GameObject meshCannon;
        [System.NonSerialized]
        public SkinnedMeshRenderer rendererBody;
        [System.NonSerialized]
        public SkinnedMeshRenderer rendererHeadgear;
        [System.NonSerialized]
        public SkinnedMeshRenderer rendererCannon;
        [System.NonSerialized]
        public Material materialOpaque;
        [System.NonSerialized]
        public Material materialOutline;
        [System.NonSerialized]
        public Material materialOutlinePassthrough;
        [System.NonSerialized]
        public Material materialMatcapGold;
        [System.NonSerialized]
        public Material materialDiamondSkin;
        [System.NonSerialized]
        public Transform cannonBone;
        [System.NonSerialized]
        public Transform cannonTransform;
        [System.NonSerialized]
        public Transform cannonFXTransform;
        [System.NonSerialized]
        public GameObject cannonCharge2dfx;
        [System.NonSerialized]
        public GameObject cannonChargeMesh;

        //--- RAGDOLL ---
        Transform boneHips;
        Transform boneFootL;
        Transform boneFootR;
        Rigidbody ragdollHipsRigidbody;
        /// <summary>
        /// All rigidbodies under the body mesh. GamePlayerAwake makes them kinematic with
        /// collisions off, and LaunchRagdoll turns them back on at death.
        /// </summary>
        Rigidbody[] ragdollRigidbody;
        BoxCollider[] ragdollBoxCollider;

        //--- AIM ---
        Coroutine aimUpdateTrajectoryRoutine;
        /// <summary>
        /// Paired with aimUpdateTrajectoryRoutine: the flag shows whether the stored Coroutine is
        /// still running, so StopCoroutine is only called on a live handle. The same
        /// flag-plus-handle pattern is used for the freeze, speedboost, shrink, grow, poison,
        /// squish, damage, band and pickup coroutines below.
        /// </summary>
        bool isInAimUpdateTrajectoryRoutine = false;

        //--- HEALTH ---
        ParticleSystem particleHeartBreak;

        //--- DEATH ---
        ParticleSystem particleDeath;

        //--- STATUS EFFECTS ---
        //- FREEZE
        ParticleSystem freezeSustainedParticle;
        ParticleSystem freezeBurstParticle;
        /// <summary>
        /// Seconds each freeze shader transition lasts; the enter routine ramps FreezeProgress from
        /// 0 to 1 over this time and the exit routine ramps it back to 0.
        /// </summary>
        const float freezeLerpDuration = 0.5f;
        Coroutine freezeEnterEffectRoutine;
        bool isInFreezeEnterEffectRoutine = false;
        Coroutine freezeExitEffectRoutine;
        bool isInFreezeExitEffectRoutine = false;

        //--- SPECIALS ---
        //- SPEEDBOOST
        Transform speedboostTrailTransform;
        ParticleSystem speedboostParticle;
        TrailRenderer speedboostTrail;
        Coroutine speedboostTrailRoutine;
        bool isInSpeedboostTrailRoutine = false;

        //- JUMPBOOST
        ParticleSystem jumpboostParticleL;
        ParticleSystem jumpboostParticleR;

        //- DIAMOND SKIN
        ParticleSystem diamondSkinParticle;
        ParticleSystem diamondSkinSustainParticle;

        //- SHRINK
        ParticleSystem shrinkParticle;
        ParticleSystem growParticle;
        [SerializeField]
        AnimationCurve shrinkScaleCurveXZ;
        [SerializeField]
        AnimationCurve shrinkScaleCurveY;
        /// <summary>
        /// Length in seconds of the shrink and grow scale animations. Both routines use it as the
        /// time they feed to the shrink curves, shrinking forward from 0 to 0.3 and growing
        /// backward from 0.3 to 0.
        /// </summary>
        const float shrinkScaleDurataion = 0.3f;
        Coroutine shrinkScaleRoutine;
        bool isInShrinkScaleRoutine = false;
        Coroutine growScaleRoutine;
        bool isInGrowScaleRoutine = false;

        //- WORMHOLE
        TrailRenderer wormholeTrailL;
        TrailRenderer wormholeTrailR;
        /// <summary>
        /// Range for the random depth offset added to the four middle wormhole path points. Both
        /// values are negative, so the offset is always negative z.
        /// </summary>
        Vector2 wormholeZRandomRange = new Vector2(-1f, -5f);
        const float wormholeXYRandomRange = 2f;
        /// <summary>
        /// Duration handed to the iTween path move. WormholeRoutine waits 0.75 seconds, slightly
        /// longer than this, before resetting position and state, so the tween has finished by
        /// then.
        /// </summary>
        const float wormholeTravelTime = 0.7f;
        bool isInWormholeRoutine = false;

        //- POISON
        const float poisonMoveSpeed = 2f;
        /// <summary>
        /// Copied into poison.damageRate in PoisonAwake; how the Poison component uses it is up to
        /// that component.
        /// </summary>
        const float poisonDamageRate = 1f;
        /// <summary>
        /// Negative because health.AdjustHealthLocal takes a signed amount; each poison damage tick
        /// applies -20.
        /// </summary>
        const int poisonDamage = -20;
        Coroutine poisonEffectRoutine;
        bool isInPoisonEffectRoutine = false;
        [Header("Poison")]
        [SerializeField]
        Color poisonEffectBaseColor;
        [SerializeField]
        Color poisonEffectFresnelColor;

        //- TELEPORT
        ParticleSystem teleportParticle;

        //--- GENERIC EVENTS ---
        //- SQUISH
        [SerializeField]
        AnimationCurve squishCurveY;
        /// <summary>
        /// Together with squishCurveY, evaluated over squishCurveTime seconds by SquishRoutine; the
        /// curve values are written straight into scaleTransform.localScale, so 1 on both curves
        /// means unsquished.
        /// </summary>
        [SerializeField]
        AnimationCurve squishCurveXZ;
        const float squishCurveTime = 0.35f;
        Coroutine squishRoutine;
        bool isInSquishRoutine = false;

        //- LIFELINE
        int achCantDropThisLifelineCount = 0;

        //--- ITEMS ---
        const float damageEffectFadeTime = 0.1f;
        /// <summary>
        /// The damage flash first raises DamageEffectStrength from 0 to 1 over damageEffectFadeTime
        /// (0.1 s), then runs DamageProgress from 0 to 1 over damageEffectDamageTime (0.8 s), about
        /// 0.9 s in all.
        /// </summary>
        const float damageEffectDamageTime = 0.8f;
        Coroutine damageEffectRoutine;
        bool isinDamageEffectRoutine = false;
        ParticleSystem particleItemChar;
        Particle_Char_Item particleItemCharScript;
        ParticleSystem particleItemHeart;
        Coroutine bandEffectRoutine;
        bool isInBandEffectRoutine = false;
        TrailRenderer mainTrail;
        Material mainTrailMat;
        /// <summary>
        /// Fade-in and fade-out length of PickupEffectRoutine; with its 0.6 s hold the whole pickup
        /// glow lasts about 0.9 s.
        /// </summary>
        const float pickupEffectFadeTime = 0.15f;
        Coroutine pickupEffectRoutine;
        bool isInPickupEffectRoutine = false;

        //--- ANIMATION ---
        Animator anim;

        /// <summary>
        /// Unity Awake: caches everything later steps use. Each XxxAwake finds its own child
        /// objects or subscribes to a sibling component, so the call order below matters where one
        /// step reads what an earlier one stored.
        /// </summary>
        protected void Awake()
        {
            // Must run first: it fills renderTransform, the renderers, bones and every sibling
            // component reference (freeze, poison, special, lifeline and so on) that the later
            // Awake helpers dereference.
            GamePlayerAwake();
            // The main trail's material instance is cached once so the trail coroutines can change
            // its tint colour without fetching it again each frame.
            mainTrail = transform.Find("RenderTransform/MainTrail").GetComponent<TrailRenderer>();
            mainTrailMat = mainTrail.material;
            // Runs before FreezeAwake, which copies anim into freeze.animator; reversing the two
            // would hand the Freeze component a null animator.
            AnimatorAwake();
            HealthAwake();
            DeathAwake();
            ItemsAwake();
            PassthroughAwake();
            SpeedboostAwake();
            // Relies on boneFootL and boneFootR found in GamePlayerAwake; the particle systems are
            // searched under those foot bones.
            JumpboostAwake();
            DiamondSkinAwake();
            ShrinkAwake();
            FreezeAwake();
            PoisonAwake();
            WormholeAwake();
            TeleportAwake();
        }

        /// <summary>
        /// Bolt callback after the entity is attached to the network. It reads the spawn token,
        /// dresses the character, hooks view handlers to replicated triggers on every instance, and
        /// only on the owner seeds the replicated state and subscribes to motor, aim and round
        /// events.
        /// </summary>
        public override void Attached()
        {
            // The token sent with the spawn carries skin resource paths, team id, match id, local
            // player id and the comeback flag; the rest of this class reads them through this
            // field.
            token = (GamePlayerToken)entity.attachToken;

            GamePlayerAttached();
            AnimatorAttached();
            AimAttached();
            OffScreenIndicatorAttached();
            TeleportAttached();

            // Skins are chosen by resource path from the token and swapped into the renderers that
            // Awake located, so every instance shows the same model parts.
            rendererBody.sharedMesh = Resources.Load<Mesh>(token.skinBody);
            rendererHeadgear.sharedMesh = Resources.Load<Mesh>(token.skinHeadgear);
            rendererCannon.sharedMesh = Resources.Load<Mesh>(token.skinCannon);

            // Team colour is looked up by token.teamId and kept in teamColor, because the
            // passthrough handlers must reapply it after they replace the outline material.
            teamColor = BomsyData.teamData[token.teamId].teamColor;

            // Slot 1 is the outline material placed by GamePlayerAwake; each renderer gets its own
            // instance, so colour and width are set once per renderer.
            rendererBody.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);
            rendererHeadgear.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);
            rendererCannon.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);
            rendererBody.materials[1].SetFloat(HashManager.hash_OutlineWidth, BomsyData.outlineSizeGamePlayer);
            rendererHeadgear.materials[1].SetFloat(HashManager.hash_OutlineWidth, BomsyData.outlineSizeGamePlayer);
            rendererCannon.materials[1].SetFloat(HashManager.hash_OutlineWidth, BomsyData.outlineSizeGamePlayer);

            // These handlers are bound on every instance, not just the owner, so landing, jump and
            // wall-slide visuals play for all viewers when the owner raises the trigger.
            state.OnIdleRunEnterTrigger += OnIdleRunEnterTrigger;
            state.OnAirborneEnterTrigger += OnAirborneEnterTrigger;
            state.Onjump += OnjumpTrigger;
            state.OnWallSlideEnterTrigger += OnWallSlideEnterTrigger;
            state.OnWallSlideExitTrigger += OnWallSlideExitTrigger;

            PassthroughAttached();
            ComebackAttached();

            state.OnSpeedboostEnterTrigger += OnSpeedboostEnterTrigger;
            state.OnSpeedboostExitTrigger += OnSpeedboostExitTrigger;
            state.OnJumpboostEnterTrigger += OnJumpboostEnterTrigger;
            state.OnJumpboostExitTrigger += OnJumpboostExitTrigger;
            state.OnDiamondSkinEnterTrigger += OnDiamondSkinEnterTrigger;
            state.OnDiamondSkinExitTrigger += OnDiamondSkinExitTrigger;
            state.OnShrinkEnterTrigger += OnShrinkEnterTrigger;
            state.OnShrinkExitTrigger += OnShrinkExitTrigger;
            state.OnFreezeEnterTrigger += OnFreezeEnterTrigger;
            state.OnFreezeExitTrigger += OnFreezeExitTrigger;
            state.OnFreezeStartEffectTrigger += OnFreezeStartEffectTrigger;
            state.OnFreezeStopEffectTrigger += OnFreezeStopEffectTrigger;
            state.OnPoisonEnterTrigger += OnPoisonEnterTrigger;
            state.OnPoisonExitTrigger += OnPoisonExitTrigger;
            state.OnPoisonDamageTrigger += OnPoisonDamageTrigger;

            // Only the owner writes the initial replicated values and listens to the motor and aim
            // components, because only the owner runs the simulation in FixedUpdate.
            if (entity.isOwner)
            {

                state.playerMatchId = token.playerMatchId;
                state.teamId = token.teamId;
                // Starts at 100, the same upper bound ItemPickupHeart clamps to.
                state.health = 100;
                state.chargeRatio = 0f;
                state.dir = 1;

                // Motor events are turned into state machine requests or Bolt triggers by the
                // handlers further down; MotorResetStateEvent drops transient states back to
                // Airborne in OnResetState.
                motor.JumpEnterEvent += OnJumpEnterEvent;
                motor.WallSlideEnterEvent += OnWallSlideEnterEvent;
                motor.WallSlideExitEvent += OnWallSlideExitEvent;
                motor.MotorResetStateEvent += OnResetState;

                aim.AimEnterEvent += OnAimEnterEvent;
                aim.AimExitEvent += OnAimExitEvent;
                aim.FireProjectileEvent += OnFireProjectileEvent;
                aim.RecoilEnterEvent += OnRecoilEnterEvent;
                aim.RecoilExitEvent += OnRecoilExitEvent;
                aim.RecoilNaturalExitEvent += OnRecoilNaturalExitEvent;


                // At round cleanup the owner destroys its own entity through Bolt, which removes
                // it for everyone.
                EventManager.RoundCleanupEvent += OnRoundCleanupEvent;

            }
        }

        /// <summary>
        /// Asks the camera to refresh its targets once this player exists, only if something has
        /// subscribed to the event.
        /// </summary>
        void Start()
        {
            if (EventManager.CameraUpdateTargetsEvent != null)
            {
                EventManager.CameraUpdateTargetsEvent(0f);
            }
        }

        /// <summary>
        /// Unity physics tick. Only the owner simulates: it hands the latest input to the motor,
        /// moves, runs the current state's logic and cooldowns, updates animator parameters, and
        /// publishes the resulting position.
        /// </summary>
        void FixedUpdate()
        {
            if (entity.isOwner)
            {
                // Inputs are copied into the motor before MovementSimulation so the move uses this
                // tick's values; lastDirection comes from the replicated facing flag.
                motor.inputRaw = input.ctrlInputRaw;
                motor.inputMovement = input.resultInputMovement;
                motor.inputJumpButtonDown = input.ctrlJumpButtonDown;
                motor.inputJumpButtonUp = input.ctrlJumpButtonUp;
                motor.lastDirection = state.directionFacing;
                // Movement runs before StateSimulation, so state logic and detectors in the same
                // tick work from the position and velocity the motor has just produced.
                motor.MovementSimulation();
                StateSimulation();
                StateCooldownSimulation();
                AnimatorSimulation();
                // Written after all movement and state logic, so the replicated position reflects
                // where the player ended up this tick.
                state.position = transform.position;
                CommotionSimulation();
            }
        }

        /// <summary>
        /// Bolt callback on removal from the network; the owner drops the motor and round-cleanup
        /// subscriptions it added in Attached.
        /// </summary>
        public override void Detached()
        {
            if (entity.isOwner)
            {
                motor.JumpEnterEvent -= OnJumpEnterEvent;
                motor.WallSlideEnterEvent -= OnWallSlideEnterEvent;
                motor.WallSlideExitEvent -= OnWallSlideExitEvent;

                EventManager.RoundCleanupEvent -= OnRoundCleanupEvent;
            }
        }

        /// <summary>
        /// Raised by EventManager at the end of a round; only the owner subscribed, so only the
        /// owner issues the network destroy.
        /// </summary>
        void OnRoundCleanupEvent()
        {
            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Finds the render hierarchy, sibling components, renderers, materials, cannon parts and
        /// ragdoll parts by fixed child paths; a renamed child in the prefab makes the matching
        /// transform.Find return null.
        /// </summary>
        private void GamePlayerAwake()
        {
            renderTransform = transform.Find("RenderTransform");
            rotationTransform = transform.Find("RenderTransform/RotationTransform");
            scaleTransform = transform.Find("RenderTransform/RotationTransform/ScaleTransform");

            // boxCollider and rb are the live physics body; LaunchRagdoll later disables the
            // collider and destroys the Rigidbody.
            boxCollider = GetComponent<BoxCollider>();
            rb = GetComponent<Rigidbody>();

            input = GetComponent<GamePlayer_Input>();
            physicsController = GetComponent<PhysicsController>();
            motor = GetComponent<GamePlayer_Motor>();
            health = GetComponent<GamePlayer_Health>();
            freeze = GetComponent<Freeze>();
            poison = GetComponent<Poison>();
            stompable = GetComponent<GamePlayer_Stompable>();
            wallJump = GetComponent<GamePlayer_WallJump>();
            swing = GetComponent<GamePlayer_Swing>();
            roll = GetComponent<GamePlayer_Roll>();
            aim = GetComponent<GamePlayer_Aim>();
            blastJump = GetComponent<GamePlayer_BlastJump>();
            special = GetComponent<GamePlayer_Special>();
            lifeline = GetComponent<GamePlayer_Lifeline>();

            meshBody = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body").gameObject;
            meshHeadgear = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_headgear").gameObject;
            meshCannon = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_cannon").gameObject;
            rendererBody = meshBody.GetComponentInChildren<SkinnedMeshRenderer>();
            rendererHeadgear = meshHeadgear.GetComponentInChildren<SkinnedMeshRenderer>();
            rendererCannon = meshCannon.GetComponentInChildren<SkinnedMeshRenderer>();
            // Materials are loaded from Resources by path; slot 0 starts as the opaque player
            // material and slot 1 as the outline.
            materialOpaque = (Material)Resources.Load("materials/Mat_PlayerOpaque");
            materialOutline = (Material)Resources.Load("materials/Mat_Outline");
            materialOutlinePassthrough = (Material)Resources.Load("materials/Mat_OutlinePassthrough");
            materialMatcapGold = (Material)Resources.Load("materials/Mat_PlayerMatcapGold");
            materialDiamondSkin = (Material)Resources.Load("materials/Mat_PlayerDiamondSkin");
            // Assigning the array gives each renderer its own copies, so later per-renderer
            // property changes (outline colour, effect colours) stay separate.
            rendererMaterials[0] = materialOpaque;
            rendererMaterials[1] = materialOutline;
            rendererBody.materials = rendererMaterials;
            rendererHeadgear.materials = rendererMaterials;
            rendererCannon.materials = rendererMaterials;
            // The cannon pieces live on the left forearm bone, so charge effects, the muzzle flash
            // position and the trajectory start follow the arm animation.
            cannonBone = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/spine/chest/shoulder.L/upper_arm.L/forearm.L/cannon");
            cannonTransform = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/spine/chest/shoulder.L/upper_arm.L/forearm.L/cannon/CannonTransform");
            cannonCharge2dfx = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/spine/chest/shoulder.L/upper_arm.L/forearm.L/cannon/2dfx_charge").gameObject;
            cannonFXTransform = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/spine/chest/shoulder.L/upper_arm.L/forearm.L/cannon/CannonFXTransform");
            cannonChargeMesh = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/spine/chest/shoulder.L/upper_arm.L/forearm.L/cannon/mesh_cannonCharge").gameObject;

            boneHips = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips");
            boneFootL = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/foot_IK_main.L/roll_back.L/roll_front.L/foot_IK.L");
            boneFootR = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/foot_IK_main.R/roll_back.R/roll_front.R/foot_IK.R");
            // The hips rigidbody is kept on its own because LaunchRagdoll applies the launch
            // velocity only to it.
            ragdollHipsRigidbody = boneHips.GetComponent<Rigidbody>();
            ragdollRigidbody = meshBody.GetComponentsInChildren<Rigidbody>();
            // Keeps the ragdoll bodies inert and non-colliding while alive so they neither fight
            // the animator nor collide with the main box collider.
            foreach (Rigidbody rb in ragdollRigidbody)
            {
                rb.isKinematic = true;
                rb.detectCollisions = false;
            }
            ragdollBoxCollider = meshBody.GetComponentsInChildren<BoxCollider>();
            foreach (BoxCollider bc in ragdollBoxCollider)
            {
                bc.enabled = false;
            }
        }

        /// <summary>
        /// Binds Bolt's transform replication: the root transform with renderTransform for
        /// smoothing, and the rotation transform separately, then sets the initial facing to right.
        /// </summary>
        private void GamePlayerAttached()
        {
            // The third argument gives Bolt a render transform to move in place of the root when
            // it smooths the replicated position.
            state.SetTransforms(state.transform, transform, renderTransform);
            state.SetTransforms(state.rotationTransform, rotationTransform);

            state.directionFacing = true;
        }

        /// <summary>
        /// Owner-side transition table: for the current state it accepts only the requests listed,
        /// runs the current state's exit call, sets playerState, then runs the new state's enter
        /// call. Any request not listed for the current state is silently ignored, so adding a
        /// state means adding its row and every column that may enter it.
        /// </summary>
        public void StateManager(PlayerState _requestedState)
        {
            switch (playerState)
            {
                // From IdleRun, Swing and Recoil are not accepted; an IdleRun request is a no-op.
                case PlayerState.IdleRun:
                    switch (_requestedState)
                    {
                        case PlayerState.IdleRun:
                            break;
                        case PlayerState.Airborne:
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.WallJump:
                            // Leaving IdleRun or Airborne for any active state first stops the
                            // motor's jump buffer, so a buffered press cannot fire a jump inside
                            // the new state.
                            motor.StopJumpBuffer();
                            playerState = PlayerState.WallJump;
                            wallJump.StateEnter();
                            break;
                        case PlayerState.WallSlide:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.WallSlide;
                            motor.StartWallSlide();
                            break;
                        case PlayerState.Aim:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Aim;
                            aim.StartAim();
                            break;
                        case PlayerState.Roll:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Roll;
                            roll.StateEnter();
                            break;
                        case PlayerState.Frozen:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // Airborne accepts Swing, unlike IdleRun, and an IdleRun request (landing) needs
                // no exit work because nothing was started on entering Airborne.
                case PlayerState.Airborne:
                    switch (_requestedState)
                    {
                        // Airborne requests
                        case PlayerState.IdleRun:
                            playerState = PlayerState.IdleRun;
                            break;
                        case PlayerState.WallJump:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.WallJump;
                            wallJump.StateEnter();
                            break;
                        case PlayerState.WallSlide:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.WallSlide;
                            motor.StartWallSlide();
                            break;
                        case PlayerState.Swing:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Swing;
                            swing.StateEnter();
                            break;
                        case PlayerState.Aim:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Aim;
                            aim.StartAim();
                            break;
                        case PlayerState.Roll:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Roll;
                            roll.StateEnter();
                            break;
                        case PlayerState.Frozen:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            motor.StopJumpBuffer();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // Every transition out of WallJump calls wallJump.StateExit before changing state,
                // so the wall jump component always gets its exit call.
                case PlayerState.WallJump:
                    switch (_requestedState)
                    {
                        case PlayerState.IdleRun:
                            wallJump.StateExit();
                            playerState = PlayerState.IdleRun;
                            break;
                        case PlayerState.Airborne:
                            wallJump.StateExit();
                            playerState = PlayerState.Airborne;
                            break;
                        // A WallJump request while already wall jumping exits and re-enters,
                        // restarting the wall jump from its beginning.
                        case PlayerState.WallJump:
                            wallJump.StateExit();
                            playerState = PlayerState.WallJump;
                            wallJump.StateEnter();
                            break;
                        case PlayerState.WallSlide:
                            wallJump.StateExit();
                            playerState = PlayerState.WallSlide;
                            motor.StartWallSlide();
                            break;
                        case PlayerState.Swing:
                            wallJump.StateExit();
                            playerState = PlayerState.Swing;
                            swing.StateEnter();
                            break;
                        case PlayerState.Aim:
                            wallJump.StateExit();
                            playerState = PlayerState.Aim;
                            aim.StartAim();
                            break;
                        case PlayerState.Roll:
                            wallJump.StateExit();
                            playerState = PlayerState.Roll;
                            roll.StateEnter();
                            break;
                        case PlayerState.Frozen:
                            wallJump.StateExit();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            wallJump.StateExit();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            wallJump.StateExit();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            wallJump.StateExit();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // From WallSlide, motor.StopWallSlide ends the slide on every accepted transition;
                // Swing and a repeated WallSlide request are not accepted.
                case PlayerState.WallSlide:
                    switch (_requestedState)
                    {
                        // WallSlide requests
                        case PlayerState.IdleRun:
                            motor.StopWallSlide();
                            playerState = PlayerState.IdleRun;
                            break;
                        case PlayerState.Airborne:
                            motor.StopWallSlide();
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.WallJump:
                            motor.StopWallSlide();
                            playerState = PlayerState.WallJump;
                            wallJump.StateEnter();
                            break;
                        case PlayerState.Aim:
                            motor.StopWallSlide();
                            playerState = PlayerState.Aim;
                            aim.StartAim();
                            break;
                        case PlayerState.Roll:
                            motor.StopWallSlide();
                            playerState = PlayerState.Roll;
                            roll.StateEnter();
                            break;
                        case PlayerState.Frozen:
                            motor.StopWallSlide();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            motor.StopWallSlide();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            motor.StopWallSlide();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            motor.StopWallSlide();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // Swing may leave to any movement state, including Aim; swing.StateExit always
                // runs first.
                case PlayerState.Swing:
                    switch (_requestedState)
                    {
                        // Swing requests
                        case PlayerState.IdleRun:
                            swing.StateExit();
                            playerState = PlayerState.IdleRun;
                            break;
                        case PlayerState.Airborne:
                            swing.StateExit();
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.WallJump:
                            swing.StateExit();
                            playerState = PlayerState.WallJump;
                            wallJump.StateEnter();
                            break;
                        case PlayerState.WallSlide:
                            swing.StateExit();
                            playerState = PlayerState.WallSlide;
                            motor.StartWallSlide();
                            break;
                        case PlayerState.Aim:
                            swing.StateExit();
                            playerState = PlayerState.Aim;
                            aim.StartAim();
                            break;
                        case PlayerState.Roll:
                            swing.StateExit();
                            playerState = PlayerState.Roll;
                            roll.StateEnter();
                            break;
                        case PlayerState.Frozen:
                            swing.StateExit();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            swing.StateExit();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            swing.StateExit();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            swing.StateExit();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // Aim does not accept IdleRun, Airborne or WallSlide, so landing or falling while
                // aiming leaves the state alone. It is left only by firing (Recoil), blast
                // jumping, rolling or a status state, each calling aim.StopAim first.
                case PlayerState.Aim:
                    switch (_requestedState)
                    {
                        // Aim requests
                        case PlayerState.Recoil:
                            aim.StopAim();
                            playerState = PlayerState.Recoil;
                            aim.StartRecoil();
                            break;
                        case PlayerState.BlastJump:
                            aim.StopAim();
                            playerState = PlayerState.BlastJump;
                            blastJump.StateEnter();
                            break;
                        case PlayerState.Roll:
                            aim.StopAim();
                            playerState = PlayerState.Roll;
                            roll.StateEnter();
                            break;
                        case PlayerState.Frozen:
                            aim.StopAim();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            aim.StopAim();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            aim.StopAim();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            aim.StopAim();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // Recoil stops the recoil on every accepted transition; Recoil re-entering Aim
                // allows aiming again straight after a shot.
                case PlayerState.Recoil:
                    switch (_requestedState)
                    {
                        // Recoil requests
                        case PlayerState.IdleRun:
                            // An IdleRun request from Recoil lands in Airborne instead; the
                            // Airborne state's own landing detection then moves on to IdleRun.
                            aim.StopRecoil();
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.Airborne:
                            aim.StopRecoil();
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.WallJump:
                            aim.StopRecoil();
                            playerState = PlayerState.WallJump;
                            wallJump.StateEnter();
                            break;
                        case PlayerState.WallSlide:
                            aim.StopRecoil();
                            playerState = PlayerState.WallSlide;
                            motor.StartWallSlide();
                            break;
                        case PlayerState.Swing:
                            aim.StopRecoil();
                            playerState = PlayerState.Swing;
                            swing.StateEnter();
                            break;
                        case PlayerState.Aim:
                            aim.StopRecoil();
                            playerState = PlayerState.Aim;
                            aim.StartAim();
                            break;
                        case PlayerState.Roll:
                            aim.StopRecoil();
                            playerState = PlayerState.Roll;
                            roll.StateEnter();
                            break;
                        case PlayerState.Frozen:
                            aim.StopRecoil();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            aim.StopRecoil();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            aim.StopRecoil();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            aim.StopRecoil();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // BlastJump exits the blast jump component on every accepted transition; Aim and
                // BlastJump itself are not accepted here.
                case PlayerState.BlastJump:
                    switch (_requestedState)
                    {
                        // BlastJump requests
                        case PlayerState.IdleRun:
                            blastJump.StateExit();
                            playerState = PlayerState.IdleRun;
                            break;
                        case PlayerState.Airborne:
                            blastJump.StateExit();
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.WallJump:
                            blastJump.StateExit();
                            playerState = PlayerState.WallJump;
                            wallJump.StateEnter();
                            break;
                        case PlayerState.WallSlide:
                            blastJump.StateExit();
                            playerState = PlayerState.WallSlide;
                            motor.StartWallSlide();
                            break;
                        case PlayerState.Swing:
                            blastJump.StateExit();
                            playerState = PlayerState.Swing;
                            swing.StateEnter();
                            break;
                        case PlayerState.Roll:
                            blastJump.StateExit();
                            playerState = PlayerState.Roll;
                            roll.StateEnter();
                            break;
                        case PlayerState.Frozen:
                            blastJump.StateExit();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            blastJump.StateExit();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            blastJump.StateExit();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            blastJump.StateExit();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // Roll cannot be followed directly by Swing, Aim or another Roll; each accepted
                // transition calls roll.StateExit first.
                case PlayerState.Roll:
                    switch (_requestedState)
                    {
                        // Roll requests
                        case PlayerState.IdleRun:
                            roll.StateExit();
                            playerState = PlayerState.IdleRun;
                            break;
                        case PlayerState.Airborne:
                            roll.StateExit();
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.WallJump:
                            roll.StateExit();
                            playerState = PlayerState.WallJump;
                            wallJump.StateEnter();
                            break;
                        case PlayerState.WallSlide:
                            roll.StateExit();
                            playerState = PlayerState.WallSlide;
                            motor.StartWallSlide();
                            break;
                        case PlayerState.Frozen:
                            roll.StateExit();
                            playerState = PlayerState.Frozen;
                            break;
                        case PlayerState.Wormhole:
                            roll.StateExit();
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            roll.StateExit();
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            roll.StateExit();
                            playerState = PlayerState.Dead;
                            break;
                    }
                    break;
                // Lifeline only leaves to Airborne; death and other states are ignored while it
                // runs.
                case PlayerState.Lifeline:
                    switch (_requestedState)
                    {
                        case PlayerState.Airborne:
                            playerState = PlayerState.Airborne;
                            break;
                    }
                    break;
                // Frozen has no exit work here; thawing is driven by OnFreezeExitEvent, whose
                // landing and airborne detections arrive as IdleRun or Airborne requests.
                case PlayerState.Frozen:
                    switch (_requestedState)
                    {
                        // Frozen requests
                        case PlayerState.IdleRun:
                            // As with Recoil, an IdleRun request is turned into Airborne, leaving
                            // landing to the next Airborne tick.
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.Airborne:
                            playerState = PlayerState.Airborne;
                            break;
                        case PlayerState.Aim:
                            playerState = PlayerState.Aim;
                            aim.StartAim();
                            break;
                        case PlayerState.Wormhole:
                            playerState = PlayerState.Wormhole;
                            break;
                        case PlayerState.Lifeline:
                            playerState = PlayerState.Lifeline;
                            lifeline.StartLifeline();
                            break;
                        case PlayerState.Dead:
                            playerState = PlayerState.Dead;
                            break;
                        // Frozen and Roll requests are listed but do nothing, so a roll input
                        // while frozen is swallowed rather than starting a roll.
                        case PlayerState.Frozen:
                            break;
                        case PlayerState.Roll:
                            break;
                    }
                    break;
                // Wormhole is left only by the Airborne request that WormholeRoutine makes when
                // the trip ends.
                case PlayerState.Wormhole:
                    switch (_requestedState)
                    {
                        // Wormhole requests
                        case PlayerState.Airborne:
                            playerState = PlayerState.Airborne;
                            break;
                    }
                    break;
                // No request changes Dead; the player stays dead until the object is destroyed.
                case PlayerState.Dead:
                    // Dead is an end state
                    switch (_requestedState)
                    {

                        case PlayerState.Dead:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the current state's per-tick logic on the owner. Free states copy raw input into
        /// movement and rotation, rotate the model, then call detectors that may request a new
        /// state through StateManager; self-driven states (WallJump, Swing, BlastJump, Roll) hand
        /// the whole tick to their component.
        /// </summary>
        private void StateSimulation()
        {
            switch (playerState)
            {
                case PlayerState.IdleRun:
                    // resultInputMovement feeds the motor on the next FixedUpdate; other states
                    // overwrite or zero it (Aim and Freeze set it to zero when entered).
                    input.resultInputMovement = input.ctrlInputRaw;
                    input.resultInputRotation = input.ctrlInputRaw;
                    CalculateRotation(GamePlayerRotationMode.Default);
                    // check possible state changes
                    motor.DetectJumpNormal();
                    wallJump.Detection();
                    motor.DetectWallSlide();
                    motor.DetectAirborne();
                    aim.DetectAim();
                    aim.DetectHoldingAim();
                    roll.Detection();
                    stompable.DetectStompable();

                    break;
                case PlayerState.Airborne:
                    input.resultInputMovement = input.ctrlInputRaw;
                    input.resultInputRotation = input.ctrlInputRaw;
                    CalculateRotation(GamePlayerRotationMode.Default);
                    // check possible state changes
                    motor.DetectJumpMin();
                    motor.DetectIdleRun();
                    wallJump.Detection();
                    motor.DetectWallSlide();
                    swing.Detection();
                    aim.DetectAim();
                    aim.DetectHoldingAim();
                    roll.Detection();
                    stompable.DetectStompable();

                    break;
                // The wall jump component drives its own movement and exit while in this state; no
                // input is copied here.
                case PlayerState.WallJump:
                    wallJump.Simulation();
                    break;
                case PlayerState.WallSlide:
                    // Only movement input is refreshed; resultInputRotation keeps its last value,
                    // so the facing set on entry stays while sliding.
                    input.resultInputMovement = input.ctrlInputRaw;
                    CalculateRotation(GamePlayerRotationMode.Default);
                    // check possible state changes
                    motor.DetectIdleRun();
                    motor.DetectAirborne();
                    wallJump.Detection();
                    aim.DetectAim();
                    aim.DetectHoldingAim();
                    roll.Detection();
                    stompable.DetectStompable();
                    break;
                case PlayerState.Swing:
                    swing.Simulation();
                    break;
                // Aim input replaces the rotation input, so CalculateRotation in Aim mode points
                // the model along the aim; movement input is not copied, leaving the value zeroed
                // when aim started.
                case PlayerState.Aim:
                    ProcessAimInput();
                    input.resultInputRotation = input.resultInputAim;
                    CalculateRotation(GamePlayerRotationMode.Aim);
                    blastJump.Detection();
                    roll.Detection();
                    break;
                case PlayerState.Recoil:
                    // Only rotation is refreshed in Recoil, so the player can turn but
                    // resultInputMovement is not updated from the stick.
                    input.resultInputRotation = input.ctrlInputRaw;
                    CalculateRotation(GamePlayerRotationMode.Default);
                    // check possible state changes
                    motor.DetectWallSlide();
                    aim.DetectAim();
                    roll.Detection();
                    stompable.DetectStompable();

                    break;
                case PlayerState.BlastJump:
                    blastJump.Simulation();
                    break;
                case PlayerState.Roll:
                    roll.Simulation();
                    break;
                // Frozen, Wormhole and Dead do nothing per tick; leaving them is driven by events
                // and coroutines.
                case PlayerState.Frozen:
                    break;
                case PlayerState.Lifeline:
                    // lock rotation
                    if (!lifeline.isInLifelineSlam)
                    {
                        // During the slam phase of the lifeline the movement input is not
                        // refreshed, so the last value stays in place.
                        input.resultInputMovement = input.ctrlInputRaw;
                    }
                    CalculateRotation(GamePlayerRotationMode.Lifeline);
                    break;
                case PlayerState.Wormhole:
                    break;
                case PlayerState.Dead:
                    break;
            }
        }

        /// <summary>
        /// Cooldowns advance every owner tick whatever the current state, so roll and blast jump
        /// recover even while frozen or aiming.
        /// </summary>
        private void StateCooldownSimulation()
        {
            roll.CooldownSimulation();
            blastJump.CooldownSimulation();
        }

        /// <summary>
        /// Handles the motor's reset request: transient states fall back to Airborne through
        /// StateManager, while Aim, which refuses an Airborne request, instead asks the aim
        /// component to stop its hang.
        /// </summary>
        private void OnResetState()
        {
            switch (playerState)
            {
                case PlayerState.Recoil:
                    StateManager(PlayerState.Airborne);
                    break;
                case PlayerState.Swing:
                    StateManager(PlayerState.Airborne);
                    break;
                case PlayerState.Roll:
                    StateManager(PlayerState.Airborne);
                    break;
                case PlayerState.BlastJump:
                    StateManager(PlayerState.Airborne);
                    break;
                case PlayerState.Aim:
                    aim.StopAimHang();
                    break;
            }
        }

        /// <summary>
        /// Landing trigger handler; runs wherever the trigger arrives, but only the owner changes
        /// state. Every instance plays the landing dust, sound and squish, and re-allows this
        /// player's off-screen indicator.
        /// </summary>
        private void OnIdleRunEnterTrigger()
        {
            if (entity.isOwner)
            {
                StateManager(PlayerState.IdleRun);
            }
            // Dust is spawned 0.1 above the feet and turned 180 degrees when facing right, so the
            // same prefab faces the matching way in both directions.
            ObjectPooler.GetFromPool("prefabs/2dfx/2dfx_LandDust", transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.Euler(0, state.directionFacing ? 180 : 0, 0));
            AudioManager.instance.PlaySFX("sfx/Player_Land", gameObject);

            PlaySquishRoutine();

            // Indicators are indexed by playerMatchId, the same index OffScreenIndicatorAttached
            // filled in.
            UI_OffScreenIndicatorManager.indicators[state.playerMatchId].allowIndicator = true;
        }

        /// <summary>
        /// Public so it can be called per step from outside this class; each call spawns one dust
        /// puff and plays one footstep sound using the shared nextStep slot.
        /// </summary>
        public void SpawnRunDust()
        {
            ObjectPooler.GetFromPool(dust[nextStep], transform.position + new Vector3(0, 0.5f, 0), Quaternion.Euler(0, state.directionFacing ? 180 : 0, 0));
            AudioManager.instance.PlaySFX(stepSounds[nextStep], gameObject);
            // Toggle between the two entries: 0 becomes 1 and 1 becomes 0.
            if (nextStep == 1) { nextStep = 0; } else { nextStep++; }
        }

        /// <summary>
        /// Only the owner acts on the airborne trigger; the trigger itself has no view effects.
        /// </summary>
        private void OnAirborneEnterTrigger()
        {
            if (entity.isOwner)
            {
                StateManager(PlayerState.Airborne);
            }
        }

        /// <summary>
        /// The motor reports a jump on the owner; the jump trigger in the replicated state then
        /// makes OnjumpTrigger run for the view.
        /// </summary>
        private void OnJumpEnterEvent()
        {
            state.jump();
        }

        /// <summary>
        /// Jump sound and dust, with the dust 0.6 above the feet.
        /// </summary>
        private void OnjumpTrigger()
        {
            AudioManager.instance.PlaySFX("sfx/Player_Jump", gameObject);
            ObjectPooler.GetFromPool("prefabs/2dfx/2dfx_JumpDust", transform.position + new Vector3(0f, 0.6f, 0f), Quaternion.identity);
        }

        /// <summary>
        /// State changes first on the owner, then the trigger lets every instance play the
        /// wall-slide audio.
        /// </summary>
        private void OnWallSlideEnterEvent()
        {
            StateManager(PlayerState.WallSlide);
            state.WallSlideEnterTrigger();
        }

        /// <summary>
        /// Raises both the exit trigger for audio and wallSlideEnd, which Bolt's animator binding
        /// from AnimatorAttached can use to end the slide animation.
        /// </summary>
        private void OnWallSlideExitEvent()
        {
            state.WallSlideExitTrigger();
            state.wallSlideEnd();
        }

        /// <summary>
        /// Clears a pending end trigger so an end left over from the previous slide cannot cut this
        /// one short.
        /// </summary>
        private void OnWallSlideEnterTrigger()
        {
            anim.ResetTrigger(HashManager.hash_wallSlideEnd);
            AudioManager.instance.PlaySFX("sfx/Player_WallSlide", gameObject);
        }

        private void OnWallSlideExitTrigger()
        {
            anim.ResetTrigger(HashManager.hash_wallSlideStart);
            AudioManager.instance.StopSFX("sfx/Player_WallSlide", gameObject);
        }

        /// <summary>
        /// Spawns one wall-slide puff at the hand side of the wall and cycles the prefab index.
        /// </summary>
        public void SpawnWallSlideDust()
        {
            // The x offset is 0.2 toward the wall: -0.2 when facing right, +0.2 when facing left,
            // 0.7 up from the root.
            Vector3 _pos = transform.position + new Vector3(state.directionFacing ? -0.2f : 0.2f, 0.7f, 0f);
            Quaternion _rot = Quaternion.Euler(0, state.directionFacing ? 180 : 0, 0);
            ObjectPooler.GetFromPool(wallSlideDust[nextWallSlideDust], _pos, _rot);
            // Wraps after index 2, matching the three entries in wallSlideDust.
            if (nextWallSlideDust == 2) { nextWallSlideDust = 0; } else { nextWallSlideDust++; }
        }

        /// <summary>
        /// Swing view effects: start the main trail untimed and play the swing sound; the exit
        /// handler fades the trail out.
        /// </summary>
        private void OnSwingEnterTrigger()
        {
            StartTrailEffect();
            AudioManager.instance.PlaySFX("sfx/Player_Swing", gameObject);
        }

        private void OnSwingExitTrigger()
        {
            StopTrailEffect();
        }

        /// <summary>
        /// Registers a replicated-property callback, so IsAimingChanged runs whenever isAiming
        /// changes on any instance, not just the owner.
        /// </summary>
        private void AimAttached()
        {
            state.AddCallback("isAiming", IsAimingChanged);
        }

        /// <summary>
        /// Zeroes movement before entering Aim so the motor does not keep the last movement input
        /// while aiming.
        /// </summary>
        private void OnAimEnterEvent()
        {
            input.resultInputMovement = Vector2.zero;
            StateManager(PlayerState.Aim);
        }

        /// <summary>
        /// Clears the aim pitch so the next Default rotation does not keep the tilted angle.
        /// </summary>
        private void OnAimExitEvent()
        {
            xRot = 0f;
        }

        /// <summary>
        /// View side of aiming, driven by the replicated isAiming flag. Turning on shows the
        /// trajectory line, charge effects and sound, grows the charge mesh and starts the
        /// per-frame trajectory update; turning off hides them and stops the update.
        /// </summary>
        private void IsAimingChanged()
        {
            if (state.isAiming)
            {
                anim.ResetTrigger("aimEnd");
                aim.trajectoryRenderer.enabled = true;
                cannonCharge2dfx.SetActive(true);
                cannonChargeMesh.SetActive(true);
                AudioManager.instance.PlaySFX("sfx/Player_Charge", gameObject);
                // The grow routine is not tracked, so a quick aim, release and aim again can run
                // two of them at once on the same mesh.
                StartCoroutine(ScaleChargeMeshRoutine());
                StartAimUpdateTrajectoryRoutine(true);
            }
            else
            {
                aim.trajectoryRenderer.enabled = false;
                cannonCharge2dfx.SetActive(false);
                cannonChargeMesh.SetActive(false);
                AudioManager.instance.StopSFX("sfx/Player_Charge", gameObject);
                StartAimUpdateTrajectoryRoutine(false);
            }
        }

        /// <summary>
        /// Sets resultInputAim from the stick while the fire button is held, or from the mouse
        /// while the mouse fire button is held; mouse wins when both are held because it is written
        /// last. With neither held the previous aim stays.
        /// </summary>
        private void ProcessAimInput()
        {
            if (input.ctrlFireButtonHeld)
            {
                input.resultInputAim = input.ctrlInputRaw;
            }

            // The mouse scheme comes from SettingsManager; values other than 0 and 1 leave the aim
            // unchanged.
            if (input.ctrlFireMouseButtonHeld)
            {
                switch (SettingsManager.mouseControlScheme)
                {
                    case 0:
                        // Scheme 0 is drag-style: the direction from the screen position where the
                        // mouse was pressed to where it is now.
                        input.resultInputAim = Vector3.Normalize(Input.mousePosition - input.ctrlFireMouseButtonDownPosition);
                        break;
                    case 1:
                        // Scheme 1 points from the player's rotation transform to
                        // ctrlFireMousePosition, so that value has to be in the same space as the
                        // transform position.
                        input.resultInputAim = Vector3.Normalize(input.ctrlFireMousePosition - rotationTransform.position);
                        break;

                }

            }
        }

        /// <summary>
        /// Sends an entity event so every instance spawns the muzzle flash at the cannon FX
        /// transform's position and rotation at firing time.
        /// </summary>
        private void OnFireProjectileEvent()
        {
            SpawnParticleEntityEvent particleEvent = SpawnParticleEntityEvent.Create(entity);
            particleEvent.particleId = "prefabs/2dfx/2dfx_CannonFire01";
            particleEvent.position = cannonFXTransform.position;
            particleEvent.rotation = cannonFXTransform.rotation;
            particleEvent.Send();

        }

        /// <summary>
        /// Always stops a running trajectory update first; passing true starts a fresh one, false
        /// leaves it stopped.
        /// </summary>
        public void StartAimUpdateTrajectoryRoutine(bool _start)
        {
            if (isInAimUpdateTrajectoryRoutine)
            {
                StopCoroutine(aimUpdateTrajectoryRoutine);
                isInAimUpdateTrajectoryRoutine = false;
            }
            if (_start)
            {
                aimUpdateTrajectoryRoutine = StartCoroutine(AimUpdateTrajectoryRoutine());
            }

        }

        /// <summary>
        /// Each frame redraws the aim arc from the cannon with the charge-scaled launch velocity
        /// and bombGravity, until stopped by StartAimUpdateTrajectoryRoutine.
        /// </summary>
        private IEnumerator AimUpdateTrajectoryRoutine()
        {
            isInAimUpdateTrajectoryRoutine = true;
            while (true)
            {
                // Launch speed is interpolated by the replicated chargeRatio, e.g. with min 10,
                // max 20 and ratio 0.25 the force is 12.5.
                float _chargeForce = Mathf.Lerp(aim.chargeForceMin, aim.chargeForceMax, state.chargeRatio);
                Vector3 _cannonPos = cannonTransform.position;
                // z is forced to 0 so the preview starts on the gameplay plane even though the
                // cannon bone may sit off it.
                Vector3 _trajectoryStartPos = new Vector3(_cannonPos.x, cannonTransform.position.y, 0f);
                aim.UpdateTrajectory(_trajectoryStartPos, state.aimDirection * _chargeForce, bombGravity);
                yield return null;
            }

        }

        /// <summary>
        /// Grows the charge mesh linearly from 0.3 to 1.3 over one second, e.g. 0.5 s in gives 0.8,
        /// and snaps to exactly 1.3 at the end.
        /// </summary>
        private IEnumerator ScaleChargeMeshRoutine()
        {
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
        }

        /// <summary>
        /// Firing from Aim enters Recoil; StateManager stops aiming and starts the recoil there.
        /// </summary>
        private void OnRecoilEnterEvent()
        {
            StateManager(PlayerState.Recoil);
        }

        private void OnRecoilExitEvent()
        {

        }

        /// <summary>
        /// When recoil ends on its own the player falls back to Airborne.
        /// </summary>
        private void OnRecoilNaturalExitEvent()
        {
            StateManager(PlayerState.Airborne);
        }

        /// <summary>
        /// The heart-break particle is stopped at start so it only plays when damage is shown.
        /// </summary>
        private void HealthAwake()
        {
            particleHeartBreak = transform.Find("RenderTransform/Particle_HeartBreak").GetComponent<ParticleSystem>();
            particleHeartBreak.Stop();
        }

        /// <summary>
        /// Health view entity event: damaged shows the damage flash, otherwise the heal glow.
        /// </summary>
        public override void OnEvent(IHealthAdjustHealthViewEntityEvent evnt)
        {
            if (evnt.damaged)
            {
                HealthDamageView();
            }
            else
            {
                HealthAddedView();
            }
        }

        /// <summary>
        /// Heal view: sets the effect colours and a 5x emissive multiplier on the body, then
        /// PickupEffectRoutine fades EffectStrength in and out.
        /// </summary>
        private void HealthAddedView()
        {
            AudioManager.instance.PlaySFX("sfx/Item_Upgrade", gameObject);
            particleItemHeart.Play();
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(0.756f, 0.098f, 0.396f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(0.988f, 0.501f, 0.674f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 5f);
            StartPickupEffectRoutine();
        }

        /// <summary>
        /// Damage view: red effect colours with an 8x emissive multiplier, then the damage flash
        /// coroutine, which also plays the hit sound.
        /// </summary>
        private void HealthDamageView()
        {
            particleHeartBreak.Play();
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(0.737f, 0.011f, 0.011f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(0.988f, 0.407f, 0.019f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 8f);
            StartDamageEffectRoutine();
            
        }

        /// <summary>
        /// The death particle sits under the hips bone so it follows the ragdoll after it is
        /// launched.
        /// </summary>
        private void DeathAwake()
        {
            particleDeath = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/Particle_Death").GetComponent<ParticleSystem>();
            particleDeath.Stop();
        }

        /// <summary>
        /// Runs on every instance that calls it. The owner switches to Dead, schedules the network
        /// destroy, stops the airborne timer and drops bomb slot 12 if it is held; every instance
        /// untags the object, launches the ragdoll with the given velocity and starts the
        /// disintegrate effect.
        /// </summary>
        public void Death(Vector3 _ragdollForce)
        {
            if (entity.isOwner)
            {
                StateManager(PlayerState.Dead);
                StartCoroutine(DeathRoutine());
                StatsTracker.instance.StartAirborneTimer(false);
                // A non-zero count in slot 12 makes the owner spawn a Bomb_Dodgeball at the player
                // with fired = false.
                if (aim.bombsCurrent[12] > 0)
                {
                    BombToken t = new BombToken();
                    t.fired = false;
                    BoltNetwork.Instantiate(BoltPrefabs.Bomb_Dodgeball, t, rotationTransform.position, Quaternion.identity);
                }
            }
            // Untagged so searches by the old tag no longer find this player.
            gameObject.tag = "Untagged";
            LaunchRagdoll(_ragdollForce);
            StartCoroutine(DeathDisintegrateRoutine());
        }

        /// <summary>
        /// Owner only: the entity is destroyed 2.5 s after death, which equals the 0.5 s delay plus
        /// the 2 s disintegrate time in DeathDisintegrateRoutine.
        /// </summary>
        private IEnumerator DeathRoutine()
        {
            yield return new WaitForSeconds(2.5f);
            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Hands the body from the controller to physics: movement, animator and the main collider
        /// are turned off, the main Rigidbody is removed, and the ragdoll bodies become dynamic and
        /// colliding.
        /// </summary>
        private void LaunchRagdoll(Vector3 _force)
        {
            physicsController.movementEnabled = false;
            // Marked before the animator is disabled so a freeze exit routine finishing later will
            // not turn the animator back on over the ragdoll.
            freeze.freezableDied = true;
            anim.enabled = false;
            boxCollider.enabled = false;
            // The component is destroyed rather than disabled, so any later code using rb on this
            // player would find it gone.
            Destroy(rb);
            AudioManager.instance.PlaySFX("sfx/Player_Death", gameObject);
            meshCannon.SetActive(false);

            foreach (Rigidbody rb in ragdollRigidbody)
            {
                rb.isKinematic = false;
                rb.detectCollisions = true;
            }
            foreach (BoxCollider bc in ragdollBoxCollider)
            {
                bc.enabled = true;
            }
            // Only the hips get the launch velocity; the other ragdoll parts follow through their
            // joints.
            ragdollHipsRigidbody.velocity = _force;
        }

        /// <summary>
        /// After 0.5 s drops the outline slot by giving body and headgear a single opaque material,
        /// plays the death particle, and ramps DisintegrateProgress from 0 to 1 over 2 s; the
        /// cannon was hidden in LaunchRagdoll.
        /// </summary>
        private IEnumerator DeathDisintegrateRoutine()
        {
            float _lerpTime = 2f;
            float _delayTime = 0.5f;
            yield return new WaitForSeconds(_delayTime);
            AudioManager.instance.PlaySFX("sfx/Player_DeathDisintegration", gameObject);
            // Replacing the shared array means any later effect that writes rendererMaterials[1]
            // would go out of range; after death nothing in the shown code does.
            rendererMaterials = new Material[1];
            rendererMaterials[0] = materialOpaque;
            rendererBody.materials = rendererMaterials;
            rendererHeadgear.materials = rendererMaterials;
            particleDeath.Play();

            float _time = 0f;
            float _normalizedTime = 0f;
            // Linear ramp: 1 s in gives progress 0.5. The final writes set exactly 1, since the
            // loop stops before reaching it.
            while (_time < _lerpTime)
            {
                _normalizedTime = _time / _lerpTime;
                rendererBody.materials[0].SetFloat(HashManager.hash_DisintegrateProgress, _normalizedTime);
                rendererHeadgear.materials[0].SetFloat(HashManager.hash_DisintegrateProgress, _normalizedTime);
                _time += Time.deltaTime;
                yield return null;
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_DisintegrateProgress, 1f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_DisintegrateProgress, 1f);

        }

        /// <summary>
        /// Stops the frozen particles and subscribes to the Freeze component's events. The
        /// component also gets this player's animator so it can control it while frozen.
        /// </summary>
        private void FreezeAwake()
        {
            freezeSustainedParticle = transform.Find("RenderTransform/Particle_FrozenSustained").GetComponent<ParticleSystem>();
            freezeSustainedParticle.Stop();
            freezeBurstParticle = transform.Find("RenderTransform/Particle_Frozen").GetComponent<ParticleSystem>();
            freezeBurstParticle.Stop();
            // Relies on AnimatorAwake having run earlier in Awake.
            freeze.animator = anim;
            freeze.FreezeEnterEvent += OnFreezeEnterEvent;
            freeze.FreezeExitEvent += OnFreezeExitEvent;
            freeze.FreezeGetEntityEvent += OnFreezeGetEntityEvent;
            freeze.FreezeStartEffectEvent += OnFreezeStartEffectEvent;
            freeze.FreezeStopEffectEvent += OnFreezeStopEffectEvent;
        }

        /// <summary>
        /// Owner side of being frozen: movement is zeroed, the state machine enters Frozen, and the
        /// trigger starts the frozen particles for every instance.
        /// </summary>
        private void OnFreezeEnterEvent()
        {
            input.resultInputMovement = Vector2.zero;
            StateManager(PlayerState.Frozen);
            state.FreezeEnterTrigger();
        }

        /// <summary>
        /// Leaving the freeze asks the motor to detect air or ground; from Frozen, StateManager
        /// turns either request into Airborne.
        /// </summary>
        private void OnFreezeExitEvent()
        {
            motor.DetectAirborne();
            motor.DetectIdleRun();
            state.FreezeExitTrigger();
        }

        /// <summary>
        /// Sustained ice plus a one-shot burst; only the sustained one is stopped on exit.
        /// </summary>
        private void OnFreezeEnterTrigger()
        {
            freezeSustainedParticle.Play();
            freezeBurstParticle.Play();
        }

        private void OnFreezeExitTrigger()
        {
            freezeSustainedParticle.Stop();
            AudioManager.instance.PlaySFX("sfx/Player_Thaw", gameObject);
        }

        private void OnFreezeStartEffectEvent()
        {
            state.FreezeStartEffectTrigger();
        }

        private void OnFreezeStopEffectEvent()
        {
            state.FreezeStopEffectTrigger();
        }

        /// <summary>
        /// View side of the freeze effect: notifies the Freeze component for this instance, then
        /// fades the ice shader in.
        /// </summary>
        private void OnFreezeStartEffectTrigger()
        {
            freeze.ClientFreezeStartEffect();

            // A start request while the fade-in is already running is ignored rather than
            // restarted.
            if (!isInFreezeEnterEffectRoutine)
            {
                freezeEnterEffectRoutine = StartCoroutine(FreezeEnterEffectRoutine());
            }

        }

        private void OnFreezeStopEffectTrigger()
        {
            freeze.ClientFreezeStopEffect();

            if (!isInFreezeExitEffectRoutine)
            {
                freezeExitEffectRoutine = StartCoroutine(FreezeExitEffectRoutine());
            }
        }

        /// <summary>
        /// Ramps FreezeProgress from 0 to 1 over 0.5 s on the base material of all three renderers,
        /// e.g. 0.25 s in gives 0.5, then sets exactly 1.
        /// </summary>
        private IEnumerator FreezeEnterEffectRoutine()
        {
            isInFreezeEnterEffectRoutine = true;
            float _time = 0f;
            float _progress = 0f;
            while (_time < freezeLerpDuration)
            {
                _progress = _time / freezeLerpDuration;
                rendererBody.materials[0].SetFloat(HashManager.hash_FreezeProgress, _progress);
                rendererHeadgear.materials[0].SetFloat(HashManager.hash_FreezeProgress, _progress);
                rendererCannon.materials[0].SetFloat(HashManager.hash_FreezeProgress, _progress);
                _time += Time.deltaTime;
                yield return null;
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_FreezeProgress, 1f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_FreezeProgress, 1f);
            rendererCannon.materials[0].SetFloat(HashManager.hash_FreezeProgress, 1f);
            isInFreezeEnterEffectRoutine = false;
        }

        /// <summary>
        /// Ramps FreezeProgress from 1 back to 0 over 0.5 s, then re-enables the animator only if
        /// the player has not died, so a thaw cannot restart animation on a ragdoll.
        /// </summary>
        private IEnumerator FreezeExitEffectRoutine()
        {
            isInFreezeExitEffectRoutine = true;
            float _time = 0f;
            float _progress = 0f;
            while (_time < freezeLerpDuration)
            {
                _progress = Mathf.Lerp(1f, 0f, _time / freezeLerpDuration);
                rendererBody.materials[0].SetFloat(HashManager.hash_FreezeProgress, _progress);
                rendererHeadgear.materials[0].SetFloat(HashManager.hash_FreezeProgress, _progress);
                rendererCannon.materials[0].SetFloat(HashManager.hash_FreezeProgress, _progress);
                _time += Time.deltaTime;
                yield return null;
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_FreezeProgress, 0f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_FreezeProgress, 0f);
            rendererCannon.materials[0].SetFloat(HashManager.hash_FreezeProgress, 0f);

            // freezableDied is set in LaunchRagdoll; the null check covers a Freeze component that
            // was given no animator.
            if (!freeze.freezableDied)
            {
                if (freeze.animator != null)
                {
                    freeze.animator.enabled = true;
                }
            }
            isInFreezeExitEffectRoutine = false;
        }

        /// <summary>
        /// Lets the Freeze component get this player's Bolt entity.
        /// </summary>
        private BoltEntity OnFreezeGetEntityEvent()
        {
            return entity;
        }

        /// <summary>
        /// Binds to the special component's passthrough events; the matching state-trigger handlers
        /// are bound in PassthroughAttached because state exists only after attach.
        /// </summary>
        private void PassthroughAwake()
        {
            special.PassthroughEnterEvent += OnPassthroughEnterEvent;
            special.PassthroughExitEvent += OnPassthroughExitEvent;
        }

        private void PassthroughAttached()
        {
            state.OnPassthroughEnterTrigger += OnPassthroughEnterTrigger;
            state.OnPassthroughExitTrigger += OnPassthroughExitTrigger;
        }

        private void OnPassthroughEnterEvent()
        {
            state.PassthroughEnterTrigger();
        }

        private void OnPassthroughExitEvent()
        {
            state.PassthroughExitTrigger();
        }

        /// <summary>
        /// Moves the object to the Passthrough layer, swaps the outline to the passthrough material
        /// and sets OpacityClip to 0 on the base materials.
        /// </summary>
        private void OnPassthroughEnterTrigger()
        {
            gameObject.layer = (int)Layer.Passthrough;
            AudioManager.instance.PlaySFX("sfx/Item_Passthrough", gameObject);

            // Reassigning the array gives each renderer new material instances, so the team colour
            // set in Attached is lost and has to be set again just below.
            rendererMaterials[1] = materialOutlinePassthrough;
            rendererBody.materials = rendererMaterials;
            rendererHeadgear.materials = rendererMaterials;
            rendererCannon.materials = rendererMaterials;

            rendererBody.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);
            rendererHeadgear.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);
            rendererCannon.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);

            // OpacityClip 0 during passthrough; the exit handler puts it back to 1.
            rendererBody.materials[0].SetFloat(HashManager.hash_OpacityClip, 0f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_OpacityClip, 0f);
            rendererCannon.materials[0].SetFloat(HashManager.hash_OpacityClip, 0f);
        }

        /// <summary>
        /// Restores the Player layer, the normal outline and OpacityClip 1; width is set again here
        /// because the reassigned outline instances start from the asset's values.
        /// </summary>
        private void OnPassthroughExitTrigger()
        {
            gameObject.layer = (int)Layer.Player;

            rendererMaterials[1] = materialOutline;
            rendererBody.materials = rendererMaterials;
            rendererHeadgear.materials = rendererMaterials;
            rendererCannon.materials = rendererMaterials;

            rendererBody.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);
            rendererHeadgear.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);
            rendererCannon.materials[1].SetColor(HashManager.hash_OutlineColor, teamColor);

            // Same width as Attached, so the normal outline looks identical before and after a
            // passthrough.
            rendererBody.materials[1].SetFloat(HashManager.hash_OutlineWidth, BomsyData.outlineSizeGamePlayer);
            rendererHeadgear.materials[1].SetFloat(HashManager.hash_OutlineWidth, BomsyData.outlineSizeGamePlayer);
            rendererCannon.materials[1].SetFloat(HashManager.hash_OutlineWidth, BomsyData.outlineSizeGamePlayer);

            rendererBody.materials[0].SetFloat(HashManager.hash_OpacityClip, 1f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_OpacityClip, 1f);
            rendererCannon.materials[0].SetFloat(HashManager.hash_OpacityClip, 1f);
        }

        /// <summary>
        /// Caches the speedboost particle and the trail that SpeedboostTrailRoutine moves, and
        /// subscribes to the special's speedboost events.
        /// </summary>
        private void SpeedboostAwake()
        {
            speedboostParticle = transform.Find("RenderTransform/Particle_SpeedBoost").GetComponent<ParticleSystem>();
            speedboostParticle.Stop();
            speedboostTrailTransform = transform.Find("RenderTransform/SpeedboostTrailAnchor/SpeedboostTrail");
            speedboostTrail = speedboostTrailTransform.GetComponent<TrailRenderer>();
            special.SpeedboostEnterEvent += OnSpeedboostEnterEvent;
            special.SpeedboostExitEvent += OnSpeedboostExitEvent;
        }


        private void OnSpeedboostEnterEvent()
        {
            state.SpeedboostEnterTrigger();
        }

        private void OnSpeedboostExitEvent()
        {
            state.SpeedboostExitTrigger();
        }

        /// <summary>
        /// Owner multiplies the default move speed; every instance plays the boost sound,
        /// particles, moving trail and a two-band blue body effect.
        /// </summary>
        private void OnSpeedboostEnterTrigger()
        {
            if (entity.isOwner)
            {
                // Always computed from the default speed, so a second enter does not stack, e.g.
                // default 6 and multiplier 1.5 gives 9.
                motor.moveSpeedResult = motor.moveSpeedDefault * special.speedboostMultipler;
            }

            AudioManager.instance.PlaySFX("sfx/ItemBoost", gameObject);
            speedboostParticle.Play();
            particleItemChar.Play();
            particleItemCharScript.SetColor(new Color(0f, 0.56f, 0.86f, 1f));
            StartSpeedBoostTrailEffect();
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(0f, 0.36f, 0.68f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(0.23f, 0.8f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 1f);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBandColor, new Color(0f, 0.21f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectBandEmissiveMultiplier, 20f);
            // Fade in, two band sweeps upward, fade out: about 0.15 + 0.6 + 0.15 = 0.9 s.
            PlayBandEffect(true, true, 2, true);
        }

        /// <summary>
        /// Owner restores the default speed; this also overwrites a poison speed if poison is
        /// active at that moment.
        /// </summary>
        private void OnSpeedboostExitTrigger()
        {
            if (entity.isOwner)
            {
                motor.moveSpeedResult = motor.moveSpeedDefault;
            }
            speedboostParticle.Stop();
            particleItemChar.Stop();
            StopSpeedBoostTrailEffect();
        }

        /// <summary>
        /// Restarts the bobbing trail: any running routine is stopped before the trail is enabled
        /// and a new one begins.
        /// </summary>
        private void StartSpeedBoostTrailEffect()
        {
            if (isInSpeedboostTrailRoutine)
            {
                StopCoroutine(speedboostTrailRoutine);
                isInSpeedboostTrailRoutine = false;
            }
            speedboostTrail.enabled = true;
            speedboostTrailRoutine = StartCoroutine(SpeedboostTrailRoutine());
        }

        private void StopSpeedBoostTrailEffect()
        {
            if (isInSpeedboostTrailRoutine)
            {
                StopCoroutine(speedboostTrailRoutine);
                isInSpeedboostTrailRoutine = false;
            }
            speedboostTrail.enabled = false;
        }

        /// <summary>
        /// Endless loop moving the trail anchor between y = -0.1 and y = +0.1, one leg per 0.15 s,
        /// until StopSpeedBoostTrailEffect stops it.
        /// </summary>
        private IEnumerator SpeedboostTrailRoutine()
        {
            isInSpeedboostTrailRoutine = true;
            float _time = 0f;
            float _normalizedTime = 0f;
            float _lerpTime = 0.15f;
            float _offset = 0.1f;
            bool _currentOffset = false;
            // Starts at -0.1, matching the first leg's start point, since _currentOffset is false
            // on the first pass.
            speedboostTrailTransform.localPosition = new Vector3(0f, -_offset, 0f);
            while (true)
            {
                _time = 0f;
                float _newPos;
                float _oldPos;
                if (_currentOffset)
                {
                    _newPos = -_offset;
                    _oldPos = _offset;
                }
                else
                {
                    _newPos = _offset;
                    _oldPos = -_offset;
                }

                while (_time < _lerpTime)
                {
                    _normalizedTime = _time / _lerpTime;
                    float _pos = Mathf.Lerp(_oldPos, _newPos, _normalizedTime);
                    speedboostTrailTransform.localPosition = new Vector3(0f, _pos, 0f);
                    _time += Time.deltaTime;
                    yield return null;
                }
                speedboostTrailTransform.localPosition = new Vector3(0f, _newPos, 0f);
                _currentOffset = !_currentOffset;
            }

        }

        /// <summary>
        /// The jumpboost particles are the first particle systems found under each foot bone cached
        /// in GamePlayerAwake.
        /// </summary>
        private void JumpboostAwake()
        {
            jumpboostParticleL = boneFootL.GetComponentInChildren<ParticleSystem>();
            jumpboostParticleL.Stop();
            jumpboostParticleR = boneFootR.GetComponentInChildren<ParticleSystem>();
            jumpboostParticleR.Stop();
            special.JumpboostEnterEvent += OnJumpboostEnterEvent;
            special.JumpboostExitEvent += OnJumpboostExitEvent;
        }

        private void OnJumpboostEnterEvent()
        {
            state.JumpboostEnterTrigger();
        }

        private void OnJumpboostExitEvent()
        {
            state.JumpboostExitTrigger();
        }

        /// <summary>
        /// Owner sets jump velocity and wall jump force from their defaults times the special's
        /// multipliers; every instance plays the boost sound, body band effect and foot particles.
        /// </summary>
        private void OnJumpboostEnterTrigger()
        {
            if (entity.isOwner)
            {
                // Built from the default values, so repeated enters never compound the boost.
                motor.jumpVelocityCurrent = motor.jumpVelocityDefault * special.jumpNormalMultiplier;
                wallJump.wallJumpForceResult = wallJump.wallJumpForceDefault * special.wallJumpMultiplier;
            }

            AudioManager.instance.PlaySFX("sfx/ItemBoost", gameObject);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(0f, 0.36f, 0.68f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(0.23f, 0.8f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 1f);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBandColor, new Color(0f, 0.21f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectBandEmissiveMultiplier, 20f);
            PlayBandEffect(true, true, 2, true);
            particleItemChar.Play();
            particleItemCharScript.SetColor(new Color(0f, 0.56f, 0.86f, 1f));
            jumpboostParticleL.Play();
            jumpboostParticleR.Play();
        }

        /// <summary>
        /// Owner restores default jump values; the view side stops the foot particles.
        /// </summary>
        private void OnJumpboostExitTrigger()
        {
            if (entity.isOwner)
            {
                motor.jumpVelocityCurrent = motor.jumpVelocityDefault;
                wallJump.wallJumpForceResult = wallJump.wallJumpForceDefault;
            }

            jumpboostParticleL.Stop();
            jumpboostParticleR.Stop();
            speedboostParticle.Stop();
        }

        /// <summary>
        /// One burst particle on activation and a sustained one that runs until the skin ends.
        /// </summary>
        private void DiamondSkinAwake()
        {
            diamondSkinParticle = transform.Find("RenderTransform/Particle_DiamondSkin").GetComponent<ParticleSystem>();
            diamondSkinParticle.Stop();
            diamondSkinSustainParticle = transform.Find("RenderTransform/Particle_DiamondSkinSustain").GetComponent<ParticleSystem>();
            diamondSkinSustainParticle.Stop();
            special.DiamondSkinEnterEvent += OnDiamondSkinEnterEvent;
            special.DiamondSkinExitEvent += OnDiamondSkinExitEvent;
        }

        /// <summary>
        /// Besides the trigger, sets the replicated diamondSkinIsActive flag so other code can read
        /// whether the skin is active.
        /// </summary>
        private void OnDiamondSkinEnterEvent()
        {
            state.DiamondSkinEnterTrigger();
            state.diamondSkinIsActive = true;
        }

        private void OnDiamondSkinExitEvent()
        {
            state.DiamondSkinExitTrigger();
            state.diamondSkinIsActive = false;
        }

        /// <summary>
        /// Plays the activation burst and sustain particles and swaps the base slot to the diamond
        /// skin material on all three renderers.
        /// </summary>
        private void OnDiamondSkinEnterTrigger()
        {
            AudioManager.instance.PlaySFX("sfx/Item_DiamondActivate", gameObject);
            diamondSkinParticle.Play();
            diamondSkinSustainParticle.Play();

            // Any effect colours set on the previous base-material instances are lost with this
            // swap.
            rendererMaterials[0] = materialDiamondSkin;
            rendererBody.materials = rendererMaterials;
            rendererHeadgear.materials = rendererMaterials;
            rendererCannon.materials = rendererMaterials;
        }

        /// <summary>
        /// Stops only the sustained particle and restores the opaque base material.
        /// </summary>
        private void OnDiamondSkinExitTrigger()
        {
            diamondSkinSustainParticle.Stop();

            rendererMaterials[0] = materialOpaque;
            rendererBody.materials = rendererMaterials;
            rendererHeadgear.materials = rendererMaterials;
            rendererCannon.materials = rendererMaterials;
        }

        /// <summary>
        /// Shrink and grow each have a particle played on the matching trigger.
        /// </summary>
        private void ShrinkAwake()
        {
            shrinkParticle = transform.Find("RenderTransform/Particle_Shrink").GetComponent<ParticleSystem>();
            shrinkParticle.Stop();
            growParticle = transform.Find("RenderTransform/Particle_Grow").GetComponent<ParticleSystem>();
            growParticle.Stop();
            special.ShrinkEnterEvent += OnShrinkEnterEvent;
            special.ShrinkExitEvent += OnShrinkExitEvent;
        }

        private void OnShrinkEnterEvent()
        {
            state.ShrinkEnterTrigger();
        }

        private void OnShrinkExitEvent()
        {
            state.ShrinkExitTrigger();
        }

        /// <summary>
        /// Every instance runs the shrink scale animation, particle, sound and a two-band blue body
        /// effect.
        /// </summary>
        private void OnShrinkEnterTrigger()
        {
            StartShrinkScaleRoutine(true);
            shrinkParticle.Play();
            AudioManager.instance.PlaySFX("sfx/Item_Shrink", gameObject);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(0f, 0.36f, 0.68f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(0.23f, 0.8f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 1f);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBandColor, new Color(0f, 0.21f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectBandEmissiveMultiplier, 20f);
            PlayBandEffect(true, true, 2, true);

        }

        /// <summary>
        /// Growing back reuses the same body band effect as shrinking.
        /// </summary>
        private void OnShrinkExitTrigger()
        {
            StartGrowScaleRoutine(true);
            growParticle.Play();
            AudioManager.instance.PlaySFX("sfx/Item_Grow", gameObject);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(0f, 0.36f, 0.68f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(0.23f, 0.8f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 1f);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBandColor, new Color(0f, 0.21f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectBandEmissiveMultiplier, 20f);
            PlayBandEffect(true, true, 2, true);

        }

        /// <summary>
        /// Stops a shrink already in progress before starting a new one; it does not stop a grow
        /// that may still be running.
        /// </summary>
        private void StartShrinkScaleRoutine(bool _start)
        {
            if (isInShrinkScaleRoutine)
            {
                StopCoroutine(shrinkScaleRoutine);
                isInShrinkScaleRoutine = false;
            }

            if (_start)
            {
                shrinkScaleRoutine = StartCoroutine(ShrinkScaleRoutine());
            }

        }

        /// <summary>
        /// Scales the root over 0.3 s using curve values mapped from 0.75 to 0.4, then fixes the
        /// scale at 0.4 and refreshes the physics controller's ray setup for the smaller body.
        /// </summary>
        private IEnumerator ShrinkScaleRoutine()
        {
            isInShrinkScaleRoutine = true;
            float _time = 0f;
            float _curveValueXZ = 0f;
            float _curveValueY = 0f;
            while (_time < shrinkScaleDurataion)
            {
                _curveValueXZ = shrinkScaleCurveXZ.Evaluate(_time);
                _curveValueY = shrinkScaleCurveY.Evaluate(_time);
                // A curve value of 0 gives scale 0.75 and 1 gives 0.4, e.g. 0.5 gives 0.575; X/Z
                // and Y follow separate curves for a squash-and-stretch look.
                float _scaleXZ = Mathf.Lerp(0.75f, 0.4f, _curveValueXZ);
                float _scaleY = Mathf.Lerp(0.75f, 0.4f, _curveValueY);
                transform.localScale = new Vector3(_scaleXZ, _scaleY, _scaleXZ);
                _time += Time.deltaTime;
                yield return null;
            }
            // Snapped to a uniform 0.4 whatever the curves ended on, so the collision size is
            // always the same after shrinking.
            transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            // Ray origins and spacing depend on the collider size, so they are recalculated only
            // after the final scale is set.
            physicsController.UpdateRaycastOrigins();
            physicsController.CalculateRaySpacing();
            isInShrinkScaleRoutine = false;
        }

        private void StartGrowScaleRoutine(bool _start)
        {
            if (isInGrowScaleRoutine)
            {
                StopCoroutine(growScaleRoutine);
                isInGrowScaleRoutine = false;
            }

            if (_start)
            {
                growScaleRoutine = StartCoroutine(GrowScaleRoutine());
            }

        }

        /// <summary>
        /// Mirror of ShrinkScaleRoutine: ends at a uniform 0.75 and refreshes the ray setup again.
        /// </summary>
        private IEnumerator GrowScaleRoutine()
        {
            isInGrowScaleRoutine = true;
            // Time runs backward from 0.3 to 0, so the same curves are traced in reverse and the
            // shape grows back along the path it shrank.
            float _time = shrinkScaleDurataion;
            float _curveValueXZ = 0f;
            float _curveValueY = 0f;
            while (_time > 0f)
            {
                _curveValueXZ = shrinkScaleCurveXZ.Evaluate(_time);
                _curveValueY = shrinkScaleCurveY.Evaluate(_time);
                float _scaleXZ = Mathf.Lerp(0.75f, 0.4f, _curveValueXZ);
                float _scaleY = Mathf.Lerp(0.75f, 0.4f, _curveValueY);
                transform.localScale = new Vector3(_scaleXZ, _scaleY, _scaleXZ);
                _time -= Time.deltaTime;
                yield return null;
            }
            transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
            physicsController.UpdateRaycastOrigins();
            physicsController.CalculateRaySpacing();
            isInGrowScaleRoutine = false;
        }

        /// <summary>
        /// Two trails hang from the upper arms and are only enabled for the wormhole trip.
        /// </summary>
        private void WormholeAwake()
        {
            wormholeTrailL = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/spine/chest/shoulder.L/upper_arm.L/WormholeTrailL").GetComponent<TrailRenderer>();
            wormholeTrailR = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/spine/chest/shoulder.R/upper_arm.R/WormholeTrailR").GetComponent<TrailRenderer>();
        }

        /// <summary>
        /// Ignored while a trip is running, so overlapping wormhole contacts cannot start a second
        /// path.
        /// </summary>
        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            if (!isInWormholeRoutine)
            {
                StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        /// <summary>
        /// Moves the player along a seven-point curved path from the current position through the
        /// entrance to the exit over 0.7 s with effects on, then after 0.75 s resets to the plane,
        /// clears rotation and velocity, and returns to Airborne.
        /// </summary>
        private IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;
            Vector3[] _path = new Vector3[7];
            // The direction and distance come from entrance to exit, but the middle points are
            // laid out from the player's current position.
            float _wormholeDistance = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 _wormholeNormal = Vector3.Normalize(_wormholeExit - _wormholeEnter);
            _path[0] = transform.position;
            _path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
            // Points 2 to 5 sit at 20, 40, 60 and 80 percent of that distance along the direction,
            // e.g. a distance of 10 places them 2, 4, 6 and 8 units out.
            _path[2] = transform.position + (_wormholeNormal * (_wormholeDistance * 0.2f));
            _path[3] = transform.position + (_wormholeNormal * (_wormholeDistance * 0.4f));
            _path[4] = transform.position + (_wormholeNormal * (_wormholeDistance * 0.6f));
            _path[5] = transform.position + (_wormholeNormal * (_wormholeDistance * 0.8f));
            _path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);
            // Each middle point is offset up to 2 units in x and y and pushed negative in z by
            // wormholeZRandomRange, so every trip takes a different curve behind the plane.
            for (int i = 2; i <= 5; i++)
            {
                float _randomX = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float _randomY = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float _randomZ = Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);
                _path[i] = _path[i] + new Vector3(_randomX, _randomY, _randomZ);
            }
            // Enters Wormhole before disabling movement; from Aim or any other accepted state,
            // StateManager runs that state's exit first.
            StateManager(PlayerState.Wormhole);
            physicsController.movementEnabled = false;
            // The model is turned to look straight down for the trip; the end of the routine
            // resets the rotation.
            rotationTransform.localRotation = Quaternion.LookRotation(Vector3.down);
            wormholeTrailL.enabled = true;
            wormholeTrailR.enabled = true;
            anim.ResetTrigger(HashManager.hash_wormhole);
            anim.ResetTrigger(HashManager.hash_wormholeEnd);
            state.wormhole();
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(9f, 0f, 23f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(9f, 0f, 23f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBandColor, new Color(9f, 0f, 23f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 0f);
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectBandEmissiveMultiplier, 0f);
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectBandProgress, 0f);
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, 1f);
            rendererHeadgear.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(9f, 0f, 23f, 1f));
            rendererHeadgear.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(9f, 0f, 23f, 1f));
            rendererHeadgear.materials[0].SetColor(HashManager.hash_EffectBandColor, new Color(9f, 0f, 23f, 1f));
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 0f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_EffectBandEmissiveMultiplier, 0f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_EffectBandProgress, 0f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_EffectStrength, 1f);
            rendererCannon.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(9f, 0f, 23f, 1f));
            rendererCannon.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(9f, 0f, 23f, 1f));
            rendererCannon.materials[0].SetColor(HashManager.hash_EffectBandColor, new Color(9f, 0f, 23f, 1f));
            rendererCannon.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 0f);
            rendererCannon.materials[0].SetFloat(HashManager.hash_EffectBandEmissiveMultiplier, 0f);
            rendererCannon.materials[0].SetFloat(HashManager.hash_EffectBandProgress, 0f);
            rendererCannon.materials[0].SetFloat(HashManager.hash_EffectStrength, 1f);
            // iTween moves the root along the path with movetopath and orienttopath and an
            // ease-out curve.
            iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", _path, "movetopath", true, "orienttopath", true, "time", wormholeTravelTime, "easetype", "easeOutQuad"));
            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);
            // Waits past the 0.7 s travel time so the tween has finished before the position is
            // taken over again.
            yield return new WaitForSeconds(0.75f);
            // Only z is reset, keeping the arrival x and y, since the random path points may leave
            // the player behind the plane.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            rotationTransform.rotation = Quaternion.Euler(0f, 0f, 0f);
            rotationTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            motor.velocity = Vector3.zero;
            // Wormhole accepts only an Airborne request, which is made here before movement is
            // re-enabled.
            StateManager(PlayerState.Airborne);
            physicsController.movementEnabled = true;
            wormholeTrailL.enabled = false;
            wormholeTrailR.enabled = false;
            anim.ResetTrigger(HashManager.hash_wormhole);
            anim.ResetTrigger(HashManager.hash_wormholeEnd);
            state.wormholeEnd();
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, 0f);
            rendererHeadgear.materials[0].SetFloat(HashManager.hash_EffectStrength, 0f);
            rendererCannon.materials[0].SetFloat(HashManager.hash_EffectStrength, 0f);
            isInWormholeRoutine = false;
        }

        /// <summary>
        /// Subscribes to the Poison component and sets its damage rate from poisonDamageRate.
        /// </summary>
        private void PoisonAwake()
        {
            poison.PoisonEnterEvent += OnPoisonEnterEvent;
            poison.PoisonExitEvent += OnPoisonExitEvent;
            poison.PoisonDamageEvent += OnPoisonDamageEvent;
            poison.damageRate = poisonDamageRate;
        }

        private void OnPoisonEnterEvent()
        {
            state.PoisonEnterTrigger();
        }

        private void OnPoisonExitEvent()
        {
            state.PoisonExitTrigger();
        }

        /// <summary>
        /// Each poison tick applies poisonDamage through AdjustHealthLocal with the poisoning
        /// attacker's match id.
        /// </summary>
        private void OnPoisonDamageEvent(int _attackerMatchId)
        {
            health.AdjustHealthLocal(poisonDamage, _attackerMatchId, -1, Vector3.zero);
        }

        /// <summary>
        /// Owner sets the move speed to a fixed 2, not a multiple; every instance tints the body
        /// with the poison colours and starts the pulsing strength loop.
        /// </summary>
        private void OnPoisonEnterTrigger()
        {
            if (entity.isOwner)
            {
                // Any speedboost speed is overwritten while poisoned; exiting poison sets the
                // default speed again.
                motor.moveSpeedResult = poisonMoveSpeed;
            }

            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, poisonEffectBaseColor);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, poisonEffectFresnelColor);
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 1f);

            // A new poison restarts the pulse instead of running two loops on the same material.
            if (isInPoisonEffectRoutine)
            {
                StopCoroutine(poisonEffectRoutine);
                isInPoisonEffectRoutine = false;
            }

            poisonEffectRoutine = StartCoroutine(PoisonEffectRoutine());
        }

        /// <summary>
        /// Restores the default speed on the owner, stops the pulse and clears EffectStrength so
        /// the tint disappears.
        /// </summary>
        private void OnPoisonExitTrigger()
        {
            if (entity.isOwner)
            {
                motor.moveSpeedResult = motor.moveSpeedDefault;
            }

            if (isInPoisonEffectRoutine)
            {
                StopCoroutine(poisonEffectRoutine);
                isInPoisonEffectRoutine = false;
            }

            rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, 0f);
        }

        private void OnPoisonDamageTrigger()
        {

        }

        /// <summary>
        /// Endless pulse of EffectStrength until stopped by the exit trigger.
        /// </summary>
        private IEnumerator PoisonEffectRoutine()
        {
            isInPoisonEffectRoutine = true;
            float _time = 0f;
            float _pingPongTime = 0f;
            float _value = 0f;
            while (true)
            {
                // PingPong goes 0 to 1 and back over 2 time units; since the time advances 3 units
                // per second, one full cycle takes about 0.67 s.
                _value = Mathf.PingPong(_pingPongTime, 1f);
                rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, _value);
                _time += Time.deltaTime;
                _pingPongTime += Time.deltaTime * 3f;
                yield return null;
            }
        }

        /// <summary>
        /// Teleport particle stopped at start so it only plays on teleport.
        /// </summary>
        private void TeleportAwake()
        {
            teleportParticle = transform.Find("RenderTransform/Particle_Char_ItemTele2").GetComponent<ParticleSystem>();
            teleportParticle.Stop();
        }

        /// <summary>
        /// Plain assignment, replacing any handler already on the trigger instead of adding one.
        /// </summary>
        private void TeleportAttached()
        {
            state.OnTeleportViewTrigger = OnTeleportViewTrigger;
        }

        /// <summary>
        /// When _contact is false the player is moved to _position here; when true the position is
        /// left to the caller. The view trigger fires either way.
        /// </summary>
        public void Teleport(Vector3 _position, bool _contact)
        {
            if (!_contact)
            {
                transform.position = _position;
            }
            state.TeleportViewTrigger();
        }

        /// <summary>
        /// Teleport view: sound, blue glow through PickupEffectRoutine, and the teleport particle.
        /// </summary>
        private void OnTeleportViewTrigger()
        {
            AudioManager.instance.PlaySFX("sfx/Player_Teleport", gameObject);
            rendererBody.materials[0].SetColor(HashManager.hash_EffectBaseColor, new Color(0f, 0.36f, 0.68f, 1f));
            rendererBody.materials[0].SetColor(HashManager.hash_EffectFresnelColor, new Color(0.23f, 0.8f, 1f, 1f));
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectEmissiveMultiplier, 1f);
            StartPickupEffectRoutine();

            teleportParticle.Play();

        }

        /// <summary>
        /// Restarts the squish from the beginning if one is already playing.
        /// </summary>
        public void PlaySquishRoutine()
        {
            if (isInSquishRoutine)
            {
                StopCoroutine(squishRoutine);
                isInSquishRoutine = false;
            }
            squishRoutine = StartCoroutine(SquishRoutine());
        }

        /// <summary>
        /// Writes the curve values straight into scaleTransform's local scale for 0.35 s and then
        /// resets it to one.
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
                // Only the child scaleTransform is squished, so the root scale used by shrink and
                // grow and by collision is unaffected.
                scaleTransform.localScale = new Vector3(_curveValueXZ, _curveValueY, _curveValueXZ);
                _time += Time.deltaTime;
                yield return null;
            }
            // Always ends at exactly one regardless of the curves' last values.
            scaleTransform.localScale = Vector3.one;
            isInSquishRoutine = false;
        }

        /// <summary>
        /// Owner only. With a lifeline and not already in Lifeline, enters the lifeline state and
        /// counts it for local player 0; otherwise sends a death event unless already dead.
        /// </summary>
        public void HitDeathline()
        {
            if (entity.isOwner)
            {
                // The Lifeline check stops a second deathline contact during the lifeline from
                // starting it again.
                if (lifeline.hasLifeline && playerState != PlayerState.Lifeline)
                {
                    StateManager(PlayerState.Lifeline);
                    // Counted only for the local player with local id 0; from the second lifeline
                    // use on, the achievement detection is called on every further use.
                    if (entity.isControllerOrOwner && token.playerLocalId == 0)
                    {
                        achCantDropThisLifelineCount++;
                        if (achCantDropThisLifelineCount >= 2)
                        {
                            StatsTracker.instance.AchCantDropThisDetection();
                        }
                    }
                }
                else
                {
                    // The death event carries attacker -1 and this entity; Death is not called
                    // directly here.
                    if (playerState != PlayerState.Dead)
                    {
                        GamePlayerDeathEvent deathEvent = GamePlayerDeathEvent.Create();
                        deathEvent.playerMatchId = state.playerMatchId;
                        deathEvent.attackerId = -1;
                        deathEvent.targetEntity = entity;
                        deathEvent.Send();
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the damage flash and plays the hit sound each time, even if a flash is running.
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
        /// Two phases on the body material: strength 0 to 1 over 0.1 s, then progress 0 to 1 over
        /// 0.8 s; at the end strength returns to 0.
        /// </summary>
        private IEnumerator DamageEffectRoutine()
        {
            isinDamageEffectRoutine = true;
            float _time = 0f;
            float _normalizedTime = 0f;
            while (_time < damageEffectFadeTime)
            {
                _normalizedTime = _time / damageEffectFadeTime;
                rendererBody.materials[0].SetFloat(HashManager.hash_DamageEffectStrength, _normalizedTime);
                _time += Time.deltaTime;
                yield return null;
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_DamageEffectStrength, 1f);

            _time = 0f;
            while (_time < damageEffectDamageTime)
            {
                _normalizedTime = _time / damageEffectDamageTime;
                rendererBody.materials[0].SetFloat(HashManager.hash_DamageProgress, _normalizedTime);
                _time += Time.deltaTime;
                yield return null;
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_DamageProgress, 1f);
            rendererBody.materials[0].SetFloat(HashManager.hash_DamageEffectStrength, 0f);
            isinDamageEffectRoutine = false;
        }

        /// <summary>
        /// Caches the heart and item particles and the script that sets the item particle colour.
        /// </summary>
        private void ItemsAwake()
        {
            particleItemHeart = transform.Find("RenderTransform/Particle_Char_ItemHeart").GetComponent<ParticleSystem>();
            particleItemHeart.Stop();
            particleItemChar = transform.Find("RenderTransform/Particle_Char_Item").GetComponent<ParticleSystem>();
            particleItemCharScript = particleItemChar.GetComponent<Particle_Char_Item>();
            particleItemChar.Stop();
        }

        /// <summary>
        /// Picks up only when bomb slot 12 holds less than one, sending a view event and adding to
        /// that slot; returns whether it was taken.
        /// </summary>
        public bool ItemPickupDodgeballLocal()
        {
            bool _pickup = false;
            if (aim.bombsCurrent[12] < 1)
            {
                _pickup = true;
                ItemPickupDodgeballEntityEvent evnt = ItemPickupDodgeballEntityEvent.Create(entity);
                evnt.Send();
                ItemPickupBomb(12);
            }

            return _pickup;
        }

        /// <summary>
        /// View side of the pickup above: only the generic pickup sound.
        /// </summary>
        public override void OnEvent(ItemPickupDodgeballEntityEvent evnt)
        {
            ItemPickupBombView();
        }

        /// <summary>
        /// Owner only. Counts the pickup in the lobby player's match stats when that lobby entity
        /// is controlled here, sends the view event, then applies the item's gameplay effect.
        /// </summary>
        public void ItemPickupLocal(int _itemId)
        {
            if (entity.isOwner)
            {
                // The lobby player record is found by playerMatchId.
                if (LobbyPlayerRegistry.lobbyPlayers[state.playerMatchId].entity.isControllerOrOwner)
                {
                    LobbyPlayerRegistry.lobbyPlayers[state.playerMatchId].state.matchStats.itemsPickedUp++;
                }

                // The view event goes out before the effect is applied, so its sound plays even
                // when the bomb slot is full.
                ItemPickupEntityEvent evnt = ItemPickupEntityEvent.Create(entity);
                evnt.itemId = _itemId;
                evnt.Send();
                // Item ids map to bomb slots, specials, blast radius, lifeline or a heart; an id
                // not listed here has no gameplay effect.
                switch (_itemId)
                {
                    case (int)ItemId.BombStandard:
                        ItemPickupBomb((int)BombId.Bomb01_Standard);
                        break;
                    case (int)ItemId.BombStickyStandard:
                        ItemPickupBomb((int)BombId.Bomb03_StickyStandard);
                        break;
                    case (int)ItemId.BombStickySuper:
                        ItemPickupBomb((int)BombId.Bomb04_StickySuper);
                        break;
                    case (int)ItemId.BombWormhole:
                        ItemPickupBomb((int)BombId.Bomb02_Wormhole);
                        break;
                    case (int)ItemId.BonusRolling:
                        ItemPickupSpecial((int)SpecialAbility.Speedboost);
                        break;
                    case (int)ItemId.BonusBlastbilize:
                        ItemPickupBomb((int)BombId.Bomb05_StandardSuper);
                        break;
                    case (int)ItemId.BlastRadiusIncrease:
                        ItemPickupBlastRadius();
                        break;
                    case (int)ItemId.BonusFullSend:
                        ItemPickupSpecial((int)SpecialAbility.Jumpboost);
                        break;
                    case (int)ItemId.BombStandardSuper:
                        ItemPickupBomb((int)BombId.Bomb06_WindDisjunctor);
                        break;
                    case (int)ItemId.BonusLifeline:
                        ItemPickupLifeline();
                        break;
                    case (int)ItemId.BombLifesteal:
                        ItemPickupBomb((int)BombId.Bomb07_Lifelink);
                        break;
                    case (int)ItemId.BonusLockOn:
                        ItemPickupSpecial((int)SpecialAbility.Shrink);
                        break;
                    case (int)ItemId.ItemLifeup:
                        ItemPickupHeart();
                        break;
                    case (int)ItemId.BombNemesis:
                        ItemPickupBomb((int)BombId.Bomb12_Nemesis);
                        break;
                    case (int)ItemId.BombMirage:
                        ItemPickupBomb((int)BombId.Bomb08_Mirage);
                        break;
                    case (int)ItemId.BombSinker:
                        ItemPickupBomb((int)BombId.Bomb09_Sinker);
                        break;
                    case (int)ItemId.BonusWallstomp:
                        ItemPickupSpecial((int)SpecialAbility.Passthrough);
                        break;
                    case (int)ItemId.BombShrink:
                        ItemPickupBomb((int)BombId.Bomb11_Shrinker);
                        break;
                    case (int)ItemId.BonusDiamondskin:
                        ItemPickupSpecial((int)SpecialAbility.DiamondSkin);
                        break;
                }
            }
        }

        /// <summary>
        /// View side of item pickups: bombs and specials play the generic sound through their own
        /// methods, as do blast radius and lifeline.
        /// </summary>
        public override void OnEvent(ItemPickupEntityEvent evnt)
        {
            switch (evnt.itemId)
            {
                case (int)ItemId.BombStandard:
                case (int)ItemId.BombStickyStandard:
                case (int)ItemId.BombStickySuper:
                case (int)ItemId.BombWormhole:
                case (int)ItemId.BonusBlastbilize:
                case (int)ItemId.BombStandardSuper:
                case (int)ItemId.BombLifesteal:
                case (int)ItemId.BombMirage:
                case (int)ItemId.BombSinker:
                case (int)ItemId.BombShrink:
                case (int)ItemId.BombNemesis:
                    ItemPickupBombView();
                    break;
                case (int)ItemId.BonusRolling:
                case (int)ItemId.BonusFullSend:
                case (int)ItemId.BonusLockOn:
                case (int)ItemId.BonusWallstomp:
                case (int)ItemId.BonusDiamondskin:
                    ItemPickupSpecialView();
                    break;
                case (int)ItemId.BlastRadiusIncrease:
                    ItemPickupBlastRadiusView();
                    break;
                case (int)ItemId.BonusLifeline:
                    ItemPickupLifelineView();
                    break;
                // No sound here for the heart; ItemPickupHeart sends the health view event that
                // plays it.
                case (int)ItemId.ItemLifeup:
                    break;
            }
        }

        /// <summary>
        /// Only flags the lifeline; HitDeathline reads it.
        /// </summary>
        private void ItemPickupLifeline()
        {
            lifeline.hasLifeline = true;
        }

        private void ItemPickupLifelineView()
        {
            AudioManager.instance.PlaySFX("sfx/Item_Generic", gameObject);
        }

        /// <summary>
        /// Owner adds 25 health clamped to 0..100; every instance that calls it sends the heal view
        /// event.
        /// </summary>
        private void ItemPickupHeart()
        {
            if (entity.isOwner)
            {
                // e.g. 90 + 25 = 115, clamped to 100.
                state.health = Mathf.Clamp(state.health + 25, 0, 100);
            }
            IHealthAdjustHealthViewEntityEvent evnt = IHealthAdjustHealthViewEntityEvent.Create(entity);
            evnt.damaged = false;
            evnt.Send();

        }

        /// <summary>
        /// Adds one to the bomb slot if it is below bombsMax, updates the HUD count and, for slot
        /// 12, switches the selected bomb type to it.
        /// </summary>
        private void ItemPickupBomb(int _bombId)
        {
            if (aim.bombsCurrent[_bombId] < aim.bombsMax)
            {
                aim.bombsCurrent[_bombId] = Mathf.Clamp(aim.bombsCurrent[_bombId] + 1, 0, aim.bombsMax);
                // Standard bombs also raise their regen count, clamped to bombsMax.
                if (_bombId == (int)BombId.Bomb01_Standard)
                {
                    aim.bombsRegen[(int)BombId.Bomb01_Standard] = Mathf.Clamp(aim.bombsRegen[(int)BombId.Bomb01_Standard] + 1, 0, aim.bombsMax);
                }
            }
            // The HUD shows the count of the currently selected type, not necessarily the one
            // picked up; for slot 12 the type switches right after this.
            state.hudBombCount = aim.bombsCurrent[state.bombTypeCurrent];
            if (_bombId == 12)
            {
                state.bombTypeCurrent = 12;
            }
        }

        private void ItemPickupBombView()
        {
            AudioManager.instance.PlaySFX("sfx/Item_Generic", gameObject);
        }

        /// <summary>
        /// Raises the blast radius by 0.25 within 0.5..2.0, e.g. 1.9 becomes 2.0.
        /// </summary>
        private void ItemPickupBlastRadius()
        {
            aim.blastRadius = Mathf.Clamp(aim.blastRadius + 0.25f, 0.5f, 2.0f);
        }

        private void ItemPickupBlastRadiusView()
        {
            AudioManager.instance.PlaySFX("sfx/Item_Generic", gameObject);
        }

        /// <summary>
        /// Stores the special ability id in the replicated state, replacing any held special.
        /// </summary>
        private void ItemPickupSpecial(int _special)
        {
            state.specialCurrent = _special;
        }

        private void ItemPickupSpecialView()
        {
            AudioManager.instance.PlaySFX("sfx/Item_Generic", gameObject);
        }

        /// <summary>
        /// Restarts the band effect if one is running.
        /// </summary>
        private void PlayBandEffect(bool _fadeIn, bool _fadeOut, int _bandCount, bool _direction)
        {
            if (isInBandEffectRoutine)
            {
                StopCoroutine(bandEffectRoutine);
                isInBandEffectRoutine = false;
            }

            bandEffectRoutine = StartCoroutine(BandEffectRoutine(_fadeIn, _fadeOut, _bandCount, _direction));
        }

        /// <summary>
        /// Optional fade in of EffectStrength over 0.15 s, _bandCount sweeps of EffectBandProgress
        /// at 0.3 s each, then optional fade out over 0.15 s.
        /// </summary>
        private IEnumerator BandEffectRoutine(bool _fadeIn, bool _fadeOut, int _bandCount, bool _bandDirection)
        {
            isInBandEffectRoutine = true;
            float _time = 0f;
            float _normalizedTime = 0f;
            float _fadeTime = 0.15f;
            float _bandLerpTime = 0.3f;
            float _bandStartNum = 0f;
            float _bandEndNum = 0f;
            // true sweeps 0 to 1, false sweeps 1 to 0.
            _bandStartNum = !_bandDirection ? 1f : 0f;
            _bandEndNum = !_bandDirection ? 0f : 1f;

            if (_fadeIn)
            {
                _time = 0f;
                while (_time < _fadeTime)
                {
                    _normalizedTime = _time / _fadeTime;
                    rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, _normalizedTime);
                    _time += Time.deltaTime;
                    yield return null;
                }
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, 1f);
            // Each sweep starts again from the start value, so the bands repeat rather than
            // reverse.
            for (int i = 0; i < _bandCount; i++)
            {
                _time = 0f;
                while (_time < _bandLerpTime)
                {
                    _normalizedTime = _time / _bandLerpTime;
                    rendererBody.materials[0].SetFloat(HashManager.hash_EffectBandProgress, Mathf.Lerp(_bandStartNum, _bandEndNum, _normalizedTime));
                    _time += Time.deltaTime;
                    yield return null;
                }
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectBandProgress, _bandEndNum);

            if (_fadeOut)
            {
                _time = 0f;
                while (_time < _fadeTime)
                {
                    _normalizedTime = _time / _fadeTime;
                    rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, Mathf.Lerp(1f, 0f, _normalizedTime));
                    _time += Time.deltaTime;
                    yield return null;
                }
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, 0f);

            isInBandEffectRoutine = false;
        }

        /// <summary>
        /// Sets the trail tint to alpha 0.5 and enables it; when timed it fades out after _time
        /// seconds.
        /// </summary>
        public void StartTrailEffect(bool _timed = false, float _time = 0f)
        {
            StartCoroutine(TrailEffectRoutine(_timed, _time));
        }

        /// <summary>
        /// Coroutines here are not tracked, so overlapping calls may each end up fading the trail.
        /// </summary>
        private IEnumerator TrailEffectRoutine(bool _timed, float _time)
        {
            mainTrailMat.SetColor(HashManager.hash_TintColor, new Color(1f, 1f, 1f, 0.5f));
            mainTrail.enabled = true;
            if (_timed)
            {
                yield return new WaitForSeconds(_time);
                StopTrailEffect();
            }
        }

        /// <summary>
        /// Starts the 0.25 s fade-out that ends with the trail disabled.
        /// </summary>
        private void StopTrailEffect()
        {

            StartCoroutine(TrailEffectFadeOutRoutine());

        }

        /// <summary>
        /// Fades the alpha from 1 to 0 over 0.25 s, then disables the trail.
        /// </summary>
        private IEnumerator TrailEffectFadeOutRoutine()
        {
            float _time = 0f;
            float _fadeTime = 0.25f;
            float _normalizedTime = 0f;
            float _alpha = 0f;
            while (_time < _fadeTime)
            {
                _normalizedTime = _time / _fadeTime;
                _alpha = Mathf.Lerp(1f, 0f, _normalizedTime);
                mainTrailMat.SetColor(HashManager.hash_TintColor, new Color(1f, 1f, 1f, _alpha));
                _time += Time.deltaTime;
                yield return null;
            }
            mainTrailMat.SetColor(HashManager.hash_TintColor, new Color(1f, 1f, 1f, 0f));
            mainTrail.enabled = false;
        }

        /// <summary>
        /// Restarts the pickup glow if one is running.
        /// </summary>
        public void StartPickupEffectRoutine()
        {
            if (isInPickupEffectRoutine)
            {
                StopCoroutine(pickupEffectRoutine);
                isInPickupEffectRoutine = false;
            }

            pickupEffectRoutine = StartCoroutine(PickupEffectRoutine());
        }

        public void StopPickupEffectRoutine()
        {
            if (isInPickupEffectRoutine)
            {
                StopCoroutine(pickupEffectRoutine);
                isInPickupEffectRoutine = false;
            }
        }

        /// <summary>
        /// Fades EffectStrength in over 0.15 s, holds it at 1 for 0.6 s, then fades it out over
        /// 0.15 s.
        /// </summary>
        private IEnumerator PickupEffectRoutine()
        {
            isInPickupEffectRoutine = true;
            float _normalizedTime = 0f;
            float _time = 0f;
            while (_time < pickupEffectFadeTime)
            {
                _normalizedTime = _time / pickupEffectFadeTime;
                rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, _normalizedTime);
                _time += Time.deltaTime;
                yield return null;
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, 1f);

            // Hold time at full strength between the fades.
            yield return new WaitForSeconds(0.6f);

            _time = 0f;
            while (_time < pickupEffectFadeTime)
            {
                _normalizedTime = _time / pickupEffectFadeTime;
                rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, Mathf.Lerp(1f, 0f, _normalizedTime));
                _time += Time.deltaTime;
                yield return null;
            }
            rendererBody.materials[0].SetFloat(HashManager.hash_EffectStrength, 0f);
            isInPickupEffectRoutine = false;
        }

        /// <summary>
        /// A comeback spawn plays the gold glow and the lifeline landing particles.
        /// </summary>
        private void ComebackAttached()
        {
            if (token.comeback)
            {
                ComebackSpawnView();
            }
        }

        /// <summary>
        /// Uses the lifeline component's landing particles for the comeback spawn.
        /// </summary>
        private void ComebackSpawnView()
        {
            AudioManager.instance.PlaySFX("sfx/Comeback_PlayerSpawn", gameObject);
            // Property names are passed as strings here instead of HashManager hashes.
            rendererBody.materials[0].SetColor("_EffectBaseColor", new Color(0.137f, 0.105f, 0f, 1f));
            rendererBody.materials[0].SetColor("_EffectFresnelColor", new Color(0.988f, 0.89f, 0.266f, 1f));
            rendererBody.materials[0].SetFloat("_EffectEmissiveMultiplier", 8f);
            StartPickupEffectRoutine();
            lifeline.lifelineLandedParticles.Play();
        }

        /// <summary>
        /// Spawns the pooled particle named by the event at its position and rotation on every
        /// instance.
        /// </summary>
        public override void OnEvent(SpawnParticleEntityEvent evnt)
        {
            ObjectPooler.GetFromPool(evnt.particleId, evnt.position, evnt.rotation);
        }

        /// <summary>
        /// Plays the event's sound on this player.
        /// </summary>
        public override void OnEvent(PlaySFXEntityEvent evnt)
        {
            AudioManager.instance.PlaySFX(evnt.sfxId, gameObject);
        }

        /// <summary>
        /// Sets yaw (facing) and pitch from the current rotation input, then applies them to the
        /// rotation transform. Default and Aim modes also update the replicated facing.
        /// </summary>
        public void CalculateRotation(GamePlayerRotationMode _mode)
        {
            switch (_mode)
            {
                case GamePlayerRotationMode.Default:
                    // Default mode: positive x faces right at yaw 90, negative x faces left at yaw
                    // 270, and dir is 1 or -1.
                    if (input.resultInputRotation.x > 0)
                    {
                        yRot = 90;
                        xRot = 0;
                        state.directionFacing = true;
                        state.dir = 1;
                    }
                    else if (input.resultInputRotation.x < 0)
                    {
                        yRot = 270;
                        xRot = 0;
                        state.directionFacing = false;
                        state.dir = -1;
                    }
                    else
                    {
                        // With zero horizontal input the last facing is kept.
                        yRot = state.directionFacing ? 90 : 270;
                        xRot = 0;
                    }
                    break;
                // Aim mode sets facing from x but not dir, and tilts the model by the aim angle.
                case GamePlayerRotationMode.Aim:
                    if (input.resultInputRotation.x > 0)
                    {
                        yRot = 90;
                        state.directionFacing = true;
                    }
                    else if (input.resultInputRotation.x < 0)
                    {
                        yRot = 270;
                        state.directionFacing = false;
                    }

                    // With no vertical component the pitch resets to 0.
                    if (input.resultInputRotation.y != 0)
                    {
                        if (state.directionFacing)
                        {
                            // Facing right, aim (1, 1) gives atan2 45 degrees, negated to -45.
                            xRot = Mathf.Atan2(input.resultInputAim.y, input.resultInputAim.x) * Mathf.Rad2Deg * -1;
                        }
                        else
                        {
                            // Facing left, the aim is mirrored first, e.g. (-1, 1) becomes (1,
                            // -1), giving -45.
                            xRot = Mathf.Atan2(-input.resultInputAim.y, -input.resultInputAim.x) * Mathf.Rad2Deg;
                        }
                    }
                    else
                    {
                        xRot = 0;
                    }
                    break;
                // Lifeline mode sets yaw 180 and pitch 0 whatever the input.
                case GamePlayerRotationMode.Lifeline:
                    yRot = 180;
                    xRot = 0;
                    break;
            }
            // The rotation transform is also the target for Bolt rotation replication and the
            // off-screen indicator.
            rotationTransform.rotation = Quaternion.Euler(new Vector3(xRot, yRot, 0));
        }

        /// <summary>
        /// Caches the Animator and writes the animator hash ids into static HashManager fields
        /// shared by all players.
        /// </summary>
        private void AnimatorAwake()
        {
            anim = GetComponent<Animator>();
            // Static fields, so each player's Awake rewrites the same values.
            HashManager.hash_wallSlideEnd = Animator.StringToHash("wallSlideEnd");
            HashManager.hash_wallSlideStart = Animator.StringToHash("wallSlide");
            HashManager.hash_wormhole = Animator.StringToHash("wormhole");
            HashManager.hash_wormholeEnd = Animator.StringToHash("wormholeEnd");
        }

        /// <summary>
        /// Bolt's state animator binding keeps the replicated parameters in sync with this
        /// animator.
        /// </summary>
        private void AnimatorAttached()
        {
            state.SetAnimator(anim);
        }

        /// <summary>
        /// Owner only: fills the replicated animator parameters from the motor and input.
        /// </summary>
        private void AnimatorSimulation()
        {
            if (entity.isOwner)
            {
                // h is the absolute horizontal speed clamped to 0..1, e.g. -6 gives 1.
                state.h = Mathf.Clamp(Mathf.Abs(motor.velocity.x), 0, 1);
                state.v = Mathf.Clamp(motor.velocity.y, -1, 1);
                state.rawXAbs = Mathf.Abs(input.ctrlInputRaw.x);
                // Ground distance from the physics controller's collision data.
                state.distanceToGround = physicsController.collisions.belowDistance;
            }
        }

        /// <summary>
        /// Each commotion button pressed this tick sends its own event with its id 0..3 and the
        /// facing.
        /// </summary>
        private void CommotionSimulation()
        {
            if (input.ctrlCommotion0ButtonDown)
            {
                GamePlayerCommotionEntityEvent evnt = GamePlayerCommotionEntityEvent.Create(entity);
                evnt.commotionId = 0;
                evnt.lastDirection = state.directionFacing;
                evnt.Send();
            }
            if (input.ctrlCommotion1ButtonDown)
            {
                GamePlayerCommotionEntityEvent evnt = GamePlayerCommotionEntityEvent.Create(entity);
                evnt.commotionId = 1;
                evnt.lastDirection = state.directionFacing;
                evnt.Send();
            }
            if (input.ctrlCommotion2ButtonDown)
            {
                GamePlayerCommotionEntityEvent evnt = GamePlayerCommotionEntityEvent.Create(entity);
                evnt.commotionId = 2;
                evnt.lastDirection = state.directionFacing;
                evnt.Send();
            }
            if (input.ctrlCommotion3ButtonDown)
            {
                GamePlayerCommotionEntityEvent evnt = GamePlayerCommotionEntityEvent.Create(entity);
                evnt.commotionId = 3;
                evnt.lastDirection = state.directionFacing;
                evnt.Send();
            }
        }

        /// <summary>
        /// Interface getters used by other systems.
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
        /// Returns the rotation transform's position, not the root's.
        /// </summary>
        public Vector3 GetPosition()
        {
            return rotationTransform.position;
        }

        public Transform GetTransform()
        {
            return rotationTransform;
        }

        /// <summary>
        /// Points this player's off-screen indicator at the environment camera and
        /// rotationTransform.
        /// </summary>
        private void OffScreenIndicatorAttached()
        {
            // The camera is found by the EnvironmentCamera tag.
            UI_OffScreenIndicatorManager.indicators[token.playerMatchId].cam = GameObject.FindGameObjectWithTag("EnvironmentCamera").GetComponentInChildren<Camera>();
            UI_OffScreenIndicatorManager.indicators[token.playerMatchId].targetTransform = rotationTransform;
            UI_OffScreenIndicatorManager.indicators[token.playerMatchId].targetIPlayer = this;
        }


    }
}
