/*
 * A networked bomb projectile. On the owning peer it falls under gravity through a
 * PhysicsController each fixed step, and a collision, a deathline hit or a fuse fires the
 * replicated explode trigger. Every peer then plays the explosion effects and hides the bomb,
 * while only the owner applies area damage and destroys the entity after a delay. Component
 * lookups happen in Awake, token-driven setup in Attached, and OnDisable resets every part so a
 * pooled instance can be reused. A wormhole coroutine can carry the bomb along a jittered path,
 * suspending collision impacts and restoring its velocity afterwards.
 */
namespace balmy
{
    using Bolt;
    using System;
    using System.Collections;
    using UnityEngine;

    public class Bomb_Default : Bolt.EntityEventListener<IBombState>, IBomb, IWormholeable
    {
        private BombToken token;
        [SerializeField]
        private Color radiusColorWormhole;
        [SerializeField]
        private Color trailColorWormhole;
        private bool wentThroughWormhole;
        private const float wormholeXYRandomRange = 2f;
        /// <summary>
        /// Bounds for the random depth offset given to the middle wormhole path points; x is passed
        /// to Random.Range as the first bound and y as the second.
        /// </summary>
        private Vector2 wormholeZRandomRange = new Vector2(-1f, -5f);
        private const float wormholeTravelTime = 0.7f;
        private Coroutine wormholeRoutine;
        /// <summary>
        /// True while WormholeRoutine runs: it blocks a second entry and stops MovementSimulation
        /// from treating collisions as impacts.
        /// </summary>
        private bool isInWormholeRoutine;
        private Deathlineable deathlineable;
        private const float repoolTime = 2f;
        private const float autoDestructTime = 3f;
        private Coroutine autoDestructRoutine;
        private bool isInAutoDestructRoutine;
        private Transform renderTransform;
        private GameObject radiusObject;
        private GameObject meshObject;
        private TrailRenderer trailRenderer;
        private PhysicsController physicsController;
        private BoxCollider boxCollider;
        private const float gravity = -40f;
        private Vector3 velocity;
        private const float explosionForce = 100f;
        /// <summary>
        /// Set when the explode trigger is handled, so Impact and the fuse do not fire it again;
        /// cleared on decommission.
        /// </summary>
        private bool explodedLocal;
        private MeshRenderer radiusRenderer;
        private CamShakeData camShakeData;
        [SerializeField]
        private Color radiusColor;
        [SerializeField]
        private Color trailColor;
        /// <summary>
        /// Damage runs from damageMin at the edge of the radius to damageMax at the centre.
        /// </summary>
        private const int damageMin = 25;
        private const int damageMax = 50;

        private void Awake()
        {
            this.BombAwake();
            this.ViewAwake();
            this.MovementAwake();
            this.ExplosionAwake();
            this.IDeathlineableAwake();
        }

        private void BombAwake()
        {
            this.renderTransform = base.transform.Find("RenderTransform");
        }

        private void BombAttached()
        {
            // Binds the replicated transform state to this object, passing the RenderTransform
            // child as the render transform.
            base.state.SetTransforms(base.state.transform, base.transform, this.renderTransform);
        }

        private void Decommission()
        {
            // Passing false only cancels a running fuse without starting a new one.
            this.StartAutoDestructRoutine(false);
            this.ViewDecommission();
            this.MovementDecommission();
            this.ExplosionDecommission();
            this.WormholeDecommission();
        }

        private void DecommissionAttached()
        {
            // A bomb spawned without contact gets a fuse of autoDestructTime (3 s) on its owner;
            // contact bombs explode at once in ExplosionAttached, so they need none.
            if (base.entity.isOwner && !this.token.contact)
            {
                this.StartAutoDestructRoutine(true);
            }
        }

        private void DecommissionOnEnable()
        {
            // Subscribed per enable and removed in OnDisable, so a pooled bomb holds at most one
            // subscription while active.
            EventManager.RoundEndEvent += new EventManager.RoundStateDelegate(this.OnRoundEnd);
        }

        private void ExplosionAttached()
        {
            base.state.OnExplodeTrigger += this.OnExplodeTrigger;
            // A contact token means the owner explodes the bomb immediately after attach.
            if (base.entity.isOwner && this.token.contact)
            {
                base.state.ExplodeTrigger();
            }
        }

        private void ExplosionAwake()
        {
            this.camShakeData.strength = 0.1f;
            this.camShakeData.decreaseFactor = 0f;
            this.camShakeData.points = 3;
            this.camShakeData.duration = 0.25f;
        }

