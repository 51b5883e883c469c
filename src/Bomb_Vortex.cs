/*
 * Implements a networked vortex bomb using Bolt. The owner moves it under gravity and triggers an
 * explosion on any collision, on a contact spawn, after an auto-destruct timer, or on a deathline
 * hit. The explode trigger reaches every peer through the state, and each peer plays the visuals.
 * Only the owner deals damage near the bomb and sends timed pull-force events to forceables within
 * radiusSize. Lifecycle order matters: Awake caches components, Attached reads the BombToken and
 * wires state triggers, and OnDisable runs Decommission so a reused instance starts reset. A
 * wormhole trip tweens the bomb along a randomized path with collisions and physics paused.
 */
using System.Collections;
using UnityEngine;
using Bolt;
using UnityEngine.Events;

namespace balmy
{
    public class Bomb_Vortex : EntityEventListener<IBombState>, IWormholeable
    {
        // Generic
        BombToken token;
        /// <summary>
        /// Delay between the end of the radius animation and BoltNetwork.Destroy. An explosion
        /// therefore removes the entity about explosionDuration + repoolTime = 2.25 s after it
        /// starts.
        /// </summary>
        const float repoolTime = 2f;
        /// <summary>
        /// Seconds a bomb spawned without contact may fly before the owner triggers the explosion
        /// itself.
        /// </summary>
        const float autoDestructTime = 3f;
        Coroutine autoDestructRoutine;
        /// <summary>
        /// These flags record whether each stored Coroutine handle is still running, so
        /// StopCoroutine is only called on a live routine.
        /// </summary>
        bool isInAutoDestructRoutine;
        Transform renderTransform;

        // View
        GameObject bombMeshObject;
        GameObject bombRadiusObject;
        Material radiusMat;
        /// <summary>
        /// Used as the two bounds of Random.Range, so each intermediate wormhole waypoint is pushed
        /// between -1 and -5 on z.
        /// </summary>
        Vector2 wormholeZRandomRange = new Vector2(-1f, -5f);
        SkinnedMeshRenderer bombRenderer;
        [SerializeField]
        Color radiusColor;
        /// <summary>
        /// Cached shader property ID for "_Progress", the value the radius material animates.
        /// </summary>
        int hash_Progress;

        // Movement
        PhysicsController physicsController;
        BoxCollider boxCollider;
        const float gravity = -40f;
        Vector3 velocity;

        // Explosion
        SphereCollider explosionCollider;
        bool explodedLocal;
        CamShakeData camShakeData;
        const float radiusSize = 4f;
        const float vortexForce = 50f;
        /// <summary>
        /// Passed as the health adjustment to AdjustHealthLocal, hence negative.
        /// </summary>
        const int damage = -10;
        /// <summary>
        /// Much smaller than radiusSize: direct damage reaches only 0.3 units, while the pull force
        /// reaches 4.
        /// </summary>
        const float damageRadius = 0.3f;
        const float explosionDuration = 0.25f;
        const float explosionForce = 100f;
        Coroutine explosionRoutine;
        bool isInExplosionRoutine;

        // Wormhole
        TrailRenderer wormholeTrail;
        const float wormholeXYRandomRange = 2f;
        const float wormholeTravelTime = 0.7f;
        Coroutine wormholeRoutine;
        bool isInWormholeRoutine;
        bool wentThroughWormhole;

        // Interaction
        Deathlineable deathlineable;

        private void Awake()
        {
            BombAwake();
            ViewAwake();
            MovementAwake();
            ExplosionAwake();
            WormholeAwake();
            IDeathlineableAwake();
        }

        private void OnEnable()
        {
            DecommissionOnEnable();
        }

