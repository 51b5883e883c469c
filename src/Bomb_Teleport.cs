/*
 * Runs a networked teleport bomb. The owner moves it with gravity through PhysicsController. A
 * wall or floor hit, a deathline hit, a contact spawn or a 10-second timer fires the replicated
 * ExplodeTrigger. On every peer that trigger hides the bomb and disables its collider. On the
 * owner it also teleports the thrower's GamePlayer to the bomb and destroys the entity after a
 * delay. Awake caches components, Attached reads the BombToken and subscribes to state triggers,
 * and OnDisable resets all state so a reused instance starts clean. Wormholes carry the bomb along
 * a jittered iTween path, with enter and exit triggers recolouring it on all peers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;

namespace balmy
{
	public class Bomb_Teleport : EntityEventListener<IBombState>, IWormholeable
	{
        /// <summary>
        /// Cast from entity.attachToken in Attached, so it is valid only from then on. It supplies
        /// the launch velocity, the contact flag and the entity whose GamePlayer is teleported.
        /// </summary>
        private BombToken token;

        // visual
        private const float
            repoolTime = 2f,
            autoDestructTime = 10f;
        private Coroutine autoDestructRoutine;
        /// <summary>
        /// Tracks whether autoDestructRoutine is still running, so StopCoroutine is only called on
        /// a live handle.
        /// </summary>
        private bool isInAutoDestructRoutine;
        private Transform renderTransform;
        private GameObject bombMeshObject, bombRadiusObject;
        private SkinnedMeshRenderer bombRenderer;
        private MeshRenderer radiusRenderer;
        [SerializeField] private Color radiusColor, trailColor;
        /// <summary>
        /// Filled in ViewAwake in the order left, right, bottom, top. The wormhole handlers
        /// recolour all four.
        /// </summary>
        private TrailRenderer[] trailRenderers = new TrailRenderer[4];

        // movement
        private PhysicsController physicsController;
        private BoxCollider boxCollider;
        /// <summary>
        /// Added to velocity.y once per FixedUpdate. With an example fixedDeltaTime of 0.02 this
        /// lowers vertical speed by 0.8 each step.
        /// </summary>
        private const float gravity = -40;
        private Vector3 velocity;

        // teleport
        private GamePlayer gamePlayer;
        /// <summary>
        /// Stops the timer, impacts and the deathline from firing a second ExplodeTrigger. Set in
        /// OnExplodeTrigger and cleared in TeleportDecommission.
        /// </summary>
        private bool exploded;

        // wormhole
        private const float wormholeXYRandomRange = 2f, wormholeTravelTime = .7f;
        /// <summary>
        /// X is the first and y the second argument to Random.Range for the z offset of the
        /// interior path points, so those points sit between -5 and -1 in z.
        /// </summary>
        private Vector2 wormholeZRandomRange = new Vector2(-1, -5);
        private Coroutine wormholeRoutine;
        /// <summary>
        /// While true, collisions do not zero velocity or explode the bomb, and EnterWormhole
        /// ignores further entries.
        /// </summary>
        private bool isInWormholeRoutine;

        // deathline
        private Deathlineable deathlineable;

        // awake
        private void Awake()
        {
            BombAwake();
            ViewAwake();
            MovementAwake();
            IDeathlineableAwake();
        }

        // enable
        void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps exactly one RoundEnd handler
            // per enabled period.
            DecommissionOnEnable();
        }

        // attached
        public override void Attached()
        {
            // Must run first because MovementAttached and TeleportAttached read the token.
            token = (BombToken)entity.attachToken;
            BombAttached();
            MovementAttached();
            TeleportAttached();
            WormholeAttached();
            DecommissionAttached();
        }

        // fixed update
        void FixedUpdate()
        {
            MovementFixedUpdate();
        }

        // decomission
        private void DecommissionOnEnable()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        private void DecommissionAttached()
        {
            if (entity.isOwner)
            {
                // The timer runs only on the owner; its ExplodeTrigger replicates to the other
                // peers.
                StartAutoDestructRoutine(true);
            }
        }

        private void OnDisable()
        {
            EventManager.RoundEndEvent -= OnRoundEnd;
            // Restores colliders, visuals, flags and movement to defaults whenever the object is
            // disabled.
            Decommission();
        }
        private void OnRoundEnd()
        {
            // Hides the bomb on every peer, but only the owner destroys the entity.
            ViewHide();

            if(entity.isOwner)
            {
                Repool();
            }
        }

        /// <summary>
        /// Always cancels a running timer first. Passing true restarts it from the full
        /// autoDestructTime, and false only cancels.
        /// </summary>
        private void StartAutoDestructRoutine(bool _start)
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

        private IEnumerator AutoDestructRoutine()
        {
            isInAutoDestructRoutine = true;
            yield return new WaitForSeconds(autoDestructTime);

            // Skips the trigger if an impact or the deathline already exploded the bomb.
            if (!exploded)
            {
                state.ExplodeTrigger();
            }

            isInAutoDestructRoutine = false;
        }

        private void Repool()
        {
            // Both Teleport and OnRoundEnd call this, and each call starts its own delayed
            // destroy.
            StartCoroutine(RepoolRoutine());
        }
        private IEnumerator RepoolRoutine()
        {
            yield return new WaitForSeconds(repoolTime);

            BoltNetwork.Destroy(gameObject);
        }

        private void Decommission()
        {
            // Passing false stops the auto-destruct timer without starting a new one.
            StartAutoDestructRoutine(false);
            ViewDecommission();
            MovementDecommission();
            TeleportDecommission();
            WormholeDecommission();
        }

        // bomb
        private void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }
        private void BombAttached()
        {
            // Binds the replicated transform to the root, with renderTransform used for rendering.
            state.SetTransforms(state.transform, transform, renderTransform);
        }

        // view
        private void ViewAwake()
        {
            bombMeshObject = transform.Find("RenderTransform/Mesh").gameObject;
            bombRadiusObject = transform.Find("RenderTransform/BombRadius").gameObject;
            // The skinned mesh under Mesh is the renderer recoloured black in a wormhole and white
            // afterwards.
            bombRenderer = transform.Find("RenderTransform/Mesh").GetComponentInChildren<SkinnedMeshRenderer>();
            radiusRenderer = bombRadiusObject.GetComponent<MeshRenderer>();

            trailRenderers[0] = transform.Find("RenderTransform/Mesh/bombTele_Rig/root/horizontalLeft/trail").GetComponent<TrailRenderer>();
            trailRenderers[1] = transform.Find("RenderTransform/Mesh/bombTele_Rig/root/horizontalRight/trail").GetComponent<TrailRenderer>();
            trailRenderers[2] = transform.Find("RenderTransform/Mesh/bombTele_Rig/root/verticalBottom/trail").GetComponent<TrailRenderer>();
            trailRenderers[3] = transform.Find("RenderTransform/Mesh/bombTele_Rig/root/verticalTop/trail").GetComponent<TrailRenderer>();
        }

        private void ViewHide()
        {
            bombMeshObject.SetActive(false);
            bombRadiusObject.SetActive(false);
        }

        private void ViewDecommission()
        {
            bombMeshObject.SetActive(true);
            bombRadiusObject.SetActive(true);
        }

        // movement
        private void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
            boxCollider = GetComponent<BoxCollider>();
        }

        private void MovementAttached()
        {
            // Contact bombs keep zero velocity because TeleportAttached explodes them at once.
            if (entity.isOwner && !token.contact)
            {
                velocity = token.velocity;
            }
        }
        private void MovementFixedUpdate()
        {
            if (entity.isOwner)
            {
                MovementSimulation();
            }
        }
        private void MovementSimulation()
        {
            // A hit on any side stops the bomb and explodes it. This is skipped during wormhole
            // travel, where iTween drives the position.
            if (physicsController.collisions.left || physicsController.collisions.right ||
                physicsController.collisions.below || physicsController.collisions.above)
            {
                if (!isInWormholeRoutine)
                {
                    velocity = Vector3.zero;
                    Impact();
                }
            }

            // Gravity is added after the collision check, and the displacement passed on is
            // velocity times the step time.
            velocity.y += gravity * Time.fixedDeltaTime;

            physicsController.Simulation(velocity * Time.fixedDeltaTime);
        }

        private void Impact()
        {
            if (!exploded)
            {
                state.ExplodeTrigger();
            }
        }

        private void MovementDecommission()
        {
            velocity = Vector3.zero;
            // Re-enables the movement and collider that OnExplodeTrigger and WormholeRoutine
            // switch off.
            physicsController.movementEnabled = true;
            physicsController.collisions.Reset();
            boxCollider.enabled = true;
        }

        // teleport
        private void TeleportAttached()
        {
            // Takes the thrower's GamePlayer from the token's entity. It is the player moved by
            // Teleport.
            gamePlayer = token.entity.GetComponent<GamePlayer>();
            state.OnExplodeTrigger += OnExplodeTrigger;

            // A contact bomb explodes at once on the owner, so the player teleports to the spawn
            // point.
            if (entity.isOwner && token.contact)
            {
                state.ExplodeTrigger();         // teleport immediately if the bomb was contact instead of grenade
            }
        }
        private void OnExplodeTrigger()
        {
            // Runs on every peer through the Bolt trigger. Only the owner stops movement and
            // teleports.
            exploded = true;
            boxCollider.enabled = false;
            ViewHide();

            if (entity.isOwner)
            {
                physicsController.movementEnabled = false;      // stop all movement
                Teleport();                                     // teleport
            }
        }
        private void Teleport()
        {
            // Passes the contact flag through so GamePlayer can tell a contact teleport from a
            // thrown one.
            gamePlayer.Teleport(transform.position, token.contact);
            Repool();
        }
        private void TeleportDecommission()
        {
            exploded = false;
        }

        // wormhole
        private void WormholeAttached()
        {
            state.OnWormholeEnterTrigger += OnWormholeEnterTrigger;
            state.OnWormholeExitTrigger += OnWormholeExitTrigger;
        }

        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            // Only the owner simulates the trip, and a trip already under way blocks a new one.
            if (entity.isOwner && !isInWormholeRoutine)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        private IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;
            state.WormholeEnterTrigger();

            // Velocity is saved here and restored on exit, so the bomb leaves the wormhole with
            // the velocity it entered with.
            Vector3 tempVelocity = velocity;
            Vector3[] path = new Vector3[7];
            // The four interior points lie at 20, 40, 60 and 80 percent of the enter-to-exit
            // distance, measured from the bomb's own position. For example, with enter (0,0), exit
            // (10,0) and the bomb at (1,0), they fall at x 3, 5, 7 and 9 before jitter.
            float pathDistance = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 directionVector = Vector3.Normalize(_wormholeExit - _wormholeEnter);

            path[0] = transform.position;
            path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0);
            path[2] = transform.position + directionVector * (pathDistance * 0.2f);
            path[3] = transform.position + directionVector * (pathDistance * 0.4f);
            path[4] = transform.position + directionVector * (pathDistance * 0.6f);
            path[5] = transform.position + directionVector * (pathDistance * 0.8f);
            path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0);

            // Only points 2 to 5 are jittered, by up to ±2 in x and y, so the start, entrance and
            // exit stay exact.
            for (int i = 2; i <= 5; i++)
            {
                float xRandom = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float yRandom = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float zRandom = Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);

                path[i] += new Vector3(xRandom, yRandom, zRandom);
            }

            physicsController.movementEnabled = false;
            // The tween is named "wormhole" and follows the path over wormholeTravelTime with
            // easeOutQuad. Movement is disabled first so the physics step does not fight it.
            iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", path, "movetopath", true,
                "orienttopath", false, "time", wormholeTravelTime, "easetype", "easeOutQuad"));

            // The extra 0.05 s lets the tween finish before the position is flattened.
            yield return new WaitForSeconds(wormholeTravelTime + .05f);

            state.WormholeExitTrigger();
            // The z jitter can leave the bomb off the plane, so z is reset to 0 and rotation
            // cleared.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
            transform.rotation = Quaternion.Euler(0, 0, 0);
            physicsController.movementEnabled = true;
            velocity = tempVelocity;
            isInWormholeRoutine = false;
        }

        private void OnWormholeEnterTrigger()
        {
            // Disabled on every peer for the trip and re-enabled in OnWormholeExitTrigger.
            boxCollider.enabled = false;

            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);

            bombRenderer.material.SetColor("_Color", new Color(0, 0, 0, 1));
            // Zero alpha hides the radius mesh while it is inside the wormhole.
            radiusRenderer.material.SetColor("_Color", new Color(0, 0, 0, 0));
            foreach (var renderer in trailRenderers)
            {
                renderer.material.SetColor("_TintColor", Color.black);
            }
        }
        private void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;

            bombRenderer.material.SetColor("_Color", Color.white);
            radiusRenderer.material.SetColor("_Color", radiusColor);
            foreach (var renderer in trailRenderers)
            {
                renderer.material.SetColor("_TintColor", trailColor);
            }
        }

        private void WormholeDecommission()
        {
            // Only an interrupted trip needs its colours restored here. MovementDecommission
            // already re-enables the collider and movement.
            if (isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);
                isInWormholeRoutine = false;
                bombRenderer.material.SetColor("_Color", Color.white);
                radiusRenderer.material.SetColor("_Color", radiusColor);
                foreach (var renderer in trailRenderers)
                {
                    renderer.material.SetColor("_TintColor", trailColor);
                }
            }
        }

        // deathline
        private void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            // Assignment replaces any handler already set on the delegate instead of adding to it.
            deathlineable.HitDeathlineEvent = new Deathlineable.HitDeathlineDelegate(OnHitDeathline);
        }

        private void OnHitDeathline()
        {
            // Only the owner fires the trigger, and Bolt replicates it to the other peers.
            if (entity.isOwner)
            {
                state.ExplodeTrigger();
            }
        }
    }
}
