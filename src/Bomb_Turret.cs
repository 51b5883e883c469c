/*
 * Runs a networked turret that is thrown as a bomb, lands, then aims at and lobs small bombs at
 * the nearest enemy-team player until it explodes or the round ends. Awake, Attached and
 * FixedUpdate fan out to per-feature methods (view, movement, explosion, turret, wormhole,
 * deathline). The owner simulates movement and raises Bolt state triggers, and every peer reacts
 * in the registered callbacks. Hide and Decommission share the flags hidden, exploded, hasLanded
 * and the two coroutine guards. Decommission resets them on disable so a pooled instance can be
 * reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    /// <summary>
    /// Each Awake or Attached step only caches components or registers callbacks, so their order
    /// within the block does not matter. Attached must run after Awake because it uses the cached
    /// references.
    /// </summary>
    public class Bomb_Turret : Bolt.EntityEventListener<IBomb_TurretState>, IHittable, IWormholeable
    {
        // Bomb
        private BombToken token;

        // bomb/base
        private const float repoolTime = 2f;
        /// <summary>
        /// Set by Hide. TurretFixedUpdate stops targeting while it is true.
        /// </summary>
        private bool hidden = false;
        // bomb/model
        private Transform renderTransform;
        
        // bomb/view
        private GameObject meshObject;
        private Animator animator;
        private SkinnedMeshRenderer smr;

        // bomb/movement
        private PhysicsController physicsController;
        private BoxCollider boxCollider;
        private const float gravity = -40f;
        /// <summary>
        /// Owner-only velocity in units per second, integrated by MovementSimulation and cleared by
        /// MovementDecommission.
        /// </summary>
        private Vector3 velocity;
        /// <summary>
        /// Set only in OnLandTrigger. Turret aiming waits on it, and it stops Land from raising the
        /// trigger again once the callback has run.
        /// </summary>
        private bool hasLanded = false;

        // bomb/explosion
        private bool exploded = false;
        private CamShakeData camShakeData;

        // turret
        private Transform turretRotator;
        private Transform firePoint;
        private const float turretRotateSpeed = 5f;
        private const float turretFireRate = 1f;
        private const float turretBlastRadius = .5f;
        /// <summary>
        /// Written each physics step by TurretFixedUpdate and read by FireAtTargetRoutine as a
        /// second condition for firing.
        /// </summary>
        private bool targetInRange = false;
        private Coroutine fireAtTargetRoutine;
        /// <summary>
        /// Tells StartFireAtTargetRoutine whether fireAtTargetRoutine holds a running coroutine
        /// that must be stopped.
        /// </summary>
        private bool isInFireAtTargetRoutine = false;
        /// <summary>
        /// Replaced wholesale every aiming step by GetPossibleTargets, not edited in place.
        /// </summary>
        private List<Transform> turretPossibleTargets = new List<Transform>();
        private const float wormholeXYRandomRange = 2f;
        /// <summary>
        /// x and y are passed in that order as the bounds of the z jitter for the wormhole path.
        /// </summary>
        private Vector2 wormholeZRandomRange = new Vector2(-1f, -5f);
        private const float wormholeTravelTime = .7f;
        private TrailRenderer wormholeTrail;
        private Coroutine wormholeRoutine;
        /// <summary>
        /// Keeps EnterWormhole from starting a second routine while one is running, and tells
        /// WormholeDecommission to stop it.
        /// </summary>
        private bool isInWormholeRoutine = false;

        // Deathlineable
        private Deathlineable deathlineable;


        /* BOMB ------------------------------------------------------------------------------------------------------------------------------------ */

        private void Awake()
        {
            // Unity runs Awake before OnEnable, so these references exist before
            // DecommissionOnEnable or any later callback uses them.
            BombAwake();
            ViewAwake();
            MovementAwake();
            ExplosionAwake();
            TurretAwake();
            WormholeAwake();
            IDeathlineableAwake();
        }

        private void OnEnable()
        {
            // The subscription here is paired with the unsubscription in OnDisable, so a repooled
            // instance never holds two RoundEnd handlers.
            DecommissionOnEnable();
        }

        public override void Attached()
        {
            // The attach token carries team, velocity, contact and radius. The cast throws if the
            // entity was spawned without a BombToken.
            token = (BombToken)entity.attachToken;

            BombAttached();
            ViewAttached();
            MovementAttached();
            ExplosionAttached();
            WormholeAttached();
        }

        private void FixedUpdate()
        {
            // Movement runs before turret aiming, so aiming uses this step's position.
            MovementFixedUpdate();
            TurretFixedUpdate();
        }


        /* BASE ------------------------------------------------------------------------------------------------------------------------------------ */

        private void DecommissionOnEnable()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        private void OnDisable()
        {
            EventManager.RoundEndEvent -= OnRoundEnd;

            // Decommission runs on every disable, not only at round end, so each reuse starts from
            // landed=false, zero velocity and stopped coroutines.
            Decommission();
        }

        private void OnRoundEnd()
        {
            // Hiding runs on every peer. Only the owner may destroy the Bolt entity, so only it
            // schedules the repool.
            Hide();

            if (entity.isOwner)
            {
                Repool();
            }
        }

        private void Repool()
        {
            StartCoroutine(RepoolRoutine());
        }

        private IEnumerator RepoolRoutine()
        {
            // The 2-second wait leaves time for the explosion visuals and sound before the entity
            // is destroyed.
            yield return new WaitForSeconds(repoolTime);
            BoltNetwork.Destroy(gameObject);
        }

        private void Hide()
        {
            hidden = true;

            ViewHide();
            // TurretHide stops the firing coroutine, so a hidden turret cannot keep spawning bombs
            // during the repool delay.
            TurretHide();
        }

        private void Decommission()
        {
            ViewDecommission();
            MovementDecommission();
            TurretDecommission();
            WormholeDecommission();

            // Clearing hidden and exploded here lets a reused instance aim and explode again.
            hidden = false;
            exploded = false;
        }


        /* BOMB MODEL(S) --------------------------------------------------------------------------------------------------------------------- */

        private void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }

        private void BombAttached()
        {
            // Hands Bolt the root transform and the render child, so the network state drives this
            // object's position and the visual child.
            state.SetTransforms(state.transform, transform, renderTransform);
        }


        /* VIEW ------------------------------------------------------------------------------------------------------------------------------------ */

        private void ViewAwake()
        {
            meshObject = transform.Find("RenderTransform/mesh_turret").gameObject;
            animator = GetComponent<Animator>();
            smr = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        private void ViewAttached()
        {
            Color c = BomsyData.teamData[token.teamId].teamColor;
            // Tints the outline on material slot 1 with the team colour, which assumes the mesh
            // has at least two materials.
            smr.materials[1].SetColor("_OutlineColor", c);
        }

        private void LandView()
        {
            AudioManager.instance.PlaySFX("sfx/ItemTurret_Deploy", gameObject);

            animator.SetTrigger("Land");

            // Turns off the Animator 0.217 s after the Land trigger so it stops writing to the
            // rig; ViewDecommission turns it back on.
            StartCoroutine(DisableAnimatorRoutine());
        }

        private IEnumerator DisableAnimatorRoutine()
        {
            yield return new WaitForSeconds(.217f);
            animator.enabled = false;
        }

        private void ExplosionView()
        {
            AudioManager.instance.PlaySFX("sfx/BombExplosion", gameObject);

            GameObject explodeObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual", transform.position, Quaternion.identity);

            // The explosion visual and shockwave are both sized from token.radiusSize. Only the
            // shockwave is pushed 0.05 along z from the bomb position.
            explodeObject.GetComponent<Bomb_ExplodeVisual>().Init(token.radiusSize, new Color(1f, .6f, 0f, 1f));

            GameObject shockwaveObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3(0f, 0f, .05f), Quaternion.identity);

            shockwaveObject.GetComponent<Shockwave>().Init(token.radiusSize, .08f, .5f, true, Color.white);

            // Sends the camera shake values built in ExplosionAwake to the explosion listeners.
            EventManager.ExplosionEvent.Invoke(camShakeData);
        }

        private void ViewHide()
        {
            meshObject.SetActive(false);
        }

        private void ViewDecommission()
        {
            meshObject.SetActive(true);
            animator.enabled = true;
        }


        /* MOVEMENT -------------------------------------------------------------------------------------------------------------------------- */

        private void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
            boxCollider = GetComponent<BoxCollider>();
        }

        private void MovementAttached()
        {
            state.OnLandTrigger = OnLandTrigger;

            if (entity.isOwner)
            {
                // A contact token explodes at once in ExplosionAttached. Only a thrown token takes
                // its launch velocity here.
                if (!token.contact)
                {
                    velocity = token.velocity;
                }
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
            // horizontal hit
            if (physicsController.collisions.left || physicsController.collisions.right || physicsController.collisions.above)
            {
                velocity.x = 0f;
            }

            // below hit
            if (physicsController.collisions.below)
            {
                velocity.x = 0f;

                // Land is called on every grounded step. The hasLanded guard inside it keeps the
                // trigger from being raised once the callback has run.
                Land();
            }

            // Gravity of -40 u/s² adds -0.8 to velocity.y per step at a 0.02 s fixed step.
            velocity.y += gravity * Time.fixedDeltaTime;

            // The displacement for this step, velocity times the step length, is what the
            // controller moves by.
            physicsController.Simulation(velocity * Time.fixedDeltaTime);

            // above and below hits
            if (physicsController.collisions.above || physicsController.collisions.below)
            {
                // Zeroing y after a floor or ceiling hit stops gravity from building up speed
                // while the bomb rests on the ground.
                velocity.y = 0f;
            }
        }

        private void Land()
        {
            if (!hasLanded)
            {
                // Raises the Bolt Land trigger. Its callback OnLandTrigger, registered in
                // MovementAttached, does the landing work.
                state.LandTrigger();
            }
        }

        private void OnLandTrigger()
        {
            hasLanded = true;

            LandView();

            if (entity.isOwner)
            {
                // Only the owner fires. Passing true stops any earlier firing loop before starting
                // a new one.
                StartFireAtTargetRoutine(true);
            }
        }

        private void MovementDecommission()
        {
            hasLanded = false;
            velocity = Vector3.zero;
            physicsController.movementEnabled = true;
            physicsController.collisions.Reset();
            // Also restores the collider that OnWormholeEnterTrigger may have disabled, because
            // WormholeDecommission does not.
            boxCollider.enabled = true;
        }


        /* EXPLOSION ---------------------------------------------------------------------------------------------------------------------- */

        private void ExplosionAwake()
        {
            camShakeData.strength = .1f;
            camShakeData.decreaseFactor = 0f;
            camShakeData.points = 3;
            camShakeData.duration = .25f;
            
        }

        private void ExplosionAttached()
        {
            state.OnExplodeTrigger = OnExplodeTrigger;

            if (entity.isOwner)
            {
                if (token.contact)
                {
                    // A contact token, such as a bomb placed directly on something, explodes as
                    // soon as it attaches.
                    state.ExplodeTrigger();
                }
            }
        }
        private void OnExplodeTrigger()
        {
            exploded = true;

            ExplosionView();
            Hide();

            if (entity.isOwner)
            {
                Repool();
            }
        }


        /* TURRET ------------------------------------------------------------------------------------------------------------------------ */

        private void TurretAwake()
        {
            turretRotator = transform.Find("RenderTransform/mesh_turret/Turret_Rig/Root/Rotator");
            firePoint = transform.Find("RenderTransform/mesh_turret/Turret_Rig/Root/Rotator/FirePoint");
        }

        private void TurretFixedUpdate()
        {
            if (hasLanded && !hidden)
            {
                GetPossibleTargets();

                if (turretPossibleTargets.Count > 0)
                {
                    Vector3 closestTargetPosition = GetClosestTargetPosition();
                    Vector3 direction = Vector3.Normalize(closestTargetPosition - turretRotator.position);
                    float rotationSpeed = turretRotateSpeed * Time.fixedDeltaTime;
                    float sign = direction.x < 0 ? 1f : -1f;
                    Quaternion newDir = turretRotator.rotation;


                    // closestTargetPosition is already lifted 1 unit above the target. With the
                    // turret at y=0, a target transform at y=-1.3 gives -0.3+0.4 ≥ 0, so it is in
                    // range. At y=-1.5 it gives -0.1, so it is out of range and the turret keeps
                    // its current heading.
                    if (closestTargetPosition.y + 0.4f >= transform.position.y)
                    {
                        targetInRange = true;
                        Quaternion lookRotation = Quaternion.LookRotation(direction);
                        // Rotates the 3D look rotation a quarter turn about z. The sign is flipped
                        // by whether the target lies left or right of the rotator.
                        newDir = Quaternion.Euler(0, 0, 90 * sign) * lookRotation; //Because we're playing in 2D
                    }
                    else
                    {
                        targetInRange = false;
                    }

                    // The Slerp factor is 5·fixedDeltaTime, 0.1 at a 0.02 s step, so the rotator
                    // closes about a tenth of the remaining angle each step rather than snapping.
                    turretRotator.rotation = Quaternion.Slerp(turretRotator.rotation, newDir, rotationSpeed); //slerp is a mathematical rotation
                }
                else
                {
                    targetInRange = false;
                }
            }
        }

        private void StartFireAtTargetRoutine(bool _start)
        {
            // Stops the running loop before starting another, so at most one firing loop runs.
            // Calling with false only stops it.
            if (isInFireAtTargetRoutine)
            {
                StopCoroutine(fireAtTargetRoutine);
                isInFireAtTargetRoutine = false;
            }

            if (_start)
            {
                fireAtTargetRoutine = StartCoroutine(FireAtTargetRoutine());
            }
        }

        private IEnumerator FireAtTargetRoutine()
        {
            isInFireAtTargetRoutine = true;

            // One shot at most per turretFireRate (1 s). The loop restarts itself at the end
            // rather than looping inside one coroutine.
            yield return new WaitForSeconds(turretFireRate);

            if (turretPossibleTargets.Count > 0)
            {
                // 41.25 is the fixed launch speed. GetLaunchForce returns zero when no angle at
                // that speed reaches the target, and the zero vector then skips the shot.
                GetLaunchForce(firePoint.position, GetClosestTargetPosition(), 41.25f, out Vector3 calculatedLaunchForce);

                if (calculatedLaunchForce != Vector3.zero && targetInRange)
                {
                    // The child bomb copies ownership and team from this turret's token.
                    // contact=false makes it use the velocity, and it gets the small 0.5 blast
                    // radius.
                    var _token = new BombToken();
                    _token.entity = entity;
                    _token.playerLocalId = token.playerLocalId;
                    _token.playerMatchId = token.playerMatchId;
                    _token.teamId = token.teamId;
                    _token.velocity = calculatedLaunchForce;
                    _token.radiusSize = turretBlastRadius;
                    _token.contact = false;
                    _token.turretBomb = true;

                    BoltNetwork.Instantiate(BomsyData.bombPrefabs[0], _token, firePoint.position, Quaternion.identity);

                    // Fire particle effects
                    var angle = ExtensionMethods.AngleBetweenVector2(firePoint.position, GetClosestTargetPosition());

                    Quaternion rotation = Quaternion.Euler(0, 0, angle);

                    // Sent as a Bolt entity event, so each receiving peer spawns the muzzle flash
                    // in OnEvent.
                    SpawnParticleEntityEvent ev = SpawnParticleEntityEvent.Create(entity);
                    ev.particleId = "prefabs/2dfx/2dfx_CannonFire01";
                    ev.position = firePoint.position;
                    ev.rotation = rotation;
                    ev.Send();
                }
            }

            // Starts the next cycle and stores its handle, so StartFireAtTargetRoutine(false)
            // stops the current iteration rather than a finished one.
            fireAtTargetRoutine = StartCoroutine(FireAtTargetRoutine());
        }

        private void GetPossibleTargets()
        {
            // Collects every Player-tagged object with an IPlayer component on another team.
            // Objects with no IPlayer are skipped, and an empty list means nothing to aim at.
            var player = GameObject.FindGameObjectsWithTag("Player");
            List<Transform> _possibleTargets = new List<Transform>();
            for (int x = 0; x < player.Length; x++)
            {
                var _player = player[x].GetComponent<IPlayer>();
                if (_player != null)
                {
                    if (_player.GetTeamId() != token.teamId)
                    {
                        _possibleTargets.Add(player[x].transform);
                    }
                }
            }
            turretPossibleTargets = _possibleTargets;
        }

        private Vector3 GetClosestTargetPosition()
        {
            // Callers must check that the list is non-empty, because index 0 is returned by
            // default.
            float[] distance = new float[turretPossibleTargets.Count];

            for (int i = 0; i < turretPossibleTargets.Count; ++i)
            {
                distance[i] = Vector3.Distance(this.transform.position, turretPossibleTargets[i].transform.position);
            }

            int closestTarget = 0;

            if (distance != null)
            {
                // With distances [5, 3, 4] the scan leaves closestTarget=1. With a single target
                // the loop is skipped and 0 is used.
                if (distance.Length > 1)
                {
                    float fLowest = distance[0];
                    for (int i = 0; i < distance.Length; ++i)
                    {
                        if (distance[i] < fLowest)
                        {
                            fLowest = distance[i];
                            closestTarget = i;
                        }
                    }
                }
            }
            // Aims 1 unit above the target's transform position.
            return turretPossibleTargets[closestTarget].position + new Vector3(0f, 1f, 0f);
        }

        private void GetLaunchForce(Vector3 _startPosition, Vector3 _targetPosition, float _chargeForce, out Vector3 _force) // _chargeForce = 41.25f
        {
            float angle = 0;
            float force = _chargeForce;
            float gravity = Bomb_Turret.gravity;
            float angleInDegrees;
            Quaternion r;
            float xDistance, yDistance;

            bool directionRight = _targetPosition.x > _startPosition.x;

            xDistance = _startPosition.x - _targetPosition.x;
            // The start point is raised 1 and the target 0.45, and yDistance is their difference.
            yDistance = _startPosition.y + 1 - (_targetPosition.y + 0.45f);

            float yRotation = directionRight ? 0f : 180f;


            // Discriminant of the fixed-speed projectile angle equation v⁴ − g(g·x² + 2·y·v²).
            // With v=41.25, g=-40, x=10, y=0 it is about 2,895,315 − 160,000 > 0, so two launch
            // angles exist.
            float insideTooSqrt = Mathf.Pow(force, 4) - gravity * (gravity * Mathf.Pow(xDistance, 2) + 2f * yDistance * Mathf.Pow(force, 2));

            Vector3 vectorOfForce;

            if (insideTooSqrt >= 0)
            {
                float angle1 = Mathf.Atan((Mathf.Pow(force, 2) - Mathf.Sqrt(insideTooSqrt)) / (gravity * xDistance));
                float angle2 = Mathf.Atan((Mathf.Pow(force, 2) + Mathf.Sqrt(insideTooSqrt)) / (gravity * xDistance));
                // Picks the smaller of the two arctangent results when shooting right and the
                // larger when shooting left. The sign flip on the next line and the 180° y
                // rotation mirror the left case.
                if (directionRight) { angle = angle1 <= angle2 ? angle1 : angle2; } else { angle = angle2 <= angle1 ? angle1 : angle2; }

                angleInDegrees = directionRight ? (angle * Mathf.Rad2Deg) : -(angle * Mathf.Rad2Deg);
                r = Quaternion.Euler(0, yRotation, angleInDegrees);
                // A temporary object rotated by r supplies its transform.right as the unit launch
                // direction. It is scaled by the speed and then destroyed.
                GameObject dummyObj = new GameObject();
                dummyObj.transform.rotation = r;
                vectorOfForce = dummyObj.transform.right;
                _force = vectorOfForce * force;
                Destroy(dummyObj);
            }
            else
            {
                // A negative discriminant means the target is out of reach at this speed, so a
                // zero force is returned.
                vectorOfForce = Vector3.zero;
                _force = Vector3.zero;
            }
        }

        private void TurretHide()
        {
            // Hiding the turret does the same as decommissioning it: stop firing, clear range and
            // targets.
            TurretDecommission();
        }

        private void TurretDecommission()
        {
            StartFireAtTargetRoutine(false);
            targetInRange = false;
            turretPossibleTargets = new List<Transform>();
        }


        /* IHITTABLE ---------------------------------------------------------------------------------------------------------------------- */

        public void HitLocal(int _causerId)
        {
            // Only the owner may raise the explode trigger, and the exploded flag blocks repeated
            // hits.
            if (entity.isOwner && !exploded)
            {
                state.ExplodeTrigger();
            }
        }

        public void HitGlobal()
        {
        }


        /* WORMHOLEABLE -------------------------------------------------------------------------------------------------------------- */

        private void WormholeAwake()
        {
            wormholeTrail = transform.Find("RenderTransform/WormholeTrail").GetComponent<TrailRenderer>();
        }

        private void WormholeAttached()
        {
            state.OnWormholeEnterTrigger = OnWormholeEnterTrigger;
            state.OnWormholeExitTrigger = OnWormholeExitTrigger;
        }

        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            if (entity.isOwner && !isInWormholeRoutine)
            {
                // Enter the wormhole
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        private IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;

            // Raised before the move so every peer disables the collider and shows the trail while
            // the object is tweened.
            state.WormholeEnterTrigger();

            // Saved so the bomb leaves the exit with its entry velocity, discarding any gravity
            // added while it was moving along the path.
            Vector3 storedVelocity = velocity;

            // The path has 7 points: the current position, the entry point at z=0, four points at
            // 20–80% of the enter→exit distance measured from the current position, and the exit
            // at z=0.
            Vector3[] path = new Vector3[7];
            float distanceToEnd = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 direction = Vector3.Normalize(_wormholeExit - _wormholeEnter);
            path[0] = transform.position;
            path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
            path[2] = transform.position + direction * (distanceToEnd * .2f);
            path[3] = transform.position + direction * (distanceToEnd * .4f);
            path[4] = transform.position + direction * (distanceToEnd * .6f);
            path[5] = transform.position + direction * (distanceToEnd * .8f);
            path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);

            // Only the four middle points are jittered, ±2 in x and y plus a z offset from
            // wormholeZRandomRange, so both ends stay exact.
            for (int i = 2; i <= 5; ++i)
            {
                float randomX = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float randomY = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float randomZ = UnityEngine.Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);
                path[i] += new Vector3(randomX, randomY, randomZ);
            }

            // Turns off the physics controller's movement so it does not fight the tween.
            physicsController.movementEnabled = false;

            iTween.MoveTo(gameObject,
                iTween.Hash(
                    "name", "wormhole",
                    "path", path,
                    "movetopath", true,
                    "orienttopath", false,
                    "time", wormholeTravelTime,
                    "easetype", "easeOutQuad"));

            // Waits 0.75 s, slightly longer than the 0.7 s tween, so the move finishes before the
            // exit trigger and the z reset.
            yield return new WaitForSeconds(.75f);

            state.WormholeExitTrigger();

            // Flattens back to z=0 and clears any rotation left from the path before physics
            // resumes.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            physicsController.movementEnabled = true;
            velocity = storedVelocity;

            isInWormholeRoutine = false;
        }

        private void OnWormholeEnterTrigger()
        {
            boxCollider.enabled = false;

            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);
            Debug.Log("OnWormholeEnterTrigger");

            wormholeTrail.enabled = true;

            // Material slot 0 is tinted black while in transit. The exit trigger and
            // WormholeDecommission restore white.
            smr.materials[0].SetColor("_Color", Color.black);
        }

        private void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;

            wormholeTrail.enabled = false;

            smr.materials[0].SetColor("_Color", Color.white);
        }

        private void WormholeDecommission()
        {
            // Stops an unfinished wormhole routine so it cannot later re-enable movement or
            // restore velocity on a reused instance.
            if (isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);
                isInWormholeRoutine = false;
            }

            wormholeTrail.enabled = false;
            
            smr.materials[0].SetColor("_Color", Color.white);
        }


        /* IDEATHLINEABLE -----------------------------------------------------------------------------------------------------------*/

        private void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            // Registers for deathline hits once in Awake. The handler ignores non-owners and bombs
            // that have already exploded.
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }

        private void OnHitDeathline()
        {
            if (entity.isOwner && !exploded)
            {
                state.ExplodeTrigger();
            }
        }


        /* BOLT EVENTS ----------------------------------------------------------------------------------------------------------------*/

        public override void OnEvent(SpawnParticleEntityEvent evnt)
        {
            // Runs on each peer that receives the event, and pulls the named effect from the local
            // pool at the sent position and rotation.
            ObjectPooler.GetFromPool(evnt.particleId, evnt.position, evnt.rotation);
        }

        public override void OnEvent(PlaySFXEntityEvent evnt)
        {
            Debug.Log("PlaySFXEntityEvent");
            // The event's start flag chooses between playing and stopping the named sound on this
            // object.
            if (evnt.start)
            {
                AudioManager.instance.PlaySFX(evnt.sfxId, gameObject);
            }
            else
            {
                AudioManager.instance.StopSFX(evnt.sfxId, gameObject);
            }
        }
    }
}