        /// <summary>
        /// The token must be read first, because the Attached helpers below read token.contact and
        /// token.velocity. The entity must be created with a BombToken, or the cast fails.
        /// </summary>
        public override void Attached()
        {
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

        void DecommissionOnEnable()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        /// <summary>
        /// A contact spawn explodes at once in ExplosionAttached. Any other bomb gets
        /// autoDestructTime to hit something before it blows up anyway.
        /// </summary>
        void DecommissionAttached()
        {
            if (entity.isOwner == false)
            {
                return;
            }

            if (token.contact == false)
            {
                StartAutoDestructRoutine(true);
            }
        }

        /// <summary>
        /// Unsubscribing and then calling Decommission puts every flag, collider and visual back to
        /// its initial state for the next enable.
        /// </summary>
        void OnDisable()
        {
            EventManager.RoundEndEvent -= OnRoundEnd;
            Decommission();
        }

        /// <summary>
        /// Every peer hides the mesh. Only the owner may destroy the networked entity.
        /// </summary>
        void OnRoundEnd()
        {
            ViewHide();

            if (entity.isOwner == false)
            {
                return;
            }

            Repool();
        }

        /// <summary>
        /// Always cancels a running timer first, so passing false only cancels. Decommission uses
        /// it that way, and a restart never leaves two timers running.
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

        /// <summary>
        /// The explodedLocal check stops a second explosion if an impact already exploded the bomb
        /// during the wait.
        /// </summary>
        IEnumerator AutoDestructRoutine()
        {
            isInAutoDestructRoutine = true;
            yield return new WaitForSeconds(autoDestructTime);
            if (explodedLocal == false)
            {
                state.ExplodeTrigger();
            }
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

        #region Bomb
        void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }

        void BombAttached()
        {
            // Tells Bolt to replicate the root transform, while remote peers drive the
            // RenderTransform child for display.
            state.SetTransforms(state.transform, transform, renderTransform);
        }
        #endregion

        #region View
        void ViewAwake()
        {
            bombMeshObject = transform.Find("RenderTransform/mesh_bombVortex").gameObject;
            bombRadiusObject = transform.Find("RenderTransform/BombRadius").gameObject;
            radiusMat = bombRadiusObject.GetComponent<MeshRenderer>().material;
            bombRenderer = transform.Find("RenderTransform/mesh_bombVortex/bombVortex").GetComponent<SkinnedMeshRenderer>();
            hash_Progress = Shader.PropertyToID("_Progress");
        }

        /// <summary>
        /// Runs on every peer from OnExplodeTrigger. Sound, radius animation, shockwave, particles
        /// and camera shake are local effects only.
        /// </summary>
        void ExplosionView()
        {
            AudioManager.instance.PlaySFX("sfx/Bomb_Vortex", gameObject);
            StartCoroutine(BombRadiusAnimationRoutine());
            GameObject _shockwave = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3(0f, 0f, 0.05f));
            _shockwave.GetComponent<Shockwave>().Init(radiusSize, explosionDuration, explosionDuration, isWave: false, Color.white);
            ObjectPooler.GetFromPool("prefabs/particles/Particle_BombVortex", transform.position);
            EventManager.ExplosionEvent(camShakeData);
        }
        
        /// <summary>
        /// Drives _Progress from 0 toward 1 over explosionDuration. With deltaTime 0.05 it sets 0,
        /// 0.2, 0.4, 0.6 and 0.8, then forces exactly 1 after the loop. It then hides the bomb and
        /// starts the owner's delayed destroy.
        /// </summary>
        IEnumerator BombRadiusAnimationRoutine()
        {
            float _time = 0f;
            float _ratio = 0f;
            while (_time < explosionDuration)
            {
                _ratio = _time / explosionDuration;
                radiusMat.SetFloat(hash_Progress, _ratio);
                _time += Time.deltaTime;
                yield return null;
            }

            radiusMat.SetFloat(hash_Progress, 1f);
            ViewHide();
            
            if (entity.isOwner)
            {
                Repool();
            }
        }

        void ViewHide()
        {
            bombMeshObject.SetActive(false);
            bombRadiusObject.SetActive(false);
        }

        /// <summary>
        /// Restores both visual objects and rewinds _Progress to 0, undoing ViewHide and the radius
        /// animation.
        /// </summary>
        void ViewDecommission()
        {
            bombMeshObject.SetActive(true);
            bombRadiusObject.SetActive(true);
            radiusMat.SetFloat(hash_Progress, 0f);
        }
        #endregion

        #region Movement
        void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
            boxCollider = GetComponent<BoxCollider>();
        }

