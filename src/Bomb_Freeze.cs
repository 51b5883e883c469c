/*
 * A networked freeze bomb built on a Bolt entity, whose owner simulates gravity-driven flight and
 * reports contacts, while a shared explode trigger plays effects on every peer. Only the owner
 * runs the overlap-sphere query that sends freeze events and later destroys the entity. An
 * explosion can start from a contact flag in the spawn token, a collision, a three-second fuse, or
 * a deathline hit, and round end hides the bomb. Awake caches components, Attached reads the token
 * and subscribes to state triggers, and OnDisable calls each region's Decommission helper so the
 * next enable starts from defaults. A wormhole routine suspends physics and tweens the bomb along
 * a jittered path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    /// <summary>
    /// Logic is split into regions by concern, and their Awake, Attached and Decommission helpers
    /// are called only from the Comp region below.
    /// </summary>
    public class Bomb_Freeze : Bolt.EntityEventListener<IBombState>, IWormholeable
    {
        #region Comp
        /// <summary>
        /// Spawn data from the entity's attach token, null until Attached runs, so every helper
        /// that reads it must run after that assignment.
        /// </summary>
        private BombToken token;

        /// <summary>
        /// Caches child objects and components once, and every later method relies on these
        /// references being set.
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

        void OnEnable()
        {
            DecommissionOnEnable();
        }

        public override void Attached()
        {
            // The cast expects the entity to be spawned with a BombToken, and it must come first
            // because the helpers after it read token.contact and token.velocity.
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
        #endregion
        #region Decommission

        private const float repoolTime = 2f;
        private const float autoDestructTime = 3f;
        private Coroutine autoDestructRoutine;
        private bool isInAutoDestructRoutine;
        Transform renderTransform;

        private void DecommissionOnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps at most one round-end handler
            // per enabled instance.
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        private void DecommissionAttached()
        {
            // A bomb spawned without contact gets a fuse on its owner so it explodes even if it
            // never touches anything, while a contact spawn explodes at once in ExplosionAttached.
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
            ViewHide();
            // Every peer hides the view, but only the owner schedules destruction of the networked
            // entity.
            if (entity.isOwner) Repool();
        }

        /// <summary>
        /// Any running fuse is stopped first, so passing true restarts the timer without leaving
        /// two fuses alive, and passing false only cancels it.
        /// </summary>
        private void StartAutoDestructRoutine(bool _start)
        {
            if (isInAutoDestructRoutine)
            {
                StopCoroutine(autoDestructRoutine);
                isInAutoDestructRoutine = false;
            }
            if (_start) autoDestructRoutine = StartCoroutine(AutoDestructRoutine());
        }

        IEnumerator AutoDestructRoutine()
        {
            isInAutoDestructRoutine = true;
            yield return new WaitForSeconds(autoDestructTime);
            // Skips the trigger if the bomb has already exploded locally, and sets the flag before
            // firing so this routine fires at most once.
            if (!explodedLocal)
            {
                explodedLocal = true;
                state.ExplodeTrigger();
            }
            isInAutoDestructRoutine = false;
        }

        private void Repool()
        {
            StartCoroutine(RepoolRoutine());
        }

        IEnumerator RepoolRoutine()
        {
            yield return new WaitForSeconds(repoolTime);
            // Runs two seconds after the repool request, and BoltNetwork.Destroy removes the
            // entity for all peers.
            BoltNetwork.Destroy(gameObject);
        }

        private void Decommission()
        {
            // Called from OnDisable, this clears the fuse, transit and explosion state and
            // restores view, collider and movement defaults for the next enable.
            StartAutoDestructRoutine(false);
            ViewDecommission();
            MovementDecommission();
            ExplosionDecommission();
            WormholeDecommission();
        }
        #endregion
        #region Bomb
        private void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }

        private void BombAttached()
        {
            // Registers the root as the simulated transform and the RenderTransform child as the
            // render transform for Bolt's transform sync.
            state.SetTransforms(state.transform, transform, renderTransform);
        }
        #endregion
        #region Movement
        private PhysicsController physicsController;
        private BoxCollider boxCollider;
        /// <summary>
        /// In units per second squared, so at a 0.02 s fixed step velocity.y drops by 0.8 each
        /// step.
        /// </summary>
        private const float gravity = -40;
        private Vector3 velocity;

        private void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
            boxCollider = GetComponent<BoxCollider>();
        }

        private void MovementAttached()
        {
            if (entity.isOwner && !token.contact)
            {
                // Only the owner simulates movement, so proxies never need the initial velocity.
                velocity = token.velocity;
            }
        }

        private void MovementFixedUpdate()
        {
            if (entity.isOwner) MovementSimulation();
        }

        private void MovementSimulation()
        {
            // Any contact zeroes velocity and requests an explosion, but contacts are ignored
            // while the wormhole tween is moving the bomb.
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
            // Gravity is still added in the same step as a contact, so velocity is not exactly
            // zero when Simulation runs.
            velocity.y += gravity * Time.fixedDeltaTime;

            // Simulation receives a per-step displacement, which is why velocity is multiplied by
            // the fixed step.
            physicsController.Simulation(velocity * Time.fixedDeltaTime);
        }

        private void Impact()
        {
            // The flag becomes true only in OnExplodeTrigger, once the trigger callback has run.
            if (!explodedLocal) state.ExplodeTrigger();
        }

        private void MovementDecommission()
        {
            velocity = Vector3.zero;
            // Explosion and wormhole transit turn movement and the collider off, so both are
            // switched back on here.
            physicsController.movementEnabled = true;
            boxCollider.enabled = true;
            physicsController.collisions.Reset();
        }
        #endregion
        #region View
        private GameObject meshObject;
        private GameObject radiusObject;
        private ParticleSystem particleTrailIce;
        private MeshRenderer bombRenderer;
        private MeshRenderer radiusRenderer;
        [SerializeField]
        Color radiusColor;

        private void ViewAwake()
        {
            // Transform.Find returns null for a missing child, so renaming any of these children
            // in the prefab makes these lines throw.
            meshObject = transform.Find("RenderTransform/Mesh").gameObject;
            radiusObject = transform.Find("RenderTransform/Radius").gameObject;
            particleTrailIce = transform.Find("RenderTransform/Particle_iceTrailShapes").GetComponent<ParticleSystem>();
            bombRenderer = transform.Find("RenderTransform/Mesh/mesh_bombFreeze").GetComponent<MeshRenderer>();
            radiusRenderer = radiusObject.GetComponent<MeshRenderer>();
        }
        #endregion
        #region Explosion
        /// <summary>
        /// The same 3-unit radius sizes the explosion visual, the shockwave and the OverlapSphere
        /// query.
        /// </summary>
        private const float radius = 3;
        private bool explodedLocal;
        private CamShakeData camShakeData;

        private void ExplosionView()
        {
            AudioManager.instance.PlaySFX("sfx/Bomb_Freeze", gameObject);

            GameObject visual = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual", transform.position, Quaternion.identity);
            Bomb_ExplodeVisual shroom = visual.GetComponent<Bomb_ExplodeVisual>();
            shroom.Init(radius, new Color(0f, .43f, .58f, 1f));

            GameObject wave = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3(0f, 0f, 0.05f), Quaternion.identity);
            Shockwave shockwave = wave.GetComponent<Shockwave>();
            shockwave.Init(radius, .08f, .5f, true, Color.white);

            ObjectPooler.GetFromPool("prefabs/particles/Particle_iceShapes", transform.position, Quaternion.identity);
            EventManager.ExplosionEvent(camShakeData);
        }

        void ViewHide()
        {
            meshObject.SetActive(false);
            radiusObject.SetActive(false);
            particleTrailIce.Stop();
        }

        private void ViewDecommission()
        {
            meshObject.SetActive(true);
            radiusObject.SetActive(true);
            particleTrailIce.Play();
        }

        private void ExplosionAwake()
        {
            // Filled once and passed to ExplosionEvent on each explosion.
            camShakeData.strength = .1f;
            camShakeData.decreaseFactor = 0;
            camShakeData.points = 3;
            camShakeData.duration = .25f;
        }

        private void ExplosionAttached()
        {
            state.OnExplodeTrigger += OnExplodeTrigger;
            // Contact spawns explode immediately on the owner, and subscribing first means this
            // peer's handler is in place when the trigger is raised.
            if (entity.isOwner && token.contact) state.ExplodeTrigger();
        }

        /// <summary>
        /// Runs on each peer that receives the trigger, and all of them disable the collider and
        /// play effects, but only the owner detects hits and schedules destruction.
        /// </summary>
        private void OnExplodeTrigger()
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

        private void ExplosionDetection()
        {
            // Each collider within 3 units is tested for IFreezable, and every match gets a freeze
            // event carrying its entity and the thrower's match id.
            Collider[] hits = Physics.OverlapSphere(transform.position, radius);

            for (int i = 0; i < hits.Length; i++)
            {
                IFreezable target = hits[i].GetComponent<IFreezable>();
                if (target != null)
                {
                    IFreezableStartFreezeEvent freeze = IFreezableStartFreezeEvent.Create();
                    freeze.targetEntity = target.GetEntity();
                    freeze.attackerId = token.playerMatchId;
                    freeze.Send();
                    // Stats are counted only on the controller or owner, only when the token's
                    // playerLocalId is 0, and only for targets that also implement IPlayer.
                    if (entity.isControllerOrOwner && token.playerLocalId == 0)
                    {
                        IPlayer targetPlayer = hits[i].GetComponent<IPlayer>();
                        if (targetPlayer != null)
                        {
                            StatsTracker.instance.FrozePlayer(targetPlayer.GetPlayerMatchId());
                        }
                    }
                }
            }
        }

        private void ExplosionDecommission()
        {
            // Cleared so a re-enabled bomb can explode again.
            explodedLocal = false;
        }

        #endregion
        #region Wormhole

        private TrailRenderer wormholeTrail;
        /// <summary>
        /// x and y are used as the two bounds of the random z offset, so middle path points land
        /// between -1 and -5 in z.
        /// </summary>
        private Vector2 wormholeZRandomRange = new Vector2(-1, -5);
        [SerializeField]
        Color radiusColorWormhole;
        [SerializeField]
        Color bombColorWormhole;
        private const float wormholeXYRandomRange = 2f;
        private const float wormholeTravelTime = .7f;
        private Coroutine wormholeRoutine;
        private bool isInWormholeRoutine;

        void WormholeAwake()
        {
            wormholeTrail = transform.Find("RenderTransform/WormholeTrail").GetComponent<TrailRenderer>();
        }

        void WormholeAttached()
        {
            state.OnWormholeEnterTrigger += OnWormholeEnterTrigger;
            state.OnWormholeExitTrigger += OnWormholeExitTrigger;
        }

        /// <summary>
        /// Reached through IWormholeable, and only the owner starts a transit, ignoring new entries
        /// while one is running.
        /// </summary>
        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            if (entity.isOwner && !isInWormholeRoutine)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;

            state.WormholeEnterTrigger();

            Vector3 cacheVelocity = velocity;
            // Seven points run from the current position, through the entrance and four points at
            // 20, 40, 60 and 80 percent of the enter-to-exit distance, to the exit, all measured
            // from the current position. For example, with enter (0,0,0), exit (10,0,0) and the
            // bomb at (0,1,0), path[3] is (4,1,0) before jitter.
            Vector3[] path = new Vector3[7];

            float distance = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 dir = Vector3.Normalize(_wormholeExit - _wormholeEnter);

            path[0] = transform.position;
            path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0);
            path[2] = transform.position + dir * (distance * .2f);
            path[3] = transform.position + dir * (distance * .4f);
            path[4] = transform.position + dir * (distance * .6f);
            path[5] = transform.position + dir * (distance * .8f);
            path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0);

            // Only the four middle points are jittered, by up to 2 units in x and y, while the
            // endpoints stay on the entrance and exit.
            for (int i = 2; i <= 5; i++)
            {
                float rand_x = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float rand_y = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float rand_z = Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);

                path[i] = path[i] + new Vector3(rand_x, rand_y, rand_z);
            }

            // Physics movement is turned off so the iTween move, taking 0.7 s with easeOutQuad, is
            // the only thing moving the bomb.
            physicsController.movementEnabled = false;
            iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", path, "movetopath", true, "orienttopath", false, "time", wormholeTravelTime, "easetype", "easeOutQuad"));

            // The extra 0.05 s lets the tween finish before physics is restored.
            yield return new WaitForSeconds(wormholeTravelTime + .05f);

            state.WormholeExitTrigger();

            // Flattens z and rotation, then restores the velocity cached at entry so flight
            // continues as it was before the wormhole.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
            transform.rotation = Quaternion.Euler(0, 0, 0);
            physicsController.movementEnabled = true;
            velocity = cacheVelocity;
            isInWormholeRoutine = false;
        }

        /// <summary>
        /// Runs on every peer through the state trigger, switching to wormhole colours and trail
        /// and disabling the collider while the bomb is in transit.
        /// </summary>
        void OnWormholeEnterTrigger()
        {
            boxCollider.enabled = false;
            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);
            bombRenderer.material.SetColor("_Color", bombColorWormhole);
            radiusRenderer.material.SetColor("_Color", radiusColorWormhole);
            wormholeTrail.enabled = true;
            particleTrailIce.Stop();
        }

        /// <summary>
        /// Reverses the enter trigger, restoring the default colours, the collider and the ice
        /// trail.
        /// </summary>
        void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;
            bombRenderer.material.SetColor("_Color", Color.white);
            radiusRenderer.material.SetColor("_Color", radiusColor);
            wormholeTrail.enabled = false;
            particleTrailIce.Play();
        }

        void WormholeDecommission()
        {
            // Cancels a transit cut short by disable and resets its colours and trail, while
            // ViewDecommission restarts the ice particles.
            if (isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);
                isInWormholeRoutine = false;
                bombRenderer.material.SetColor("_Color", Color.white);
                radiusRenderer.material.SetColor("_Color", radiusColor);
                wormholeTrail.enabled = false;
            }
        }

        #endregion
        #region IDeathlineable
        private Deathlineable deathlineable;
        void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            // Assigning with = replaces any handler already stored in HitDeathlineEvent.
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }

        void OnHitDeathline()
        {
            // Only the owner raises the trigger, and the explosion then reaches the other peers
            // through state.
            if (entity.isOwner) state.ExplodeTrigger();
        }
        #endregion
    }
}