        private void ExplosionDecommission()
        {
            this.explodedLocal = false;
        }

        private void ExplosionDetection()
        {
            // Every collider within the token's radius is considered, whatever its layer.
            Collider[] colliderArray = Physics.OverlapSphere(base.transform.position, this.token.radiusSize);
            for (int index = 0; index < colliderArray.Length; index++)
            {
                IHittable hittable = colliderArray[index].GetComponent<IHittable>();
                if (hittable != null)
                {
                    // Each hittable in range is notified with the shooter's match id, separately
                    // from any damage.
                    hittable.HitLocal(this.token.playerMatchId);
                }
                IHealth health = colliderArray[index].GetComponent<IHealth>();
                if (health != null)
                {
                    Vector3 closestPoint = colliderArray[index].ClosestPointOnBounds(base.transform.position);
                    float distance = Vector3.Distance(base.transform.position, closestPoint);
                    // A collider within 0.3 units counts as a direct hit and is treated as
                    // distance 0, giving full damage.
                    if (distance < 0.3f)
                    {
                        distance = 0f;
                        // Statistics are only recorded on the controlling or owning peer for local
                        // player 0.
                        if (base.entity.isControllerOrOwner && (this.token.playerLocalId == 0))
                        {
                            StatsTracker.instance.AchAimbotDirectHit();
                        }
                    }
                    // Worked example with radius 4: distance 2 remaps to 0.5, ratio 0.5, Lerp(25,
                    // 50, 0.5) = 37.5, cast to 37. Distance at or beyond the radius clamps to
                    // ratio 0 and gives 25; distance 0 gives 50.
                    float damageRatio = 1f - Mathf.Clamp(ExtensionMethods.Remap(distance, 0f, this.token.radiusSize, 0f, 1f), 0f, 1f);
                    int damage = (int) Mathf.Lerp(damageMin, damageMax, damageRatio);
                    // Knockback points from the bomb centre to the closest point. If the centre
                    // lies inside the collider's bounds, the closest point is the centre itself
                    // and the direction is zero.
                    Vector3 direction = Vector3.Normalize(closestPoint - base.transform.position);
                    // Negative damage lowers health; the true branch counts turret and wormhole
                    // statistics.
                    if (health.AdjustHealthLocal(-damage, this.token.playerMatchId, this.token.teamId, direction * explosionForce))
                    {
                        if ((this.token.turretBomb && base.entity.isControllerOrOwner) && (this.token.playerLocalId == 0))
                        {
                            SteamStatsAndAchievements.instance.statTurretKills++;
                        }
                        if ((this.wentThroughWormhole && base.entity.isControllerOrOwner) && (this.token.playerLocalId == 0))
                        {
                            StatsTracker.instance.AchHoleIn1Detection();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every peer: sound, pooled visuals sized by the token radius, and a camera-shake
        /// event.
        /// </summary>
        private void ExplosionView()
        {
            AudioManager.instance.PlaySFX("sfx/BombExplosion", base.gameObject);
            GameObject explodeObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual", base.transform.position, Quaternion.identity);
            explodeObject.GetComponent<Bomb_ExplodeVisual>().Init(this.token.radiusSize, new Color(1f, 0.6f, 0f, 1f));
            GameObject shockwaveObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", base.transform.position + new Vector3(0f, 0f, 0.05f), Quaternion.identity);
            shockwaveObject.GetComponent<Shockwave>().Init(this.token.radiusSize, 0.08f, 0.5f, true, Color.white);
            GameObject shapesObject = ObjectPooler.GetFromPool("prefabs/particles/Particle_Shapes", base.transform.position, Quaternion.identity);
            shapesObject.GetComponent<Particle_Shapes>().Init(this.token.radiusSize);
            EventManager.ExplosionEvent(this.camShakeData);
        }

        private void FixedUpdate()
        {
            this.MovementFixedUpdate();
        }

        private void IDeathlineableAwake()
        {
            this.deathlineable = base.GetComponent<Deathlineable>();
            // Plain assignment replaces any handler already set on the delegate.
            this.deathlineable.HitDeathlineEvent = new Deathlineable.HitDeathlineDelegate(this.OnHitDeathline);
        }

        private void Impact()
        {
            // Guards against repeated contacts re-firing the trigger once the trigger callback has
            // run.
            if (!this.explodedLocal)
            {
                base.state.ExplodeTrigger();
            }
        }

        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            if (!this.isInWormholeRoutine)
            {
                this.wormholeRoutine = base.StartCoroutine(this.WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        public int GetTeamId()
        {
            return this.token.teamId;
        }

        public override void Attached()
        {
            // The attach token carries all spawn parameters; every Attached step below reads it,
            // so it must be set first.
            this.token = (BombToken) base.entity.attachToken;
            this.BombAttached();
            this.ViewAttached();
            this.MovementAttached();
            this.ExplosionAttached();
            this.WormholeAttached();
            this.DecommissionAttached();
        }

        private void MovementAttached()
        {
            // Only non-contact owner bombs take the spawn velocity; contact bombs keep zero
            // velocity.
            if (base.entity.isOwner && !this.token.contact)
            {
                this.velocity = this.token.velocity;
            }
        }

        private void MovementAwake()
        {
            this.physicsController = base.GetComponent<PhysicsController>();
            this.boxCollider = base.GetComponent<BoxCollider>();
        }

        private void MovementDecommission()
        {
            this.velocity = Vector3.zero;
            // Re-enables movement and the collider, which the explosion and wormhole switch off.
            this.physicsController.movementEnabled = true;
            this.physicsController.collisions.Reset();
            this.boxCollider.enabled = true;
        }

        private void MovementFixedUpdate()
        {
            // Only the owner simulates; other peers do not run this movement.
            if (base.entity.isOwner)
            {
                this.MovementSimulation();
            }
        }

        private void MovementSimulation()
        {
            // Side and vertical contacts both stop the bomb and explode it, except during wormhole
            // travel.
            if ((this.physicsController.collisions.left || this.physicsController.collisions.right) && !this.isInWormholeRoutine)
            {
                this.velocity = Vector3.zero;
                this.Impact();
            }
            if ((this.physicsController.collisions.below || this.physicsController.collisions.above) && !this.isInWormholeRoutine)
            {
                this.velocity = Vector3.zero;
                this.Impact();
            }
            // Gravity is added after the collision checks, so even a stopped bomb gains -40 × dt
            // on y. With a 0.02 s step that is -0.8 per step, and the controller then moves by
            // velocity × dt.
            this.velocity.y += gravity * Time.fixedDeltaTime;
            this.physicsController.Simulation(this.velocity * Time.fixedDeltaTime);
        }

        private void OnDisable()
        {
            EventManager.RoundEndEvent -= new EventManager.RoundStateDelegate(this.OnRoundEnd);
            this.Decommission();
        }

        private void OnEnable()
        {
            this.DecommissionOnEnable();
        }

        private void OnExplodeTrigger()
        {
            // The flag is set first so later Impact or fuse calls are ignored.
            this.explodedLocal = true;
            this.boxCollider.enabled = false;
            this.ExplosionView();
            this.ViewHide();
            // Non-owners only show the effects; damage, freezing and destruction happen once, on
            // the owner.
            if (base.entity.isOwner)
            {
                this.physicsController.movementEnabled = false;
                this.ExplosionDetection();
                this.Repool();
            }
        }

        private void OnHitDeathline()
        {
            if (base.entity.isOwner)
            {
                base.state.ExplodeTrigger();
            }
        }

        private void OnRoundEnd()
        {
            // All peers hide the bomb at round end; the owner also destroys it after the repool
            // delay.
            this.ViewHide();
            if (base.entity.isOwner)
            {
                this.Repool();
            }
        }

        private void OnWormholeEnterTrigger()
        {
            // Runs on every peer via the replicated trigger: the collider is disabled during
            // travel and the tint colours are swapped.
            this.boxCollider.enabled = false;
            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", base.gameObject);
            this.radiusRenderer.material.SetColor("_Color", this.radiusColorWormhole);
            this.trailRenderer.material.SetColor("_TintColor", this.trailColorWormhole);
        }

        private void OnWormholeExitTrigger()
        {
            this.boxCollider.enabled = true;
            this.radiusRenderer.material.SetColor("_Color", this.radiusColor);
            this.trailRenderer.material.SetColor("_TintColor", this.trailColor);
        }

        private IEnumerator RepoolRoutine()
        {
            // Destruction waits repoolTime (2 s) after the call.
            yield return new WaitForSeconds(repoolTime);
            BoltNetwork.Destroy(base.gameObject);
        }

        private void Repool()
        {
            base.StartCoroutine(this.RepoolRoutine());
        }

        private void StartAutoDestructRoutine(bool _start)
        {
            // Any running fuse is stopped first, so at most one fuse is ever active.
            if (this.isInAutoDestructRoutine)
            {
                base.StopCoroutine(this.autoDestructRoutine);
                this.isInAutoDestructRoutine = false;
            }
            if (_start)
            {
                this.autoDestructRoutine = base.StartCoroutine(this.AutoDestructRoutine());
            }
        }

        private IEnumerator AutoDestructRoutine()
        {
            this.isInAutoDestructRoutine = true;
            yield return new WaitForSeconds(autoDestructTime);
            // The fuse does nothing if the bomb already exploded.
            if (!this.explodedLocal)
            {
                base.state.ExplodeTrigger();
            }
            this.isInAutoDestructRoutine = false;
        }

        private void ViewAttached()
        {
            // Scaled to the diameter: radius 3 gives a scale of 6 on each axis.
            this.radiusObject.transform.localScale = new Vector3(2f, 2f, 2f) * this.token.radiusSize;
        }

        private void ViewAwake()
        {
            this.radiusObject = base.transform.Find("RenderTransform/Radius").gameObject;
            this.meshObject = base.transform.Find("RenderTransform/Mesh").gameObject;
            this.radiusRenderer = this.radiusObject.GetComponent<MeshRenderer>();
            this.trailRenderer = base.transform.Find("RenderTransform/Trail").GetComponent<TrailRenderer>();
        }

        private void ViewDecommission()
        {
            // Restores the visuals that ViewHide turned off, for the next use from the pool.
            this.radiusObject.SetActive(true);
            this.meshObject.SetActive(true);
            this.trailRenderer.enabled = true;
        }

        private void ViewHide()
        {
            this.radiusObject.SetActive(false);
            this.meshObject.SetActive(false);
            this.trailRenderer.enabled = false;
        }

        private void WormholeAttached()
        {
            base.state.OnWormholeEnterTrigger += this.OnWormholeEnterTrigger;
            base.state.OnWormholeExitTrigger += this.OnWormholeExitTrigger;
        }

        private void WormholeDecommission()
        {
            if (this.isInWormholeRoutine)
            {
                // An interrupted trip never reaches its exit trigger, so the normal colours are
                // restored here.
                base.StopCoroutine(this.wormholeRoutine);
                this.isInWormholeRoutine = false;
                this.radiusRenderer.material.SetColor("_Color", this.radiusColor);
                this.trailRenderer.material.SetColor("_TintColor", this.trailColor);
            }
            this.wentThroughWormhole = false;
            this.boxCollider.enabled = true;
        }

        /// <summary>
        /// Builds seven path points: the current position, the entry at z 0, four points at 20, 40,
        /// 60 and 80% of the entry-to-exit distance measured from the current position, and the
        /// exit at z 0. For entry (0,0), exit (10,0) and the bomb at (0,0), the middle points start
        /// at x = 2, 4, 6 and 8 before jitter.
        /// </summary>
        private IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            this.isInWormholeRoutine = true;
            this.wentThroughWormhole = true;
            base.state.WormholeEnterTrigger();
            // The velocity is saved so the bomb leaves the exit with the same velocity it entered
            // with.
            Vector3 storedVelocity = this.velocity;
            Vector3[] path = new Vector3[7];
            float distance = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 direction = Vector3.Normalize(_wormholeExit - _wormholeEnter);
            path[0] = base.transform.position;
            path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
            path[2] = base.transform.position + (direction * (distance * 0.2f));
            path[3] = base.transform.position + (direction * (distance * 0.4f));
            path[4] = base.transform.position + (direction * (distance * 0.6f));
            path[5] = base.transform.position + (direction * (distance * 0.8f));
            path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);
            for (int i = 2; i <= 5; i++)
            {
                // Each middle point is offset by up to ±2 in x and y and by a depth from
                // wormholeZRandomRange.
                float x = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float y = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float z = UnityEngine.Random.Range(this.wormholeZRandomRange.x, this.wormholeZRandomRange.y);
                path[i] += new Vector3(x, y, z);
            }
            // iTween moves the bomb while controller movement is off. MovementSimulation still
            // adds gravity to velocity meanwhile, and the restore at the end discards it.
            this.physicsController.movementEnabled = false;
            iTween.MoveTo(base.gameObject, iTween.Hash(new object[] { "name", "wormhole", "path", path, "movetopath", true, "orienttopath", false, "time", wormholeTravelTime, "easetype", "easeOutQuad" }));
            // Waits slightly longer than the 0.7 s tween so the path finishes first.
            yield return new WaitForSeconds(0.75f);
            base.state.WormholeExitTrigger();
            // The bomb is snapped back to z 0 with no rotation before normal movement resumes.
            base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, 0f);
            base.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            this.physicsController.movementEnabled = true;
            this.velocity = storedVelocity;
            this.isInWormholeRoutine = false;
        }
    }
}
