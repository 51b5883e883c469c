/*
 * Runs a networked bomb that flies under its own gravity and bounce rules, explodes on its first
 * impact once armed, and then becomes an item a player can pick up. Awake caches child objects and
 * components. Attached reads the BombToken, registers Bolt state callbacks and triggers, and on
 * the owner sets the first bombState and velocity. Only the owner simulates movement, raises
 * explode and wormhole triggers and applies damage; every peer reacts to those triggers and to
 * bombState changes by switching visuals. Pickup or round end leads to a delayed
 * BoltNetwork.Destroy, and OnDisable runs Decommission so the next enable starts from reset
 * fields.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace balmy
{
    public class Bomb_HotPotato : Bolt.EntityEventListener<IBomb_DodgeballState>, IWormholeable
    {
        /// <summary>
        /// Set in Attached from the entity's attach token. It supplies the fired and contact flags,
        /// the launch velocity, and the team and player ids used for damage and stats.
        /// </summary>
        private BombToken token;
        /// <summary>
        /// Seconds RepoolRoutine waits before destroying the entity, so hide and explosion visuals
        /// can play first.
        /// </summary>
        private const float repoolTime = 2f;
        private Transform renderTransform;
        private GameObject meshObject;
        private GameObject radiusObject;
        private MeshRenderer radiusRenderer;
        private TrailRenderer trailRenderer;
        [SerializeField] private Color radiusColor;
        private GameObject pulseObject;
        private MeshRenderer pulseRenderer;
        /// <summary>
        /// Both curves are sampled at elapsed seconds from 0 up to pulseAnimationLength on each
        /// pulse cycle.
        /// </summary>
        [SerializeField] private AnimationCurve pulseOpacityCurve;
        [SerializeField] private AnimationCurve pulseProgressCurve;
        private const float pulseAnimationLength = 1f;
        private Coroutine pulseAnimationRoutine;
        /// <summary>
        /// Tracks whether a pulse coroutine is running, because a Coroutine reference alone cannot
        /// tell whether it has already been stopped.
        /// </summary>
        private bool isInPulseAnimationRoutine;
        private PhysicsController physicsController;
        private BoxCollider boxCollider;
        /// <summary>
        /// Added to velocity.y every physics step. At a 0.02 s step that is -0.8 units per second
        /// per step.
        /// </summary>
        private const float gravity = -40f;
        /// <summary>
        /// Smoothing time given to SmoothDamp while grounded, so a resting bomb slides to a stop
        /// over roughly this many seconds.
        /// </summary>
        private const float accelerationGrounded = 0.6f;
        private Vector3 velocity;
        private Vector3 velocitySmoothing;
        /// <summary>
        /// Fraction of speed kept when a velocity component reverses on collision.
        /// </summary>
        private const float bounciness = 0.5f;
        /// <summary>
        /// Gates both pickup paths so Repool is started only once per pickup. It is turned on and
        /// off by the Item and Bomb states.
        /// </summary>
        private bool canPickup = true;
        /// <summary>
        /// Negative, so AdjustHealthLocal reduces health.
        /// </summary>
        private const int damage = -100;
        private const float explosionForce = 100f;
        /// <summary>
        /// Makes impact explosions fire once per life. Only ExplosionDecommission clears it.
        /// </summary>
        private bool exploded;
        private CamShakeData camShakeData;
        /// <summary>
        /// Shared by the overlap sphere and the sizes of the pooled explosion visuals.
        /// </summary>
        private const float explosionRadius = 1f;
        private SphereCollider pickupTrigger;
        private TriggerHandler pickupTriggerHandler;
        private TrailRenderer wormholeTrail;
        [SerializeField] private Color radiusColorWormhole;
        private const float wormholeXYRandomRange = 2f;
        /// <summary>
        /// Z offsets for the middle wormhole waypoints are drawn between -1 and -5, so the path
        /// bows away from the z = 0 play plane.
        /// </summary>
        private Vector2 wormholeZRandomRange = new Vector2(-1f, -5f);
        private const float wormholeTravelTime = 0.7f;
        private Coroutine wormholeRoutine;
        private bool isInWormholeRoutine;
        /// <summary>
        /// Stays true after the trip ends, until Decommission, so a later explosion can still count
        /// toward the achievement check.
        /// </summary>
        private bool wentThroughWormhole;
        private Deathlineable deathlineable;

        /// <summary>
        /// Stored as an int in state.bombState and cast back in OnStateChanged.
        /// </summary>
        enum BombState
        {
            Bomb,
            Item
        }

        /// <summary>
        /// Each section caches its own children and components. The Find paths must exist, or Awake
        /// throws before later sections run.
        /// </summary>
        void Awake() // Component Column - Top to Bottom
        {
            // Bomb
            BombAwake();

            // View
            ViewAwake();

            // Movement
            MovementAwake();

            // Explosion
            ExplosionAwake();

            // Pickup
            PickupAwake();

            // Wormhole
            WormholeAwake();

            // IDeathlineable
            IDeathlineableAwake();
        }

        void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable. Removing a newly built delegate works
            // because delegates compare equal by target and method.
            DecommissionOnEnable();
        }

        public override void Attached() // Component Column - Top to Bottom
        {
            // The 'as' cast yields null for any other token type, and the later token reads would
            // then throw.
            token = entity.attachToken as BombToken;

            // Bomb
            BombAttached();

            // State
            StateAttached();

            // Movement
            MovementAttached();

            // Explosion
            ExplosionAttached();

            // Wormhole
            WormholeAttached();
        }

        void FixedUpdate()
        {
            // Runs on every peer; MovementFixedUpdate limits the simulation to the attached owner.
            MovementFixedUpdate();
        }

        #region Decommission
        void DecommissionOnEnable()
        {
            EventManager.RoundEndEvent += new EventManager.RoundStateDelegate(OnRoundEnd);
        }

        void OnDisable()
        {
            EventManager.RoundEndEvent -= new EventManager.RoundStateDelegate(OnRoundEnd);

            Decommission();
        }

        /// <summary>
        /// Hides the bomb on every peer, but only the owner destroys it, after repoolTime.
        /// </summary>
        void OnRoundEnd()
        {
            ViewHide();
            if (entity.isOwner)
            {
                Repool();
            }
        }

        void Repool()
        {
            StartCoroutine(RepoolRoutine());
        }

        IEnumerator RepoolRoutine()
        {
            yield return new WaitForSeconds(repoolTime);

            // Bolt destroys the entity for all connections, which disables this object and runs
            // Decommission.
            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Restores visibility, zeroes velocity and collision flags, clears the exploded flag, and
        /// aborts any wormhole trip so a reused instance starts fresh.
        /// </summary>
        void Decommission()
        {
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

        #region Bomb
        void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }

        void BombAttached()
        {
            // Bolt simulates on the root transform and draws through renderTransform, so the mesh
            // can be smoothed apart from the networked position.
            state.SetTransforms(state.transform, transform, renderTransform);
        }
        #endregion

        #region State
        void StateAttached()
        {
            // OnStateChanged then runs on each peer whenever bombState changes, which drives the
            // Bomb or Item visuals and the pickup trigger.
            state.AddCallback("bombState", OnStateChanged);

            if (entity.isOwner)
            {
                // A fired bomb starts armed and explodes on impact; an unfired one starts as a
                // collectible item.
                if (token.fired)
                {
                    state.bombState = (int)BombState.Bomb;
                }
                else
                {
                    state.bombState = (int)BombState.Item;
                }
            }
        }

        void OnStateChanged()
        {
            StateSwitcher((BombState)state.bombState);
        }

        void StateSwitcher(BombState _state)
        {
            StateEnter(_state);
        }

        void StateEnter(BombState _state)
        {
            // Any value outside the enum falls through and changes nothing.
            switch (_state)
            {
                case BombState.Bomb:
                    BombStateEnter();
                    break;
                case BombState.Item:
                    ItemStateEnter();
                    break;
            }
        }

        void BombStateEnter()
        {
            BombView();

            // An armed bomb cannot be collected; both the flag and the trigger collider are
            // switched off.
            canPickup = false;
            pickupTrigger.enabled = false;
        }

        void ItemStateEnter()
        {
            ItemView();

            // Reached after an explosion, when OnExplodeTrigger sets Item, so the spent bomb
            // becomes collectible.
            canPickup = true;
            pickupTrigger.enabled = true;
        }
        #endregion

        #region View
        void ViewAwake()
        {
            meshObject = transform.Find("RenderTransform/Mesh").gameObject;
            radiusObject = transform.Find("RenderTransform/Radius").gameObject;
            radiusRenderer = transform.Find("RenderTransform/Radius").GetComponent<MeshRenderer>();
            trailRenderer = transform.Find("RenderTransform/Trail").GetComponent<TrailRenderer>();
            pulseObject = transform.Find("RenderTransform/Pulse").gameObject;
            pulseRenderer = transform.Find("RenderTransform/Pulse").GetComponent<MeshRenderer>();
        }

        void BombView()
        {
            pulseObject.SetActive(false);
            // Passing false only stops a running pulse loop; it starts no new one.
            StartPulseAnimationRoutine(false);
            radiusObject.SetActive(true);
        }

        void ItemView()
        {
            radiusObject.SetActive(false);
            pulseObject.SetActive(true);
            StartPulseAnimationRoutine(true);
        }

        void StartPulseAnimationRoutine(bool _start)
        {
            // Any running loop is stopped first, so at most one pulse coroutine writes to the
            // material.
            if (isInPulseAnimationRoutine)
            {
                StopCoroutine(pulseAnimationRoutine);
                isInPulseAnimationRoutine = false;
            }

            if (_start)
            {
                pulseAnimationRoutine = StartCoroutine(PulseAnimationRoutine());
            }
        }

        /// <summary>
        /// StartCoroutine runs this up to its first yield, so the flag is set before
        /// StartPulseAnimationRoutine returns. The outer loop never ends and is stopped only
        /// through StopCoroutine.
        /// </summary>
        IEnumerator PulseAnimationRoutine()
        {
            isInPulseAnimationRoutine = true;
            while(true)
            {
                float _time = 0;
                float _opacityValue = 0;
                float _progressValue = 1;
                while (_time < pulseAnimationLength)
                {
                    _opacityValue = pulseOpacityCurve.Evaluate(_time);
                    _progressValue = pulseProgressCurve.Evaluate(_time);

                    // Reading .material gives this renderer its own material copy, so other bombs'
                    // pulses are not affected.
                    pulseRenderer.material.SetFloat("_Opacity", _opacityValue);
                    pulseRenderer.material.SetFloat("_Progress", _progressValue);

                    _time += Time.deltaTime;
                    yield return null;
                }
            }
        }

        void ExplodeView()
        {
            // Reached on every peer through the explode trigger, so each client plays the sound,
            // spawns the pooled effects and raises its own camera shake.
            AudioManager.instance.PlaySFX("sfx/BombExplosion", gameObject);

            GameObject _fxExplode = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual", transform.position, Quaternion.identity);
            _fxExplode.GetComponent<Bomb_ExplodeVisual>().Init(explosionRadius, new Color(1, 0.6f, 0, 1));
            // The shockwave is offset 0.05 on z, placing it just behind the explosion visual.
            GameObject _fxShockwave = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", (transform.position + new Vector3(0, 0, 0.05f)), Quaternion.identity);
            _fxShockwave.GetComponent<Shockwave>().Init(explosionRadius, 0.08f, 0.5f, true, Color.white);
            GameObject _particleBouncyShapes = ObjectPooler.GetFromPool("prefabs/particles/Particle_BouncyShapes", transform.position, Quaternion.identity);
            _particleBouncyShapes.GetComponent<Particle_Shapes>().Init(explosionRadius);

            EventManager.ExplosionEvent(camShakeData);
        }

        void ViewHide()
        {
            meshObject.SetActive(false);
            radiusObject.SetActive(false);
            pulseObject.SetActive(false);
            trailRenderer.enabled = false;
        }

        void ViewDecommission()
        {
            // Re-enables everything ViewHide turned off; the next state entry then chooses between
            // radius and pulse.
            meshObject.SetActive(true);
            radiusObject.SetActive(true);
            pulseObject.SetActive(true);
            trailRenderer.enabled = true;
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
            // Contact tokens skip the launch velocity because ExplosionAttached explodes them at
            // once.
            if (entity.isOwner && !token.contact)
            {
                velocity = token.velocity;
            }
        }

        void MovementFixedUpdate()
        {
            // FixedUpdate can run before Attached or after detach, when state and token are not
            // usable.
            if (entity.isAttached && entity.isOwner)
            {
                MovementSimulation();
            }
        }

        /// <summary>
        /// Per step, bounces are applied first, then gravity, then ground damping, and finally the
        /// move.
        /// </summary>
        void MovementSimulation()
        {
            // Collisions Left Right
            if (physicsController.collisions.left || physicsController.collisions.right)
            {
                // While the wormhole tween drives the transform, collisions cause neither a bounce
                // nor an explosion.
                if (!isInWormholeRoutine)
                {
                    // For example, velocity.x = 12 hitting a wall becomes -6.
                    velocity.x = velocity.x * -bounciness + 0;
                    Impact();
                }
            }

            // Collisions Below Above
            if (physicsController.collisions.below || physicsController.collisions.above)
            {
                if (!isInWormholeRoutine)
                {
                    velocity.y = velocity.y * -bounciness + 0;
                    Impact();
                }
            }

            // Gravity
            velocity.y += gravity * Time.fixedDeltaTime;

            // Grounded
            if (physicsController.collisions.below)
            {
                // Grounded: friction-like damping toward rest, after gravity has already been
                // added this step.
                velocity = Vector3.SmoothDamp(velocity, Vector3.zero, ref velocitySmoothing, accelerationGrounded);
            }
            else
            {
                // Airborne: the smoothing rate is seeded with the current velocity, so the first
                // grounded SmoothDamp continues from it rather than from a stale value.
                velocitySmoothing = velocity;
            }

            // Velocity is in units per second, so it is scaled to this step's displacement.
            physicsController.Simulation(velocity * Time.fixedDeltaTime);
        }

        void Impact()
        {
            // Only an armed bomb explodes on impact. After it explodes, the state becomes Item and
            // later impacts only bounce.
            if (state.bombState == (int)BombState.Bomb)
            {
                if (!exploded)
                {
                    exploded = true;
                    state.ExplodeTrigger();
                }
            }
        }

        void MovementDecommission()
        {
            velocity = Vector3.zero;
            physicsController.collisions.Reset();
            // Re-enabled in case a wormhole entry turned it off.
            boxCollider.enabled = true;
        }
        #endregion

        #region Explosion
        void ExplosionAwake()
        {
            // Camera shake settings sent with every ExplosionEvent from ExplodeView.
            camShakeData.strength = 0.1f;
            camShakeData.decreaseFactor = 0f;
            camShakeData.points = 3;
            camShakeData.duration = 0.25f;
        }

        void ExplosionAttached()
        {
            state.OnExplodeTrigger += OnExplodeTrigger;

            // Host reset
            if (entity.isOwner && token.contact)
            {
                state.ExplodeTrigger();
            }
        }

        /// <summary>
        /// Runs on every peer, but only the owner switches to Item and applies hits and damage, so
        /// each target is affected once per explosion.
        /// </summary>
        void OnExplodeTrigger()
        {
            ExplodeView();

            if (entity.isOwner)
            {
                state.bombState = (int)BombState.Item;

                ExplosionDetection();
            }
        }

        void ExplosionDetection()
        {
            // Collects every collider within explosionRadius of the bomb's current position.
            Collider[] _hitResults = Physics.OverlapSphere(transform.position, explosionRadius);

            for (int i = 0; i < _hitResults.Length; i++)
            {
                // Hit usage
                // Hittable
                IHittable _hittable = _hitResults[i].GetComponent<IHittable>();
                if (_hittable != null)
                {
                    _hittable.HitLocal(token.teamId);
                }

                // Damage usage
                // Health
                IHealth _health = _hitResults[i].GetComponent<IHealth>();
                if (_health != null)
                {
                    // Example: target at (3,0,0), bomb at the origin, gives a direction of (1,0,0)
                    // and a force of (100,0,0).
                    Vector3 _forceDir = Vector3.Normalize(_health.GetPosition() - transform.position);
                    // local only
                    if (_health.AdjustHealthLocal(damage, token.playerMatchId, token.teamId, (_forceDir * explosionForce)))
                    {
                        // Counted only when AdjustHealthLocal returns true, the bomb used a
                        // wormhole this life, this peer controls or owns it, and the token's local
                        // player id is 0.
                        if (wentThroughWormhole && entity.isControllerOrOwner && token.playerLocalId == 0)
                        {
                            StatsTracker.instance.AchHoleIn1Detection();
                        }
                    }
                }
            }
        }

        void ExplosionDecommission()
        {
            exploded = false;
        }
        #endregion

        #region Pickup
        void PickupAwake()
        {
            pickupTrigger = transform.Find("PickupTrigger").GetComponent<SphereCollider>();
            pickupTriggerHandler = transform.Find("PickupTrigger").GetComponent<TriggerHandler>();
            // Subscribed once for the object's lifetime.
            pickupTriggerHandler.TriggerEnter += new TriggerHandler.TriggerDelegate(OnPickupTriggerEnter);
        }

        /// <summary>
        /// Runs on the peer whose collider entered. If the player accepts the pickup, the entity
        /// event tells every peer to hide the bomb, and the owner destroys it after the delay.
        /// </summary>
        void OnPickupTriggerEnter(Collider col)
        {
            if (canPickup)
            {
                IPlayer player = col.GetComponent<IPlayer>();
                if (player != null)
                {
                    if (player.ItemPickupDodgeballLocal())
                    {
                        canPickup = false;

                        var evnt = ItemPickupDodgeballEntityEvent.Create(entity);
                        evnt.Send();

                        if (entity.isOwner)
                        {
                            Repool();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On the peer that handled the pickup, canPickup is already false, so Repool is not
        /// started a second time.
        /// </summary>
        public override void OnEvent(ItemPickupDodgeballEntityEvent evnt)
        {
            ViewHide();

            if (canPickup)
            {
                canPickup = false;
                if (entity.isOwner)
                {
                    Repool();
                }
            }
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
            // Ignored on non-owners and during a trip already in progress, so only one route
            // coroutine runs.
            if (entity.isOwner && !isInWormholeRoutine)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;
            wentThroughWormhole = true;

            // broadcast
            state.WormholeEnterTrigger();

            //store velocity
            Vector3 _velocityTemp = velocity;

            // Path
            Vector3[] _path = new Vector3[7];
            float _distance = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 _dir = Vector3.Normalize(_wormholeExit - _wormholeEnter);
            _path[0] = this.transform.position;
            _path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0); // make sure is at wormhole
            // Example: with entry (0,0) and exit (10,0), points 2 to 5 start at the current
            // position plus 2, 4, 6 and 8 on x before jitter.
            _path[2] = (this.transform.position + (_dir * (_distance * 0.2f)));
            _path[3] = (this.transform.position + (_dir * (_distance * 0.4f)));
            _path[4] = (this.transform.position + (_dir * (_distance * 0.6f)));
            _path[5] = (this.transform.position + (_dir * (_distance * 0.8f)));
            _path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0); // make sure is at wormhole
            // Only the four middle points get random x, y (±2) and z offsets; the start, entry and
            // exit stay exact.
            for (int i = 2; i <= 5; i++)
            {
                float _x = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float _y = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float _z = UnityEngine.Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);
                _path[i] = _path[i] + new Vector3(_x, _y, _z);
            }

            // player processing, disable everything
            physicsController.movementEnabled = false;

            // Tween
            iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", _path, "movetopath", true, "orienttopath", false, "time", wormholeTravelTime, "easetype", "easeOutQuad"));

            // The extra 0.05 s lets the tween finish before the position and rotation are snapped
            // back.
            yield return new WaitForSeconds(wormholeTravelTime + 0.05f);

            // broadcast
            state.WormholeExitTrigger();

            // player processing
            transform.position = new Vector3(transform.position.x, transform.position.y, 0); // make sure is at wormhole z
            transform.rotation = Quaternion.Euler(0, 0, 0); // make sure is at wormhole rotation
            physicsController.movementEnabled = true;

            //Set velocity back
            velocity = _velocityTemp;

            isInWormholeRoutine = false;
        }

        void OnWormholeEnterTrigger()
        {
            // Raised on all peers by the enter trigger. The collider is turned off for the trip,
            // and the radius and trail switch to their wormhole look.
            boxCollider.enabled = false;

            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);

            radiusRenderer.material.SetColor("_Color", radiusColorWormhole);
            trailRenderer.enabled = false;
            wormholeTrail.enabled = true;
        }

        void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;

            radiusRenderer.material.SetColor("_Color", radiusColor);
            trailRenderer.enabled = true;
            wormholeTrail.enabled = false;
        }

        void WormholeDecommission()
        {
            // A bomb disabled mid-trip gets back what the exit trigger would have restored;
            // MovementDecommission re-enables the box collider.
            if (isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);
                isInWormholeRoutine = false;

                // player processing
                physicsController.movementEnabled = true;
                radiusRenderer.material.SetColor("_Color", radiusColor);
                trailRenderer.enabled = true;
                wormholeTrail.enabled = false;
            }

            wentThroughWormhole = false;
        }
        #endregion

        #region IDeathlineable
        void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            // Plain assignment replaces any handler already set on the event.
            deathlineable.HitDeathlineEvent = new Deathlineable.HitDeathlineDelegate(OnHitDeathline);
        }

        void OnHitDeathline()
        {
            if (entity.isOwner)
            {
                // Raised regardless of bombState, so an uncollected item that crosses the
                // deathline also explodes and deals damage.
                state.ExplodeTrigger();
            }
        }
        #endregion

        public override void OnEvent(PlaySFXEntityEvent evnt)
        {
            // Plays the sound id carried by an entity event sent to this bomb, at its position.
            AudioManager.instance.PlaySFX(evnt.sfxId, gameObject);
        }
    }
}