        /// <summary>
        /// Only the owner simulates movement. A contact spawn keeps the zero velocity left by
        /// MovementDecommission.
        /// </summary>
        void MovementAttached()
        {
            if (entity.isOwner == false)
            {
                return;
            }
            if (token.contact == false)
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

        // Simulation on server
        void MovementSimulation()
        {
            // Contact on any side zeroes velocity and requests the explosion. The check is skipped
            // during a wormhole trip, where the tween moves the bomb and the box collider is off.
            if (physicsController.collisions.left || physicsController.collisions.right)
            {
                if (isInWormholeRoutine == false)
                {
                    velocity = Vector3.zero;
                    Impact();
                }
            }

            if (physicsController.collisions.below || physicsController.collisions.above)
            {
                if (isInWormholeRoutine == false)
                {
                    velocity = Vector3.zero;
                    Impact();
                }
            }

            // Gravity is applied after the collision check. With fixedDeltaTime 0.02, y velocity
            // drops by 0.8 each step, and the displacement passed in is velocity × 0.02.
            velocity.y += gravity * Time.fixedDeltaTime;
            physicsController.Simulation(velocity * Time.fixedDeltaTime);
        }

        /// <summary>
        /// Impact can run on consecutive fixed steps before the replicated trigger arrives.
        /// explodedLocal stops repeats only once OnExplodeTrigger has run locally.
        /// </summary>
        void Impact()
        {
            if (explodedLocal == false)
            {
                state.ExplodeTrigger();
            }
        }

        void MovementDecommission()
        {
            velocity = Vector3.zero;
            physicsController.movementEnabled = true;
            physicsController.collisions.Reset();
            boxCollider.enabled = true;
        }
        #endregion

        #region Explosion
        void ExplosionAwake()
        {
            explosionCollider = GetComponent<SphereCollider>();

            // The shake lasts as long as the explosion, with three points at strength 0.1.
            camShakeData.strength = 0.1f;
            camShakeData.decreaseFactor = 0;
            camShakeData.points = 3;
            camShakeData.duration = explosionDuration;
        }

        /// <summary>
        /// The trigger handler is subscribed on every peer so all of them see the explosion. Only
        /// the owner fires it at attach time, for contact spawns.
        /// </summary>
        void ExplosionAttached()
        {
            state.OnExplodeTrigger += OnExplodeTrigger;

            if (entity.isOwner == false)
            {
                return;
            }

            if (token.contact)
            {
                state.ExplodeTrigger();
            }            
        }

        /// <summary>
        /// explodedLocal is set first so the impact and auto-destruct paths stop triggering.
        /// Everything after the owner check (freezing movement, damage, forces) happens only on the
        /// authority.
        /// </summary>
        void OnExplodeTrigger()
        {
            explodedLocal = true;
            boxCollider.enabled = false;
            ExplosionView();

            explosionRoutine = StartCoroutine(ExplosionRoutine());

            if (entity.isOwner == false)
            {
                return;
            }

            physicsController.movementEnabled = false;

            ExplosionDetection();

            ForceDetection();
        }

        /// <summary>
        /// Keeps the sphere collider enabled only for the explosion window. ExplosionDecommission
        /// stops it early if the object is disabled.
        /// </summary>
        IEnumerator ExplosionRoutine()
        {
            isInExplosionRoutine = true;
            explosionCollider.enabled = true;
            yield return new WaitForSeconds(explosionDuration);
            explosionCollider.enabled = false;
            isInExplosionRoutine = false;
        }

        void ExplosionDetection()
        {
            // Only colliders within 0.3 units take part. A collider that has both IHealth and
            // IHittable gets both interactions.
            Collider[] _colliders = Physics.OverlapSphere(transform.position, damageRadius);
            for (int i = 0; i < _colliders.Length; i++)
            {
                // Ammo specific interactions
                IHealth health = _colliders[i].GetComponent<IHealth>();
                Vector3 _forceDir;
                if (health != null)
                {
                    _forceDir = Vector3.Normalize(health.GetPosition() - transform.position);
                    // The push points from the bomb toward the target with magnitude 100. The
                    // achievement check runs only when AdjustHealthLocal returns true, the bomb
                    // has used a wormhole, and the local player with id 0 controls or owns it.
                    if (health.AdjustHealthLocal(damage, token.playerMatchId, token.teamId, _forceDir * explosionForce))
                    {
                        if (wentThroughWormhole)
                        {
                            if (entity.isControllerOrOwner && token.playerLocalId == 0)
                            {
                                StatsTracker.instance.AchHoleIn1Detection();
                            }
                        }
                    }
                }

                // Bullet specific interactions
                IHittable _hittable = _colliders[i].GetComponent<IHittable>();                
                if (_hittable != null)
                {
                    _hittable.HitLocal(token.playerMatchId);
                }
            }
        }

        /// <summary>
        /// Every IForceable within radiusSize gets its own networked timed-force event centred on
        /// the bomb, tagged with forcerId 1 and the thrower's match id.
        /// </summary>
        void ForceDetection()
        {
            Collider[] _colliders = Physics.OverlapSphere(transform.position, radiusSize);
            for (int i = 0; i < _colliders.Length; i++)
            {
                IForceable _forceable = _colliders[i].GetComponent<IForceable>();
                if (_forceable != null)
                {
                    IForceableAddForceTimedEvent _event = IForceableAddForceTimedEvent.Create();
                    _event.entity = _forceable.GetEntity();
                    _event.position = transform.position;
                    _event.forceStrength = vortexForce;
                    _event.duration = 15;
                    _event.radiusSize = radiusSize;
                    _event.reset = true;
                    _event.forcerId = 1;
                    _event.forcerMatchId = token.playerMatchId;
                    _event.jump = false;
                    _event.resetState = true;
                    _event.Send();
                }
            }
        }

        /// <summary>
        /// Clears explodedLocal so a reused bomb can explode again, and makes sure the explosion
        /// collider starts off.
        /// </summary>
        void ExplosionDecommission()
        {
            if (isInExplosionRoutine)
            {
                StopCoroutine(explosionRoutine);
                isInExplosionRoutine = false;
            }

            explodedLocal = false;
            explosionCollider.enabled = false;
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

        /// <summary>
        /// Entry point from wormholes. Remote copies ignore it, and a second entry during a trip is
        /// dropped.
        /// </summary>
        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            if (entity.isOwner == false)
            {
                return;
            }

            if (isInWormholeRoutine == false)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        /// <summary>
        /// Builds a 7-point path. The endpoints are the bomb and the exit, with the entry point as
        /// the second point, all at z = 0. Four intermediate points lie along the line from the
        /// bomb toward the exit and are jittered. Example: bomb at (0,0), enter at (0,0), exit at
        /// (10,0) gives base points at x = 2, 4, 6 and 8, each moved ±2 in x and y and −1 to −5 in
        /// z.
        /// </summary>
        IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;
            wentThroughWormhole = true;

            state.WormholeEnterTrigger();

            // MovementSimulation keeps adding gravity to velocity during the trip, so the saved
            // value is restored afterwards instead.
            Vector3 _preVelocity = velocity;

            Vector3[] _path = new Vector3[7];
            
            float dist = Vector3.Distance(_wormholeEnter, _wormholeExit);

            Vector3 dir = Vector3.Normalize(_wormholeExit - _wormholeEnter);            
            
            _path[0] = transform.position;
            _path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
            _path[2] = transform.position + dir * (dist * 0.2f);
            _path[3] = transform.position + dir * (dist * 0.4f);
            _path[4] = transform.position + dir * (dist * 0.6f);
            _path[5] = transform.position + dir * (dist * 0.8f);
            _path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);

            for (int i = 2; i <= 5; i++)
            {
                float _randomX = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float _randomY = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float _randomZ = UnityEngine.Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);
                _path[i] = _path[i] + new Vector3(_randomX, _randomY, _randomZ);
            }

