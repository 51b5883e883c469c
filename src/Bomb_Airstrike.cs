/*
 * Drives a networked airstrike marker bomb that falls under gravity and, on impact, calls in a
 * ring of smaller bombs from above. The owning peer runs the simulation; on a side, floor or
 * ceiling hit it zeroes velocity and raises the replicated impact trigger. Each peer then starts
 * three routines from that trigger: the airstrike delay, the radius pulse and the squash
 * animation. After the delay the owner spawns the bombs and every peer hides the marker. A
 * wormhole path tween and a two-second delayed network destroy at round end complete its life, and
 * OnDisable resets all state so a pooled instance can be reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace balmy
{
    /// <summary>
    /// Each lifecycle hook fans out to per-region helpers, and Awake's cached lookups must exist
    /// before Attached uses them, for example meshRotator in ViewAttached.
    /// </summary>
    public class Bomb_Airstrike : Bolt.EntityEventListener<IBomb_AirstrikeState>, IWormholeable
    {
        /// <summary>
        /// Spawn data cast from the entity's attach token in Attached; it supplies the start
        /// velocity and the owner and team ids copied onto every airstrike bomb.
        /// </summary>
        BombToken token;

        const float repoolTime = 2f;		//time in seconds until object destroyed

        Transform renderTransform;			//cache, player render transform

        PhysicsController physicsController;//cache, player physics controller
        BoxCollider boxCollider;			//cache, box collider
        bool impacted;						//check, has bomb collided

        const float gravity = -40f;			//gravity strength
        const float accelerationGrounded = 0.6f;//acceleration fraction of length from wormhole enter to exit position
        const float accelerationAirborne = 1f;	//acceleration in y-axis
        /// <summary>
        /// Simulated only on the owner, in units per second; it is scaled by fixedDeltaTime before
        /// each physics step.
        /// </summary>
        Vector3 velocity;					//velocity as three-vector
        Vector3 velocitySmoothing;

        [SerializeField] LayerMask stuckLayerMask;	//layer on which bomb impacts and will get stuck

        const float airstrikeDelay = 1.5f;			//time it takes to bomb bombs in airstrike after impact
        const float airstrikeBombBlastRadius = 0.5f;//radius of the explosion of the subsequent bombs in the airstrike
        const int airstrikeBombs = 8;				//number of bombs in the airstrike
        /// <summary>
        /// Used as both the spawn height (y component) and the random spread: with (0, 15) each
        /// bomb spawns between y = 15 and y = 30.
        /// </summary>
        Vector2 offsetRangeY = new Vector2(0, 15);	//range of random positions of individual bombs in the airstrike along y
        const float offsetRangeX = 1.5f;			//range of random positions of individual bombs in the airstrike along x
        Coroutine airstrikeRoutine;					//airstrike routine coroutine
        bool isInAirstrikeRoutine;					//check, is in airstrike routine

        Transform meshRotator;				//cache, mesh transform
        Transform meshScaler;				//cache, mesh transform
        GameObject radiusObject;			//cache, the Bomb_Airstrike radius
        MeshRenderer radiusRenderer;		//cache, the Bomb_Airstrike radius renderer
        TrailRenderer trail;				//trail render for airstrike radius

        [SerializeField] AnimationCurve radiusOpacityAnimationCurve;	//animation curve for progress of radius opacity over its lifetime
        [SerializeField] AnimationCurve radiusAnimationCurve;	//animation curve for progress of radius without over its lifetime
        const float radiusAnimationLength = 0.5f;
        const int radiusAnimationLoops = 3;
        Coroutine radiusAnimationRoutine;	//radius animation routine coroutine
        bool isInRadiusAnimationRoutine;	//check, is in radius animation routine

        [SerializeField] AnimationCurve impactAnimationCurveX;	//animation curve to simulate impact squish
        [SerializeField] AnimationCurve impactAnimationCurveY;	//animation curve to simulate impact squish
        const float impactAnimationLength = 0.5f;
        [SerializeField] Color trailColor;
        Coroutine impactAnimationRoutine;	//impact animation routine coroutine
        bool isInImpactAnimationRoutine;	//check, is in impact animation routine

        [SerializeField] Color trailColorWormhole;
        const float wormholeXYRandomRange = 2;	//x and y offset
        /// <summary>
        /// Z offsets are drawn between -1 and -5, so the jittered wormhole points always move away
        /// from the z = 0 gameplay plane.
        /// </summary>
        Vector2 wormholeZRandomRange = new Vector2(-1, -5);  //random z offsets
        const float wormholeTravelTime = 0.7f;  //wormhole travel time in seconds
        Coroutine wormholeRoutine;          //ball wormhole routine
        bool isInWormholeRoutine;           //check, is in wormhole routine

        Deathlineable deathlineable;
        #region BOMB


        private void Awake()
        {
            BombAwake();
            ViewAwake();
            MovementAwake();
            IDeathlineableAwake();
        }

        private void OnEnable()
        {
            DecommissionOnEnable();
        }

        /// <summary>
        /// Assumes the entity was instantiated with a BombToken; any other token type makes this
        /// cast throw before any of the setup below runs.
        /// </summary>
        public override void Attached()
        {
            token = (BombToken)entity.attachToken;

            BombAttached();
            ViewAttached();
            MovementAttached();
            WormholeAttached();
        }

        private void FixedUpdate()
        {
            ViewFixedUpdate();
            MovementFixedUpdate();
        }

        /// <summary>
        /// The subscription is paired with the removal in OnDisable, so a pooled, inactive instance
        /// never reacts to a round end.
        /// </summary>
        private void DecommissionOnEnable()
        {
            EventManager.RoundEndEvent += OnRoundEnd;

        }

        private void OnDisable()
        {
            EventManager.RoundEndEvent -= OnRoundEnd;

            Decommission();
        }

        /// <summary>
        /// Only the owner may destroy a Bolt entity, so other peers ignore the event and wait for
        /// the replicated destroy.
        /// </summary>
        private void OnRoundEnd()
        {
            if(entity.isOwner)
            {
                Repool();
            }
        }

        private void Repool()
        {
            StartCoroutine(RepoolRoutine());
        }

        /// <summary>
        /// The two-second wait lets the airstrike bombs and effects spawned in this round finish
        /// before the marker is removed from every peer.
        /// </summary>
        private IEnumerator RepoolRoutine()
        {
            yield return new WaitForSeconds(repoolTime);

            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Returns view, movement and wormhole state to their spawn-time defaults so a reused
        /// instance starts clean.
        /// </summary>
        private void Decommission()
        {
            ViewDecommission();
            MovementDecommission();
            ViewDecommission();

            WormholeDecommission();
        }

        private void BombAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }

        /// <summary>
        /// Links the replicated transform to this object, with renderTransform as the transform
        /// that remote peers smoothly interpolate.
        /// </summary>
        private void BombAttached()
        {
            state.SetTransforms(state.transform, transform, renderTransform);
        }
        #endregion


        #region MOVEMENT


        private void MovementAwake()
        {
            physicsController = GetComponent<PhysicsController>();
            boxCollider = GetComponent<BoxCollider>();
        }

        /// <summary>
        /// The callback is registered on every peer, but only the owner takes the token's launch
        /// velocity. A bomb spawned already in contact keeps zero velocity and simply drops.
        /// </summary>
        private void MovementAttached()
        {
            state.OnImpactTrigger = OnImpactTrigger;

            if (entity.isOwner)
            {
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
                StuckCheck();
            }
        }

        /// <summary>
        /// The collision flags come from the previous Simulation call, so an impact is detected one
        /// step after contact. Both checks may fire in the same step, which is harmless because
        /// OnImpactTrigger ignores repeats.
        /// </summary>
        private void MovementSimulation()
        {
            if (physicsController.collisions.left || physicsController.collisions.right)
            {
                // During a wormhole trip collisions neither stop the bomb nor count as an impact,
                // since the collider is off and the path tween moves it.
                if(!isInWormholeRoutine)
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

            // Gravity keeps accumulating even after impact. While resting on a surface the
            // collision check zeroes it again each step, so it never builds up.
            velocity.y += gravity * Time.fixedDeltaTime;

            physicsController.Simulation(velocity * Time.fixedDeltaTime);
        }

        /// <summary>
        /// Raising the trigger through the state replicates the impact, so every peer's
        /// OnImpactTrigger runs and not just the owner's.
        /// </summary>
        private void Impact()
        {
            state.ImpactTrigger();
        }

        /// <summary>
        /// The impacted guard makes the three routines start once per life, even though the owner
        /// raises the trigger on every step that it stays in contact.
        /// </summary>
        private void OnImpactTrigger()
        {
            if (!impacted)
            {
                impacted = true;

                StartAirstrikeRoutine(true);
                StartRadiusAnimationRoutine(true);
                StartImpactAnimationRoutine(true);
            }
        }

        /// <summary>
        /// Runs only after impact. It holds the bomb in place while it overlaps a stuckLayerMask
        /// surface and releases it once that surface is gone.
        /// </summary>
        private void StuckCheck()
        {

            if (impacted)
            {
                // Starting 5 units in front and sweeping 10 units toward -z covers the full depth
                // from z = +5 to z = -5 around the bomb.
                Vector3 boxcastPosition = transform.position + new Vector3(0, 0, 5);
                Vector3 boxcastDirection = new Vector3(0, 0, -1);
                // The collider's full size is passed as the half extents, so the swept box is
                // twice the collider in each axis.
                bool collision = Physics.BoxCast(boxcastPosition, boxCollider.size, boxcastDirection, Quaternion.identity, 10, stuckLayerMask);

                if (collision && physicsController.movementEnabled)
                {
                    physicsController.movementEnabled = false;
                }
                // When released, velocity is zeroed so the bomb falls from rest instead of
                // resuming the speed it had before it stuck.
                if (!collision && !physicsController.movementEnabled)
                {
                    physicsController.movementEnabled = true;
                    velocity = Vector3.zero;
                }

            }
        }

        /// <summary>
        /// Re-enables the collider as well, since a wormhole trip cut short by disabling can leave
        /// it switched off.
        /// </summary>
        private void MovementDecommission()
        {
            impacted = false;
            velocity = Vector3.zero;
            physicsController.movementEnabled = true;
            physicsController.collisions.Reset();
            boxCollider.enabled = true;
        }
        #endregion


        #region AIRSTRIKE


        /// <summary>
        /// Any running airstrike is stopped first so two never overlap; passing false only stops
        /// it.
        /// </summary>
        private void StartAirstrikeRoutine(bool _start)
        {
            if (isInAirstrikeRoutine)
            {
                StopCoroutine(airstrikeRoutine);
                isInAirstrikeRoutine = false;
            }

            if (_start)
            {
                airstrikeRoutine = StartCoroutine(AirstrikeRoutine());
            }
        }

        /// <summary>
        /// Runs on every peer from the impact trigger: all peers play the warning sound and hide
        /// the marker, but only the owner instantiates bombs, because Bolt replicates owned
        /// entities.
        /// </summary>
        private IEnumerator AirstrikeRoutine()
        {
            isInAirstrikeRoutine = true;

            // wait a little before airstrike
            yield return new WaitForSeconds(airstrikeDelay);

            AudioManager.instance.PlaySFX("sfx/Bomb_AirstrikeIncoming", gameObject);

            // if owner, request bombs
            if (entity.isOwner)
            {
                // Example: a bomb at x = 4 spawns each child at x between 2.5 and 5.5 and y
                // between 15 and 30, always on the z = 0 plane.
                Vector3 bombPosition = new Vector3(transform.position.x, offsetRangeY.y, 0);

                for (int i = 0; i < airstrikeBombs; i++)
                {
                    Vector3 offset = new Vector3(UnityEngine.Random.Range(-offsetRangeX, offsetRangeX),
                        UnityEngine.Random.Range(-offsetRangeY.x, offsetRangeY.y), 0);

                    // Each child carries this entity, the thrower's match and team ids, no
                    // velocity, a 0.5 blast radius and contact false, so it falls straight down
                    // from its spawn point.
                    BombToken bombToken = new BombToken();
                    bombToken.entity = entity;
                    bombToken.playerMatchId = token.playerMatchId;
                    bombToken.teamId = token.teamId;
                    bombToken.velocity = Vector3.zero;
                    bombToken.radiusSize = airstrikeBombBlastRadius;
                    bombToken.contact = false;

                    BoltEntity bomb = BoltNetwork.Instantiate(BomsyData.bombPrefabs[10], bombToken, bombPosition + offset, Quaternion.identity);
                }
            }

            // Only the visuals are hidden; the entity itself remains until a round-end repool.
            ViewHide();

            isInAirstrikeRoutine = false;
        }
        #endregion


        #region VIEW


        private void ViewAwake()
        {
            meshRotator = transform.Find("RenderTransform/MeshRotator");
            meshScaler = transform.Find("RenderTransform/MeshRotator/MeshScaler");
            radiusObject = transform.Find("RenderTransform/Radius").gameObject;
            radiusRenderer = radiusObject.GetComponent<MeshRenderer>();
            trail = transform.Find("RenderTransform/Trail").GetComponent<TrailRenderer>();
        }

        /// <summary>
        /// Replicates the mesh rotation that the owner computes in ViewFixedUpdate, so remote peers
        /// see the same orientation.
        /// </summary>
        private void ViewAttached()
        {
            state.SetTransforms(state.bombRotator, meshRotator.transform);
        }

        /// <summary>
        /// Points the mesh along its flight direction while it is airborne and free. Mirroring the
        /// 270° z-spin by horizontal direction keeps the model upright whether it travels left or
        /// right.
        /// </summary>
        private void ViewFixedUpdate()
        {
            if (entity.isOwner && physicsController.movementEnabled && !impacted)
            {
                float side = (velocity.x < 0) ? 1 : -1;

                Quaternion rotationVel = Quaternion.LookRotation(Vector3.Normalize(velocity));
                meshRotator.rotation = Quaternion.Euler(0, 0, 270 * side) * rotationVel;
            }
        }

        private void StartRadiusAnimationRoutine(bool _start)
        {
            if (isInRadiusAnimationRoutine)
            {
                StopCoroutine(radiusAnimationRoutine);
                isInRadiusAnimationRoutine = false;
            }

            if (_start)
            {
                radiusAnimationRoutine = StartCoroutine(RadiusAnimationRoutine());
            }
        }

        /// <summary>
        /// Three 0.5 s pulses span about 1.5 s, matching airstrikeDelay, so the radius keeps
        /// flashing until the bombs are spawned.
        /// </summary>
        private IEnumerator RadiusAnimationRoutine()
        {
            isInRadiusAnimationRoutine = true;

            for (int i = 0; i < radiusAnimationLoops; i++)
            {
                AudioManager.instance.PlaySFX("sfx/Bomb_Airstrike", gameObject);

                float _time = 0;
                float _curveValueOpacity = 0;
                float _curveValue = 1;


                // The curves are keyed by elapsed seconds, so only their 0 to 0.5 span is sampled.
                // Reading material gives this renderer its own material instance, so other bombs'
                // radii are unaffected.
                while (_time < radiusAnimationLength)
                {

                    _curveValueOpacity = radiusOpacityAnimationCurve.Evaluate(_time);
                    _curveValue = radiusAnimationCurve.Evaluate(_time);

                    radiusRenderer.material.SetFloat("_Opacity", _curveValueOpacity);
                    radiusRenderer.material.SetFloat("_Progress", _curveValue);

                    _time += Time.deltaTime;
                    yield return null;
                }
            }

            // The final frame may stop short of the curve's end, so opacity and progress are
            // forced to zero to leave no visible ring.
            radiusRenderer.material.SetFloat("_Opacity", 0);
            radiusRenderer.material.SetFloat("_Progress", 0);

            isInRadiusAnimationRoutine = false;
        }

        private void StartImpactAnimationRoutine(bool _start)
        {
            if (isInImpactAnimationRoutine)
            {
                StopCoroutine(impactAnimationRoutine);
                isInImpactAnimationRoutine = false;
            }

            if (_start)
            {
                impactAnimationRoutine = StartCoroutine(ImpactAnimationRoutine());
            }
        }

        /// <summary>
        /// Squashes the mesh scaler along x and y for half a second to fake an impact, then snaps
        /// back to unit scale, because the last sampled frame need not land on 1.
        /// </summary>
        private IEnumerator ImpactAnimationRoutine()
        {
            isInImpactAnimationRoutine = true;

            float _time = 0;
            while (_time < impactAnimationLength)
            {
                float _curveValueX = impactAnimationCurveX.Evaluate(_time);
                float _curveValueY = impactAnimationCurveY.Evaluate(_time);

                meshScaler.localScale = new Vector3(_curveValueX, _curveValueY, 1);

                _time += Time.deltaTime;
                yield return null;
            }

            meshScaler.localScale = new Vector3(1, 1, 1);
            isInImpactAnimationRoutine = false;
        }

        /// <summary>
        /// Hides the mesh, the radius and the trail locally; ViewDecommission turns them back on
        /// when the instance is reused.
        /// </summary>
        private void ViewHide()
        {
            meshRotator.gameObject.SetActive(false);
            radiusObject.SetActive(false);
            trail.enabled = false;
        }

        /// <summary>
        /// Restores every visual that ViewHide and the two animations change, so a pooled bomb
        /// looks fresh on its next spawn.
        /// </summary>
        private void ViewDecommission()
        {
            meshRotator.gameObject.SetActive(true);
            radiusObject.SetActive(true);
            trail.enabled = true;

            isInRadiusAnimationRoutine = false;
            isInImpactAnimationRoutine = false;
            meshScaler.localScale = new Vector3(1, 1, 1);
            radiusRenderer.material.SetFloat("_Opacity", 0);
            radiusRenderer.material.SetFloat("_Progress", 0);
        }
        #endregion


        #region WORMHOLE


        /// <summary>
        /// Uses += on the trigger events, while the impact callback in MovementAttached is assigned
        /// with =.
        /// </summary>
        private void WormholeAttached()
        {
            state.OnWormholeEnterTrigger += OnWormholeEnterTrigger;
            state.OnWormholeExitTrigger += OnWormholeExitTrigger;
        }

        /// <summary>
        /// Calls made while a trip is already in progress are ignored, so overlapping wormhole
        /// triggers cannot start a second tween.
        /// </summary>
        public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            if(!isInWormholeRoutine)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }

        /// <summary>
        /// Builds a seven-point curved path from the current position through the entry centre to
        /// the exit centre, tweens along it, then returns to normal physics with the speed the bomb
        /// had on entry.
        /// </summary>
        private IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
        {
            isInWormholeRoutine = true;

            state.WormholeEnterTrigger();

            Vector3 storedVelocity = velocity;
            Vector3[] path = new Vector3[7];
            float pathLength = Vector3.Distance(_wormholeEnter, _wormholeExit);
            Vector3 pathDirection = Vector3.Normalize(_wormholeExit - _wormholeEnter);

            // Example: bomb and entry at (0,0) with the exit at (10,0) give points 2 to 5 at 2, 4,
            // 6 and 8 units along the line, measured from the bomb's own position.
            path[0] = transform.position;
            path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0);                               // center enter
            path[2] = transform.position + pathDirection * (pathLength * 0.2f);                         // back up to pre mid
            path[3] = transform.position + pathDirection * (pathLength * 0.4f);                         // back up to pre mid
            path[4] = transform.position + pathDirection * (pathLength * accelerationGrounded);  // middle, up beyond border
            path[5] = transform.position + pathDirection * (pathLength * 0.8f);                         // post mid 
            path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0);                                 // center exit

            // Jitters only the four middle points, by up to ±2 in x and y and pushed back in z, so
            // both wormhole centres stay exact.
            for (int i = 2; i < 2 + 4; i++)
            {
                float x = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float y = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
                float z = UnityEngine.Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);
                path[i] += new Vector3(x, y, z);
            }

            physicsController.movementEnabled = false;

            // Physics movement is switched off beforehand so the physics step does not fight the
            // tween for the transform.
            iTween.MoveTo(gameObject, iTween.Hash("name", "wormhole", "path", path, "movetopath", true, "orienttopath", false, "time", wormholeTravelTime, "easetype", "easeOutQuad"));

            // The exit fires at 75% of the 0.7 s travel, about 0.525 s, so the bomb regains its
            // collider and physics just before it reaches the exit point.
            yield return new WaitForSeconds(wormholeTravelTime * 0.75f);

            state.WormholeExitTrigger();

            // The path dips into negative z, so the bomb is flattened back onto the z = 0 plane
            // and its rotation is cleared before physics resumes.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
            transform.rotation = Quaternion.Euler(0, 0, 0);

            physicsController.movementEnabled = true;

            // Restoring the stored velocity discards any gravity gained during the trip, so the
            // bomb leaves the exit with the speed it had on entry.
            velocity = storedVelocity;

            isInWormholeRoutine = false;
        }

        /// <summary>
        /// The collider is disabled only for the trip, so the bomb cannot collide with or be held
        /// by scenery it passes through on the path.
        /// </summary>
        private void OnWormholeEnterTrigger()
        {
            boxCollider.enabled = false;
            AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);
            trail.material.SetColor("_TintColor", trailColorWormhole);
        }

        private void OnWormholeExitTrigger()
        {
            boxCollider.enabled = true;
            trail.material.SetColor("_TintColor", trailColor);
        }

        /// <summary>
        /// Only the trail tint is restored here; MovementDecommission re-enables the collider and
        /// physics movement.
        /// </summary>
        private void WormholeDecommission()
        {
            if (isInWormholeRoutine)
            {
                StopCoroutine(wormholeRoutine);
                isInWormholeRoutine = false;
                trail.material.SetColor("_TintColor", trailColor);
            }
        }
        #endregion


        #region INTERFACE IDEATHLINEABLE


        /// <summary>
        /// Assigning with = replaces any handler already on this Deathlineable instead of adding to
        /// it.
        /// </summary>
        private void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }

        /// <summary>
        /// Only the owner raises the explode trigger, so a death-line hit produces one replicated
        /// explosion rather than one from each peer.
        /// </summary>
        private void OnHitDeathline()
        {
            if (entity.isOwner)
            {
                state.ExplodeTrigger();
            }
        }
        #endregion
    }
}
