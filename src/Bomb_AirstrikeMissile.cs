/*
 * A networked airstrike bomb. On the owner, it moves under gravity through a PhysicsController
 * each fixed step, and a wall, floor or ceiling hit, the auto-destruct timer or a deathline hit
 * fires the replicated explode trigger. Every peer that has subscribed plays the explosion effects
 * and hides the mesh in OnExplodeTrigger; only the owner disables movement, applies area damage
 * and destroys the entity after a delay. Entering a wormhole tweens the bomb along a jittered
 * path, with replicated enter and exit triggers for the visuals. Awake caches children and
 * components, Attached reads the spawn token and wires state callbacks, and OnDisable resets
 * everything so a pooled instance starts clean.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{
    public class Bomb_AirstrikeMissile : Bolt.EntityEventListener<IBombState>, IWormholeable
    {
        /// <summary>
        /// Spawn token read in Attached. It supplies the launch velocity, the contact flag, the
        /// blast radius and the ids passed to every hit and damage call.
        /// </summary>
        BombToken token;
        
        //view
        const float repoolTime = 2f;
        Transform renderTransform;
        GameObject meshObject;
        SkinnedMeshRenderer bombRenderer;
        ParticleSystem particleTrail;
        TrailRenderer wormholeTrail;
        
        //movement
        PhysicsController physicsController;
        BoxCollider boxCollider;
        /// <summary>
        /// Added to velocity.y each fixed step; with a fixedDeltaTime of 0.02, vertical speed drops
        /// by 0.8 per step.
        /// </summary>
        const float gravity = -40f;
        Vector3 velocity;

        //explosion
        const float explosionForce = 100f;
        /// <summary>
        /// Set on every peer when the explode callback runs, and checked by Impact and the timer so
        /// they don't fire the trigger again; cleared in MovementDecommission.
        /// </summary>
        bool explodedLocal;
        const float autoDestructTime = 3f;
        CamShakeData camShakeData;
        const int damageMin = 25;
        const int damageMax = 50;
        Coroutine autoDestructRoutine;
        /// <summary>
        /// Tracks whether autoDestructRoutine is running, so it can be stopped before a restart or
        /// during decommission.
        /// </summary>
        bool isInAutoDestructRoutine;

        //cache
        #region Cache
        void Awake()
        {
            BombAwake();
            ViewAwake();
            MovementAwake();
            ExplosionAwake();
            IDeathlineableAwake();
        }
        #endregion

        //entity
        #region Entity
        public override void Attached()
        {
            // Must come first, because the Attached steps below read token.contact and
            // token.velocity.
            token = (BombToken)entity.attachToken;

            BombAttached();
            MovementAttached();
            // Subscribes to the explode trigger before possibly firing it, so a contact bomb that
            // explodes at once still gets its local callback.
            ExplosionAttached();
            WormholeAttached();
            DecommissionAttached();
        }

        void FixedUpdate()
        {
            MovementFixedUpdate();
        }
        #endregion

        //decommission
        #region Decommission
        void DecommissionOnEnable()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        void DecommissionAttached()
        {
            // Only a non-contact owner needs the timer, since contact bombs explode immediately in
            // ExplosionAttached.
            if (entity.isOwner && !token.contact)
            {
                StartAutoDestructRoutine(true);
            }
        }

        void OnDisable()
        {
            EventManager.RoundEndEvent -= OnRoundEnd;
            // Stops the timer and undoes view, movement and wormhole changes, so a reused instance
            // starts from a clean state.
            Decommission();
        }

        void OnRoundEnd()
        {
            if (entity.isOwner)
            {
                Repool();
            }
        }

        //auto destruct
        void StartAutoDestructRoutine(bool _start)
        {
            // Cancels any running timer first, so at most one runs; passing false only cancels.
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

        //coroutine
        IEnumerator AutoDestructRoutine()
        {
            isInAutoDestructRoutine = true;
            yield return new WaitForSeconds(autoDestructTime);
            // If an impact has already exploded the bomb, the timer just ends.
            if (!explodedLocal)
            {
                state.ExplodeTrigger();
            }
            isInAutoDestructRoutine = false;
        }

        //repool
        void Repool()
        {
            StartCoroutine(RepoolRoutine());
        }

        //coroutine
        IEnumerator RepoolRoutine()
        {
            yield return new WaitForSeconds(repoolTime);
            // Destroys the entity through Bolt repoolTime (2 s) after the owner's explosion or
            // round end.
            BoltNetwork.Destroy(gameObject);
        }

        void Decommission()
        {
            StartAutoDestructRoutine(false);
            ViewDecommission();
            MovementDecommission();
            WormholeDecommission();
        }
        #endregion

        //bomb
        #region Bomb
        void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }


        void BombAttached()
        {
            // Binds the replicated transform property to the root, with renderTransform as the
            // render target.
            state.SetTransforms(state.transform, transform, renderTransform);
        }
        #endregion

        //view
        #region View
        void ViewAwake()
        {
            // These paths must match the prefab hierarchy; if Find returns null, the chained
            // member access throws.
            meshObject = transform.Find("RenderTransform/Mesh").gameObject;

            bombRenderer = transform.Find("RenderTransform/Mesh/mesh_bombHoming/Homing").GetComponent<SkinnedMeshRenderer>();
            wormholeTrail = transform.Find("RenderTransform/WormholeTrail").GetComponent<TrailRenderer>();
            particleTrail = transform.Find("RenderTransform/Particle_BombHoming").GetComponent<ParticleSystem>();
        }

        void ExplosionView()
        {
            AudioManager.instance.PlaySFX("sfx/BombExplosion", gameObject);

            GameObject explodeObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual", transform.position, Quaternion.identity);
            // The visual, shockwave and particles are all sized by token.radiusSize, the same
            // radius used for the damage sphere.
            explodeObject.GetComponent<Bomb_ExplodeVisual>().Init(token.radiusSize, new Color(1, 0.6f, 0, 1));

            GameObject shockwaveObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3(0, 0, 0.05f), Quaternion.identity);
            shockwaveObject.GetComponent<Shockwave>().Init(token.radiusSize, 0.08f, 0.5f, true, Color.white);

            GameObject particles = ObjectPooler.GetFromPool("prefabs/particles/Particle_Shapes", transform.position, Quaternion.identity);
            particles.GetComponent<Particle_Shapes>().Init(token.radiusSize);

            EventManager.ExplosionEvent(camShakeData);
        }

        void ViewHide()
        {
            // Hides the bomb once it explodes, while the entity lives on until it is destroyed.
            meshObject.SetActive(false);
            particleTrail.Stop();
        }

        void ViewDecommission()
        {
            // Reverses ViewHide for reuse.
            meshObject.SetActive(true);
            particleTrail.Play();
        }
        #endregion

        //movement
        #region Movement
        void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
            boxCollider = GetComponent<BoxCollider>();
        }

        void MovementAttached()
        {
            // Contact bombs keep zero velocity because they explode at once.
            if (entity.isOwner && !token.contact)
            {
                velocity = token.velocity;
            }
        }

        void MovementFixedUpdate()
        {
            if (entity.isOwner)
            {
                MovementSimulation();
            }
        }

        void MovementSimulation()
        {
            // A side or vertical collision zeroes velocity and fires Impact, except during
            // wormhole transit.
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

            // Gravity accumulates into velocity, and this step's displacement (velocity times dt)
            // goes to the controller, whose collision flags are read at the top of the next step.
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
            // Restores the state that OnExplodeTrigger changed on the owner (movement, collider)
            // and clears the explosion flag.
            explodedLocal = false;
            velocity = Vector3.zero;
            physicsController.movementEnabled = true;
            physicsController.collisions.Reset();
            boxCollider.enabled = true;
        }
        #endregion

        //explosion
        #region Explosion
        void ExplosionAwake()
        {
            //this is a small effect
            camShakeData.strength = 0.1f;
            camShakeData.decreaseFactor = 0;
            camShakeData.points = 3;
            camShakeData.duration = 0.25f;
        }


        void ExplosionAttached()
        {
            // Every peer subscribes, so all of them play the visuals, but only the owner fires the
            // trigger for contact bombs.
            state.OnExplodeTrigger += OnExplodeTrigger;

            if (entity.isOwner)
            {
                if (token.contact)
                {
                    state.ExplodeTrigger();
                }
            }
        }

        void OnExplodeTrigger()
        {
            // Set first, so a later impact or timer expiry can't re-fire the trigger.
            explodedLocal = true;

            boxCollider.enabled = false;

            ExplosionView();

            ViewHide();

            // Damage and destruction run only on the owner, so hits are applied once per
            // explosion.
            if (entity.isOwner)
            {
                physicsController.movementEnabled = false;
                ExplosionDetection();
                Repool();
            }
        }

        void ExplosionDetection()
        {
            // Each collider inside the blast radius is checked for both a hit receiver and health.
            Collider[] colliders = Physics.OverlapSphere(transform.position, token.radiusSize);

            for (int i = 0; i < colliders.Length; i++)
            {
                IHittable hittable = colliders[i].GetComponent<IHittable>();

                if (hittable != null)
                {
                    hittable.HitLocal(token.playerMatchId);
                }

                IHealth health = colliders[i].GetComponent<IHealth>();

                if (health != null)
                {
                    Vector3 closestPoint = colliders[i].ClosestPointOnBounds(transform.position);
                    float distance = Vector3.Distance(transform.position, closestPoint);

                    // Anything within 0.3 units counts as point-blank, at distance 0.
                    if (distance < 0.3f)
                    {
                        distance = 0;
                    }

                    // Closer targets get a higher damage01. For example, a remapped value of 0.5
                    // gives damage01 = 0.5 and Lerp(25, 50, 0.5) = 37.5, which the int cast
                    // truncates to 37; a clamped value of 1 gives the minimum of 25.
                    float damage01 = 1 - Mathf.Clamp(distance.Remap(0, token.radiusSize, 0, 1), 0, 1);
                    int damage = (int)Mathf.Lerp(damageMin, damageMax, damage01);

                    // Knockback points from the blast centre to the target's closest point, scaled
                    // by explosionForce (100); if that point equals the centre, Normalize returns
                    // a zero vector.
                    Vector3 direction = Vector3.Normalize(closestPoint - transform.position);

                    bool didKill = health.AdjustHealthLocal(-damage, token.playerMatchId, token.teamId, direction * explosionForce);
                    if (didKill)
                    {
                        // A kill is reported to stats only after a wormhole traversal, and only on
                        // the controller or owner with playerLocalId 0.
                        if (wentThroughWormhole)
                        {
                            if (entity.isControllerOrOwner && token.playerLocalId == 0)
                            {
                                StatsTracker.instance.AchHoleIn1Detection();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        //wormhole
        #region Wormhole
        [SerializeField] Color radiusColorWormhole;
        [SerializeField] Color trailColorWormhole;
        /// <summary>
        /// Random depth offsets between -5 and -1 for the path's middle points.
        /// </summary>
        Vector2 wormholeZRandomRange = new Vector2(-1, -5);
        const float wormholeXYRandomRange = 2;
        const float wormholeTravelTime = 0.7f;
        Coroutine wormholeRoutine;
        bool isInWormholeRoutine;
        /// <summary>
        /// Stays true until decommission, so any later kill counts as one after a wormhole.
        /// </summary>
        bool wentThroughWormhole;

        void WormholeAttached()
        {
            state.OnWormholeEnterTrigger += OnWormholeEnterTrigger;
            state.OnWormholeExitTrigger += OnWormholeExitTrigger;
        }

        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            // Owner only; entering again while already in transit is ignored.
            if (entity.isOwner && !isInWormholeRoutine)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        //coroutine
        IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            //activate
            isInWormholeRoutine = true;
            wentThroughWormhole = true;

            // The replicated enter trigger disables the collider and swaps visuals on every peer.
            state.WormholeEnterTrigger();

            // Restored after transit, so the bomb leaves the exit with the velocity it entered
            // with; gravity added during transit is discarded.
            Vector3 velocityHolder = velocity;


            // Seven points: the current position, the enter point, four points at 20/40/60/80% of
            // the enter-exit distance measured from the current position, and the exit point. For
            // a distance of 10, the offsets are 2, 4, 6 and 8.
            Vector3[] path = new Vector3[7];

            float wormholeDistance = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 wormholeDirection = Vector3.Normalize(_wormholeExit - _wormholeEnter);

            path[0] = transform.position;
            path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0);
            path[2] = transform.position + wormholeDirection * (wormholeDistance * 0.20f);
            path[3] = transform.position + wormholeDirection * (wormholeDistance * 0.40f);
            path[4] = transform.position + wormholeDirection * (wormholeDistance * 0.60f);
            path[5] = transform.position + wormholeDirection * (wormholeDistance * 0.80f);
            path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0);

            // Only the middle points get jitter, so the start, enter and exit points stay fixed.
            for (int i = 2; i <= 5; i++)
            {
                float randomX = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float randomY = Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float randomZ = Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);
                path[i] = path[i] + new Vector3(randomX, randomY, randomZ);
            }
            
            // Physics movement stays off while iTween moves the transform along the path.
            physicsController.movementEnabled = false;

            iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", path, "movetopath", true, "orienttopath", false, "time", wormholeTravelTime, "easetype", "easeOutQuad"));

            // The exit trigger fires after 0.63 s, before the 0.7 s tween finishes.
            yield return new WaitForSeconds(wormholeTravelTime * 0.9f);

            //deactivate
            state.WormholeExitTrigger();

            // Returns the bomb to z = 0 with no rotation after the depth-jittered path.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
            transform.rotation = Quaternion.Euler(0, 0, 0);
            
            physicsController.movementEnabled = true;
            velocity = velocityHolder;

            isInWormholeRoutine = false;
        }

        void OnWormholeEnterTrigger()
        {
            boxCollider.enabled = false;

            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);

            bombRenderer.material.SetColor("_Color", Color.black);
            particleTrail.Stop();
            wormholeTrail.enabled = true;
        }

        void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;

            bombRenderer.material.SetColor("_Color", Color.white);
            particleTrail.Play();
            wormholeTrail.enabled = false;
        }

        void WormholeDecommission()
        {
            // When a bomb is decommissioned mid-transit, this undoes the visuals the exit trigger
            // would have reset; MovementDecommission re-enables the collider.
            if (isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);
                isInWormholeRoutine = false;
                bombRenderer.material.SetColor("_Color", Color.white);
                wormholeTrail.enabled = false;
            }
            wentThroughWormhole = false;
        }
        #endregion

        //deathlineable
        #region IDeathlineable
        Deathlineable deathlineable;

        void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            // Assignment replaces any earlier handler rather than adding to it.
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }

        void OnHitDeathline()
        {
            // Only the owner fires the trigger; other peers react through the replicated callback.
            if (entity.isOwner)
            {
                state.ExplodeTrigger();
            }
        }
        #endregion
    }
}