            physicsController.movementEnabled = false;

            iTween.MoveTo(gameObject, iTween.Hash(
                "name", "wormhole",
                "path", _path,
                "movetopath", true,
                "orienttopath", false,
                "time", wormholeTravelTime,
                "easetype", "easeOutQuad"));
            
            // Waits slightly longer than the 0.7 s tween so the move has finished before the
            // position is snapped.
            yield return new WaitForSeconds(0.75f);

            state.WormholeExitTrigger();

            // Flattens the bomb back onto z = 0 and clears any rotation left by the path before
            // physics resumes.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, 0f); 
            physicsController.movementEnabled = true;
            velocity = _preVelocity;
            isInWormholeRoutine = false;
        }

        /// <summary>
        /// Runs on every peer. It disables collisions, blacks out the mesh, makes the radius
        /// transparent and shows the trail while travelling.
        /// </summary>
        void OnWormholeEnterTrigger()
        {
            boxCollider.enabled = false;
            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);
            bombRenderer.material.SetColor("_Color", Color.black);
            radiusMat.SetColor("_Color", new Color(0f, 0f, 0f, 0f));
            wormholeTrail.enabled = true;
        }

        void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;
            bombRenderer.material.SetColor("_Color", Color.white);
            radiusMat.SetColor("_Color", radiusColor);
            wormholeTrail.enabled = false;
        }

        /// <summary>
        /// Colours and the trail are reset even when no trip is running, and wentThroughWormhole is
        /// cleared so the achievement check starts fresh.
        /// </summary>
        void WormholeDecommission()
        {
            if (isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);
                isInWormholeRoutine = false;
                bombRenderer.material.SetColor("_Color", Color.white);
                radiusMat.SetColor("_Color", radiusColor);
                wormholeTrail.enabled = false;
            }
            bombRenderer.material.SetColor("_Color", Color.white);
            radiusMat.SetColor("_Color", radiusColor);
            wormholeTrail.enabled = false;
            wentThroughWormhole = false;
        }
        #endregion

        #region Deathline
        /// <summary>
        /// Assigns the callback rather than adding it, replacing any previous handler on that
        /// Deathlineable.
        /// </summary>
        void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }
        
        /// <summary>
        /// Only the owner fires the explode trigger, and the state replicates it to the other
        /// peers.
        /// </summary>
        void OnHitDeathline()
        {
            if (entity.isOwner == false)
            {
                return;
            }

            state.ExplodeTrigger();
        }
        #endregion
    }
}
