/*
 * Runs the rope swing state of a networked player. A jump press casts a sphere up and forward. On
 * a hit, the player is carried around the hit point for a number of ticks set by the rope length,
 * then launched upward with reduced gravity before switching to Airborne. Detection requests the
 * Swing state, and StateEnter, Simulation and StateExit hold its enter, per-tick and exit work.
 * Position comes from a separate anchor transform with a child handle: rotating the anchor carries
 * the handle along an arc, and the player is moved onto the handle. A LineRenderer draws the rope
 * through three coroutines (draw, cut-wait and retract) that stop one another through their Start
 * methods and running flags, with swingRatio telling the cut-wait when to let go.
 */
using Bolt;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    public class GamePlayer_Swing : EntityEventListener<IGamePlayerState>
    {
        GamePlayer gamePlayer;

        //////////////////////////////////////////////////
        /// DETECTION
        //////////////////////////////////////////////////
        [SerializeField] LayerMask swingDetectionLayerMask;
        /// <summary>
        /// Point above the player's feet, used to measure rope length and to aim a missed rope.
        /// </summary>
        Vector3 swingCalculationOffset = new Vector3(0f, 1.15f, 0f);
        Vector3 swingDetectionOffset = new Vector3(0f, 0.5f, 0f);
        const float swingDetectionRadius = 0.5f;
        /// <summary>
        /// Reach of the upward sphere cast.
        /// </summary>
        const float swingDetectionDistanceMax = 2.9f;

        Transform swingTransform;
        LineRenderer swingRenderer;
        /// <summary>
        /// Anchor and handle are scene objects created in Awake. The handle is a child of the
        /// anchor, so rotating the anchor swings the handle around the hit point.
        /// </summary>
        [NonSerialized] public Transform swingAnchor;
        [NonSerialized] public Transform swingHandle;

        //////////////////////////////////////////////////
        /// MOVEMENT
        //////////////////////////////////////////////////
        const int swingMovementDurationMax = 15;
        /// <summary>
        /// Rope length at or above which the swing lasts the full 15 ticks.
        /// </summary>
        const float swingMovementDistanceMax = 2.25f;
        /// <summary>
        /// True swings toward positive x; it is copied from directionFacing on enter.
        /// </summary>
        [NonSerialized] public bool swingDirection;
        [NonSerialized] public int swingMovementTimer;
        [NonSerialized] public int swingMovementDuration;

        //////////////////////////////////////////////////
        /// L RELEASE
        //////////////////////////////////////////////////
        [SerializeField] AnimationCurve swingEndCurve;
        /// <summary>
        /// Launch velocity applied when the arc ends; it is purely vertical.
        /// </summary>
        Vector2 swingJumpVelocity = new Vector2(0f, 7.5f);
        /// <summary>
        /// Ticks spent in the launch before switching to Airborne.
        /// </summary>
        const int swingJumpDuration = 24;
        /// <summary>
        /// Makes the swingJump trigger fire once per swing, whether at 80 percent of the arc or at
        /// an early break.
        /// </summary>
        bool swingJumpedAnimation = false;
        [NonSerialized] public int swingJumpTimer;
        [NonSerialized] public bool swingJumped = false;

        //////////////////////////////////////////////////
        /// VFX
        //////////////////////////////////////////////////
        Vector3[] ropePositions = new Vector3[2];
        /// <summary>
        /// Rope end to draw toward. SwingDrawLine sets it, and the draw and retract routines read
        /// it every frame.
        /// </summary>
        Vector3 cachedHitPosition = Vector3.zero;

        Coroutine swingDrawLineRoutine;
        /// <summary>
        /// Each coroutine handle has a flag saying whether it is still running, so its Start method
        /// knows to stop it first.
        /// </summary>
        bool isInSwingDrawLineRoutine = false;

        Coroutine cutRopeRoutine;
        bool isInCutRopeRoutine = false;

        Coroutine swingEndDrawLineRoutine;
        bool isInSwingEndDrawLineRoutine = false;

        void Awake()
        {
            gamePlayer = GetComponent<GamePlayer>();

            // Fixed path into the character rig; the rope starts at this head-level transform.
            swingTransform = transform.Find("RenderTransform/RotationTransform/ScaleTransform/mesh_body/Racer/global-control/hips_main/hips/spine/chest/head/SwingTransform");
            swingRenderer = transform.Find("RenderTransform/SwingLineRenderer").GetComponent<LineRenderer>();

            // Created without a parent, so the anchor stays put while the player moves.
            swingAnchor = new GameObject().transform;
            swingHandle = new GameObject().transform;
            swingHandle.SetParent(swingAnchor, true);
        }

        void OnDestroy()
        {
            // Destroying the anchor also removes its child handle.
            if (swingAnchor != null)
            {
                Destroy(swingAnchor.gameObject);
            }
        }

        public override void Attached()
        {
            // The swing trigger fired in StateEnter reaches OnSwing for sound and trail.
            state.Onswing += OnSwing;

            // The rope is tinted with the team colour looked up by the player's team id.
            Color teamColor = BomsyData.teamData[gamePlayer.token.teamId].teamColor;

            swingRenderer.startColor = teamColor;
            swingRenderer.endColor = teamColor;
        }

        public void Detection()
        {
            // Only a fresh jump press starts a swing, and not while touching a wall side or
            // diagonal.
            if (gamePlayer.input.ctrlJumpButtonDown)
            {
                if (!SwingDetectionCollisionCheck())
                {
                    Vector3 swingDetectionRaycastOrigin = transform.position + swingDetectionOffset;
                    // Aims up, leaning half a unit toward the facing side.
                    Vector3 swingDetectionRaycastDirection = new Vector3(gamePlayer.state.directionFacing ? 0.5f : -0.5f, 1f, 0f);
                    bool swingHit = Physics.SphereCast(swingDetectionRaycastOrigin, swingDetectionRadius, swingDetectionRaycastDirection, out RaycastHit swingDetectionRaycastHit, swingDetectionDistanceMax, swingDetectionLayerMask);

                    Debug.DrawRay(swingDetectionRaycastOrigin, swingDetectionRaycastDirection * swingDetectionDistanceMax, Color.red, 10f);

                    if (swingHit)
                    {
                        // The anchor is flattened to z = 0, keeping the swing in the play plane.
                        swingAnchor.position = new Vector3(swingDetectionRaycastHit.point.x, swingDetectionRaycastHit.point.y, 0f);
                        swingAnchor.rotation = Quaternion.identity;
                         
                        swingHandle.position = transform.position;
                        swingHandle.rotation = Quaternion.identity;

                        // For example, a distance of 1.5 gives a ratio of 1.5 / 2.25 = 0.67 and a
                        // duration of (int)(0.67 * 15) = 10 ticks. Anything from 2.25 up gives 15.
                        float swingDistance = Vector3.Distance(swingAnchor.position, transform.position + swingCalculationOffset);
                        float swingMovementDistanceRatio = Mathf.Clamp(swingDistance / swingMovementDistanceMax, 0f, 1f);
                        swingMovementDuration = Mathf.Clamp((int)(swingMovementDistanceRatio * swingMovementDurationMax), 0, swingMovementDurationMax);

                        gamePlayer.StateManager(PlayerState.Swing);
                    }

                    // On a hit, the rope end is the anchor. On a miss, it is the offset point plus
                    // (±0.5, 1) times 2.25, so a failed rope still shows reaching out.
                    Vector3 hitPosition = swingAnchor.position;
                    if (!swingHit)
                    {
                        Vector3 cachedSwingDetectionRayDirection = new Vector3(gamePlayer.state.directionFacing ? 0.5f : -0.5f, 1f, 0f) * swingMovementDistanceMax;
                        hitPosition = transform.position + swingCalculationOffset + cachedSwingDetectionRayDirection;
                    }
                    // The owner sends the draw-line entity event, whose handler calls
                    // SwingDrawLine. Other peers draw straight away with their own cast result.
                    if (entity.isOwner)
                    {
                        GamePlayerSwingDrawLineEvent drawLineRequest = GamePlayerSwingDrawLineEvent.Create(entity);
                        drawLineRequest.hit = swingHit;
                        drawLineRequest.hitPosition = hitPosition;
                        drawLineRequest.Send();
                    }
                    else
                    {
                        SwingDrawLine(swingHit, hitPosition);
                    }
                }
            }
        }

        bool SwingDetectionCollisionCheck()
        {
            // Touching any side or diagonal blocks a swing start; directly above and below do not.
            return
                gamePlayer.physicsController.collisions.left ||
                gamePlayer.physicsController.collisions.right ||
                gamePlayer.physicsController.collisions.dLeft ||
                gamePlayer.physicsController.collisions.dRight ||
                gamePlayer.physicsController.collisions.dAboveLeft ||
                gamePlayer.physicsController.collisions.dAboveRight ||
                gamePlayer.physicsController.collisions.dBelowLeft ||
                gamePlayer.physicsController.collisions.dBelowRight;
        }

        public void StateEnter()
        {
            // Turns off the physics controller's own movement, so the player can be placed on the
            // arc directly.
            gamePlayer.physicsController.movementEnabled = false;

            swingDirection = gamePlayer.state.directionFacing;
            swingMovementTimer = 0;

            swingJumpTimer = 0;
            swingJumped = false;
            swingJumpedAnimation = false;

            gamePlayer.state.swing();
        }

        public void StateExit()
        {
            gamePlayer.physicsController.movementEnabled = true;
            // Undoes the gravity change made during the launch.
            gamePlayer.motor.gravityResult = gamePlayer.motor.gravityDefault;
        }

        public void Simulation()
        {
            // Order matters: the player is moved, then rotated, then transitions are checked and
            // may leave the state in the same tick.
            SwingSimulation();
            RotationSimulation();
            TransitionDetection();
        }

        void RotationSimulation()
        {
            gamePlayer.CalculateRotation(GamePlayerRotationMode.Default);
        }

        void TransitionDetection()
        {
            gamePlayer.motor.DetectIdleRun();
            gamePlayer.roll.Detection();
            gamePlayer.aim.DetectAim();
            gamePlayer.aim.DetectHoldingAim();
            gamePlayer.stompable.DetectStompable();
        }

        void SwingSimulation()
        {
            if (!swingJumped)
            {
                SwingMovementSimulation();
            }
            else
            {
                SwingJumpSimulation();
            }
        }

        void SwingMovementSimulation()
        {
            // With a 10-tick duration, timer 5 gives 0.5. The clamp holds the ratio at 1 once the
            // timer reaches the duration.
            float timerRatio = Mathf.Clamp((float)swingMovementTimer / (float)swingMovementDuration, 0f, 1f);

            // Written to the networked state for animation. CutRopeRoutine also reads it to decide
            // when the rope lets go.
            gamePlayer.state.swingRatio = timerRatio;

            // The launch animation starts at 80 percent of the arc, ahead of the actual launch.
            if (!swingJumpedAnimation && timerRatio >= 0.8f)
            {
                swingJumpedAnimation = true;
                gamePlayer.state.swingJump();
            }

            // Any collision, including above and below, ends the arc early.
            if (SwingBreakCollisionCheck() || swingMovementTimer >= swingMovementDuration)
            {
                SwingJump();
            }
            else
            {
                // The arc runs from 0 to 65 degrees about z, signed by swingDirection; a ratio of
                // 0.5 gives 32.5 degrees. Positive z turns counter-clockwise, so a handle hanging
                // below the anchor moves toward positive x.
                float angle = Mathf.Lerp(0f, swingDirection ? 65f : -65f, timerRatio);

                swingAnchor.rotation = Quaternion.Euler(0f, 0f, angle);

                Debug.DrawLine(swingAnchor.position, swingHandle.position, Color.red);

                // The player is placed on the handle rather than given velocity, which is why
                // movement was disabled on enter.
                transform.position = swingHandle.position;

                // Forces movement and facing toward the swing side, so rotation follows the arc.
                gamePlayer.input.resultInputMovement = new Vector2(swingDirection ? 1f : -1f, 0f);
                gamePlayer.input.resultInputRotation = new Vector2(swingDirection ? 1f : -1f, 0f);

                swingMovementTimer++;
            }
        }

        void SwingJump()
        {
            // Switches SwingSimulation to the launch branch from the next tick.
            swingJumped = true;

            if (!swingJumpedAnimation)
            {
                swingJumpedAnimation = true;
                gamePlayer.state.swingJump();

                // A ratio of 1 keeps CutRopeRoutine waiting, so the rope is then retracted by the
                // draw routine's timeout instead.
                gamePlayer.state.swingRatio = 1f;
            }

            // Hands movement back to physics so the launch velocity takes effect.
            gamePlayer.physicsController.movementEnabled = true;

            gamePlayer.motor.velocity = swingJumpVelocity;
        }

        void SwingJumpSimulation()
        {
            if (swingJumpTimer >= swingJumpDuration)
            {
                // After 24 launch ticks the player becomes airborne, and StateExit restores
                // gravity.
                gamePlayer.StateManager(PlayerState.Airborne);
            }
            else
            {
                if (!swingJumpedAnimation)
                {
                    swingJumpedAnimation = true;
                    gamePlayer.state.swingJump();

                    gamePlayer.state.swingRatio = 1f;
                }

                // The stick regains full control during the launch.
                gamePlayer.input.resultInputMovement = gamePlayer.input.ctrlInputRaw;
                gamePlayer.input.resultInputRotation = new Vector2(gamePlayer.input.ctrlInputRaw.x, 0f);

                // The curve is sampled at tick / 60, so 0 to about 0.38 over 24 ticks. Its output
                // sets gravity between half and full default; an output of 0 gives half gravity.
                float gravityRatio = swingEndCurve.Evaluate(swingJumpTimer / 60f);
                gamePlayer.motor.gravityResult = Mathf.Lerp(gamePlayer.motor.gravityDefault * 0.5f, gamePlayer.motor.gravityDefault, gravityRatio);

                swingJumpTimer++;
            }
        }

        bool SwingBreakCollisionCheck()
        {
            // Unlike the start check, above and below also count here.
            return
                gamePlayer.physicsController.collisions.above ||
                gamePlayer.physicsController.collisions.below ||
                gamePlayer.physicsController.collisions.left ||
                gamePlayer.physicsController.collisions.right ||
                gamePlayer.physicsController.collisions.dAbove ||
                gamePlayer.physicsController.collisions.dBelow ||
                gamePlayer.physicsController.collisions.dLeft ||
                gamePlayer.physicsController.collisions.dRight ||
                gamePlayer.physicsController.collisions.dAboveLeft ||
                gamePlayer.physicsController.collisions.dAboveRight ||
                gamePlayer.physicsController.collisions.dBelowLeft ||
                gamePlayer.physicsController.collisions.dBelowRight;
        }

        public override void OnEvent(GamePlayerSwingDrawLineEvent evnt)
        {
            SwingDrawLine(evnt.hit, evnt.hitPosition);
        }

        void SwingDrawLine(bool _hit, Vector3 _hitPosition)
        {
            // Stored before the routines start, because they read it every frame.
            cachedHitPosition = _hitPosition;

            // A hit draws the rope and starts the cut-wait. A miss plays the fail sound and only
            // runs the retract.
            if (_hit)
            {
                StartSwingDrawLineRoutine(true, _hit);
                StartCutRopeRoutine(true, _hit);
            }
            else
            {
                AudioManager.instance.PlaySFX("sfx/Player_SwingFail", gameObject);
                StartSwingEndDrawLineRoutine(true, _hit);
            }
        }

        void StartSwingDrawLineRoutine(bool _start, bool _hit)
        {
            // Each Start method first stops a running copy and clears its flag. With _start false,
            // it only stops.
            if (isInSwingDrawLineRoutine)
            {
                StopCoroutine(swingDrawLineRoutine);
                isInSwingDrawLineRoutine = false;
            }

            if (_start)
            {
                swingDrawLineRoutine = StartCoroutine(SwingDrawLineRoutine(_hit));
            }
        }

        IEnumerator SwingDrawLineRoutine(bool _hit)
        {
            isInSwingDrawLineRoutine = true;
            swingRenderer.enabled = true;
            float timer = 0f;
            // Holds the rope between head and hit point for 0.25 seconds of frame time, following
            // the head, then stops the cut-wait and retracts.
            while (timer < 0.25f)
            {
                ropePositions[0] = swingTransform.position;
                ropePositions[1] = cachedHitPosition;

                swingRenderer.SetPositions(ropePositions);

                timer += Time.deltaTime;
                yield return null;
            }

            StartCutRopeRoutine(false, _hit);
            StartSwingEndDrawLineRoutine(true, _hit);

            isInSwingDrawLineRoutine = false;
        }

        void StartCutRopeRoutine(bool _start, bool _hit)
        {
            if (isInCutRopeRoutine)
            {
                StopCoroutine(cutRopeRoutine);
                isInCutRopeRoutine = false;
            }

            if (_start)
            {
                cutRopeRoutine = StartCoroutine(CutRopeRoutine(_hit));
            }

        }

        IEnumerator CutRopeRoutine(bool _hit)
        {
            isInCutRopeRoutine = true;
            // Waits until swingRatio reaches 0.8 but is not exactly 1. A ratio of 1, as SwingJump
            // sets on an early break, keeps it waiting until the draw routine stops it.
            while (state.swingRatio < 0.8f || state.swingRatio == 1f)
            {
                yield return null;
            }

            // Cutting stops the draw routine and retracts with _hit true, so the retract starts
            // from the line already drawn.
            StartSwingDrawLineRoutine(false, _hit);
            StartSwingEndDrawLineRoutine(true, true);

            isInCutRopeRoutine = false;
        }

        void StartSwingEndDrawLineRoutine(bool _start, bool _hit)
        {
            if (isInSwingEndDrawLineRoutine)
            {
                StopCoroutine(swingEndDrawLineRoutine);
                isInSwingEndDrawLineRoutine = false;
            }

            if (_start)
            {
                swingEndDrawLineRoutine = StartCoroutine(SwingEndDrawLineRoutine(_hit));
            }
        }

        IEnumerator SwingEndDrawLineRoutine(bool _hit)
        {
            isInSwingEndDrawLineRoutine = true;
            // A miss never ran the draw routine, so the renderer is enabled and the line set here
            // first.
            if (!_hit)
            {
                swingRenderer.enabled = true;
                ropePositions[0] = swingTransform.position;
                ropePositions[1] = cachedHitPosition;
            }

            float timer = 0f;
            // The retract starts from the rope end as last drawn.
            Vector3 startPosition = ropePositions[1];
            float interpolationRatio = 0f;

            while (timer < 0.15f)
            {
                // The far end slides to the head over 0.15 seconds; at 0.075 seconds it is
                // halfway.
                interpolationRatio = timer / 0.15f;

                ropePositions[0] = swingTransform.position;
                ropePositions[1] = Vector3.Lerp(startPosition, swingTransform.position, interpolationRatio);
                swingRenderer.SetPositions(ropePositions);

                timer += Time.deltaTime;
                yield return null;
            }

            swingRenderer.enabled = false;

            isInSwingEndDrawLineRoutine = false;
        }


        void OnSwing()
        {
            // Callback of the networked swing trigger: plays a sound and a 0.25 trail.
            AudioManager.instance.PlaySFX("sfx/Player_Swing", gameObject);
            gamePlayer.StartTrailEffect(true, 0.25f);
        }
    }
}
