/*
 * Drives a networked player's motion each fixed step. MovementSimulation turns input, gravity and
 * the stored external force into a velocity, passes one step's displacement to PhysicsController,
 * then reads its collision flags back. Pushes arrive through AddForce, or through AddForceTimed,
 * which re-applies a distance-scaled push every fixed frame for a set number of frames. On a
 * non-owner, a bomb push runs MovementSimulation ahead to record a trajectory, then blends the
 * transform from that path back to the networked position. FixedUpdate advances, in order, the
 * timed force, the proxy blend, the jump buffer and the airborne timer, while the Detect and Start
 * methods read the shared ice, jump and wall fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    public class GamePlayer_Motor : Bolt.EntityEventListener<IGamePlayerState>, IForceable, ISlipable
    {
		[NonSerialized] public Vector2 inputRaw = Vector2.zero;
		[NonSerialized] public Vector2 inputMovement = Vector2.zero;
		[NonSerialized] public float moveSpeedDefault = 6f;
		[NonSerialized] public float moveSpeedMin = 6f;
		[NonSerialized] public float moveSpeedMax = 7.5f;
		[NonSerialized] public float moveSpeedResult = 6f;
		[NonSerialized] public bool inputJumpButtonDown = false;
		[NonSerialized] public bool inputJumpButtonUp = false;
		[NonSerialized] public int inputDirection = 1; // 1=right, -1=left. good for sprite direction and grounded jumps
		[NonSerialized] public bool lastDirection = false; // false=left true=right
		/// <summary>
		/// Edge detector for the stats airborne timer; starting at true means the first step with
		/// no ground or wall contact counts as an airborne start.
		/// </summary>
		private bool wasOnGround = true;

		public delegate void MotorResetStateDelegate();
		/// <summary>
		/// The empty default lets AddForce invoke the delegate without a null check even when
		/// nothing has subscribed.
		/// </summary>
		public MotorResetStateDelegate MotorResetStateEvent = delegate { };

		#region force
		private GamePlayerToken token;
		private Transform renderTransform;
		private PhysicsController physicsController;
		private Vector3 forceTimedPosition = Vector3.zero; // used for exploision timed forces (bomb ability)
		private float forceTimedStrength;
		private int forceTimedDuration;
		private bool forceTimedReset;
		private float forceTimedRadius;
		private ForcerId forceTimedForcerId;
		private int forceTimedForcerMatchId;
		private bool forceTimedJump;
		private bool forceTimedResetState;
		/// <summary>
		/// These two values are passed to Mathf.SmoothDamp as the smooth time, so the larger ice
		/// value makes horizontal speed change more slowly, not faster.
		/// </summary>
		private const float accelerationIce = 0.5f;
		private const float accelerationExternalForce = 0.2f;
		private const float terminalVelocity = 22.5f;
		[NonSerialized] public float gravityDefault;
		[NonSerialized] public float gravityResult;
		[NonSerialized] public Vector2 velocity;
		[NonSerialized] public float externalForceX;
		[NonSerialized] public float forceSmoothing;
		[NonSerialized] public int wallDirection; // -1=left 1=right
		/// <summary>
		/// Count of ice areas currently overlapped, raised by EnterSlippery and lowered by
		/// LeaveSlippery; any value above zero is treated as standing on ice.
		/// </summary>
		[NonSerialized] public int overlappingIce;
		private float slipperyInputX;
		private float slipperyAcceleration;
		private Coroutine slipperyInputRoutine;
		private bool isInSlipperyInputRoutine;
		private Coroutine slipperyAccelerationRoutine;
		private bool isInSlipperyAccelerationRoutine;
		[NonSerialized] public float slipForceX;
		[NonSerialized] public float slipForceSmoothing;

		private bool forceTimedSimulationActive;
		private int forceTimedTimer;

		private bool proxySimulationActive;
		private const int proxySimulationStrengthLerpDuration = 42; // in fixed frames
		private const int proxySimulationStrengthLerpDelay = 12; // in fixed frames
		private int proxySimulationStrengthLerpTimer;
		/// <summary>
		/// Number of MovementSimulation steps recorded into the proxy trajectory curves.
		/// </summary>
		private const int proxySimulationFramesMax = 60;
		[SerializeField] private AnimationCurve proxyTrajectoryX = new AnimationCurve();
		[SerializeField] private AnimationCurve proxyTrajectoryY = new AnimationCurve();
		/// <summary>
		/// Scales how fast the recorded curve is played back: the 60 recorded frames take 60 / 0.75
		/// = 80 fixed frames to replay, but the blend ends after 42.
		/// </summary>
		private const float proxySimulationRate = 0.75f;
		private float proxySimulationTimerScaled;
        #endregion

        #region jump
        [NonSerialized] public float airborneTime = 0f;
		[NonSerialized] public float jumpVelocityDefault;
		[NonSerialized] public float jumpVelocityCurrent;
		[NonSerialized] public float jumpVelocityMin;
		public delegate void MotorJumpEnterDelegate();
		public MotorJumpEnterDelegate JumpEnterEvent = delegate { };
		[NonSerialized] public float jumpHeightMax = 1.875f;
		[NonSerialized] public float jumpHeightMin = 0.375f;
		[NonSerialized] public float jumpApexTime = 0.3f;
		[NonSerialized] public bool jumped;
		private const float jumpBufferTime = 0.05f;
		private bool jumpBufferGrounded;
		private bool jumpBufferActive;
		private Coroutine jumpBufferRoutine;
		private bool isInJumpBufferRoutine;
		#endregion

		#region wall slide
		private const float wallSlideMinDistance = 0.15f;
		private const float wallSlideAcceleration = 115f;
		private const float wallSlideSpeedMax = 2.25f;
		private Coroutine wallSlideRoutine;
		private bool isInWallSlideRoutine;
		public delegate void MotorWallSlideDelegate();
		public MotorWallSlideDelegate WallSlideEnterEvent = delegate { };
		public MotorWallSlideDelegate WallSlideExitEvent = delegate { };
		#endregion

		private void Awake()
        {
			MovementAwake();
		}

		public override void Attached()
		{
			// MovementSimulation and AddForce read this token, so both rely on Attached having run
			// first.
			token = (GamePlayerToken)entity.attachToken;
		}

		/// <summary>
		/// The timed force is applied before the proxy blend, so a force started this frame already
		/// feeds AddForce before ProxySimulation moves the transform.
		/// </summary>
		private void FixedUpdate()
        {
			ForceTimedSimulation();
			ProxySimulation();
			JumpFixedUpdate();
			AirborneFixedUpdate();
		}
		#region movement
		private void MovementAwake()
		{
			// Kept for ProxySimulation, which passes it back to the state when it restores the
			// networked transforms.
			renderTransform = this.transform.Find("RenderTransform");
			physicsController = GetComponent<PhysicsController>();
			// Runs after the field initializers, so gravity and jump speeds are derived from the
			// default jump height and apex time.
			CalculatePhysicsSettings();
		}
		/// <summary>
		/// Not called from FixedUpdate here; CalculateProxySimulationTrajectory also calls it 60
		/// times in a row, and each call moves transform.position.
		/// </summary>
		public void MovementSimulation()
        {
			SetInputDirection();
			SetWallDirection();
			float acceleration = CalculateAcceleration();
			float inputForceX = CalculateInputForceX();
			// On ice, input feeds the stored force instead of setting speed directly. A grounded
			// player who touches a wall and pushes away from it gets an extra kick of 1 unit
			// toward the input.
			if (overlappingIce > 0)
            {
				externalForceX += inputForceX * Time.fixedDeltaTime;
				if (physicsController.collisions.left || physicsController.collisions.right)
                {
					if
                    (
						physicsController.collisions.below &&
						inputDirection != wallDirection &&
						Mathf.Abs(inputMovement.x) > 0.1f
					)
                    {
						externalForceX += 1f * inputDirection;
					}
				}
			}
			// On ice the stored force eases toward the input speed; off ice it eases toward zero,
			// so a push fades out over roughly the 0.2 smooth time.
			if (overlappingIce > 0)
            {
				externalForceX = Mathf.SmoothDamp(externalForceX, inputForceX, ref forceSmoothing, acceleration);
			}
			else
            {
				externalForceX = Mathf.SmoothDamp(externalForceX, 0f, ref forceSmoothing, acceleration);
			}
			// Gravity builds up in velocity.y across steps until a vertical collision clears it.
			velocity.y += gravityResult * Time.fixedDeltaTime;
			// Example off ice: input 1 at moveSpeedResult 6 plus a leftover force of 2 gives 8
			// units per second. On ice only the smoothed force counts, so input acts with a lag.
			if (overlappingIce > 0)
            {
				velocity.x = externalForceX;
			}
			else
            {
				velocity.x = inputForceX + externalForceX;
			}
			physicsController.Simulation(velocity * Time.fixedDeltaTime);
			// reset vertical velocity if collision
			if (physicsController.collisions.above || physicsController.collisions.below)
			{
				velocity.y = 0;
			}
			// Stats are tracked only for the controlling local player 0 in the Device state. A
			// wall contact counts as grounded, so sliding on a wall does not start the airborne
			// timer.
			if (entity.isControllerOrOwner && token.playerLocalId == 0 && token.gamePlayerState == (int)GamePlayerState.Device)
			{
				if (wasOnGround && !physicsController.collisions.below && !physicsController.collisions.left && !physicsController.collisions.right) // airborne enter
				{
					wasOnGround = false;
					StatsTracker.instance.StartAirborneTimer(true);
				}
				if (!wasOnGround)
				{
					if (physicsController.collisions.below || physicsController.collisions.left || physicsController.collisions.right) // airborne exit
					{
						wasOnGround = true;
						StatsTracker.instance.StartAirborneTimer(false);
					}
				}
			}
		}
		private void SetInputDirection()
		{
			// Mathf.Sign returns 1 for zero, so with no horizontal input the direction reads as
			// right.
			inputDirection = (int)Mathf.Sign(inputMovement.x);
		}
		private void SetWallDirection()
        {
			// Any case without a left contact gives 1, even when no wall is touched, so callers
			// pair this with collision or trace checks.
			wallDirection = physicsController.collisions.left ? -1 : 1;
		}
		/// <summary>
		/// After leaving ice, the slippery input value ramps up from zero, so the player's input is
		/// held back and then eased in.
		/// </summary>
		private float CalculateInputForceX()
        {
			if (isInSlipperyInputRoutine)
			{
				return slipperyInputX * moveSpeedResult;
			}
			else
            {
				return inputMovement.x * moveSpeedResult;
			}
		}
		/// <summary>
		/// The result is a SmoothDamp smooth time; while the post-ice routine runs, it eases from
		/// the ice value back to the normal one.
		/// </summary>
		private float CalculateAcceleration()
        {
			if (isInSlipperyAccelerationRoutine) // while frozen
			{
				return slipperyAcceleration;
			}
			else // normal
            {
				return overlappingIce > 0 ? accelerationIce : accelerationExternalForce;
			}
		}
		private void CalculatePhysicsSettings()
        {
			// With the defaults: gravity = -(2 * 1.875) / 0.3² ≈ -41.67, full jump speed = 41.67 *
			// 0.3 = 12.5, and minimum jump speed = √(2 * 41.67 * 0.375) ≈ 5.59.
			gravityDefault = -(2 * jumpHeightMax) / Mathf.Pow(jumpApexTime, 2);
			gravityResult = gravityDefault;
			jumpVelocityDefault = Mathf.Abs(gravityResult) * jumpApexTime;
			jumpVelocityCurrent = jumpVelocityDefault; // set default
			jumpVelocityMin = Mathf.Sqrt(2 * Mathf.Abs(gravityResult) * jumpHeightMin);
		}
		/// <summary>
		/// With _reset the force replaces the current horizontal force and vertical velocity;
		/// otherwise it adds to them. The horizontal part goes into externalForceX, so it fades
		/// through SmoothDamp rather than lasting.
		/// </summary>
		public void AddForce(Vector2 _force, bool _reset, ForcerId _forcerId, int _forcerMatchId, bool _jump, bool _resetState)
		{
			if (_resetState)
			{
				MotorResetStateEvent();
			}
			externalForceX = !_reset ? externalForceX + _force.x : _force.x;
			velocity.y = !_reset ? velocity.y + _force.y : _force.y;
			if (_jump && entity.isOwner)
			{
				state.jump(); // prediction & rollback
			}
			// A non-owner only simulates pushes from a Bomb_Push or Bomb_Vortex forcer locally;
			// other forces do not start the proxy simulation.
			if (!entity.isOwner) // proxy
			{
				if (_forcerId == ForcerId.Bomb_Push || _forcerId == ForcerId.Bomb_Vortex)
				{
					StartProxySimulation();
				}
			}
			if (_jump && entity.isControllerOrOwner && token.playerLocalId == 0 && token.gamePlayerState == (int)GamePlayerState.Device)
			{
				StatsTracker.instance.StartAirborneTimer(false);
			}
		}
        // used for explosions
        public void AddForceTimed(Vector3 _position, float _forceStrength, int _duration, float _radius, bool _reset, ForcerId _forcerId, int _forcerMatchId, bool _jump, bool _resetState)
        {
			// A new call overwrites any timed force already running and restarts its frame counter
			// at zero.
			forceTimedPosition = _position;
			forceTimedStrength = _forceStrength;
			forceTimedDuration = _duration;
			forceTimedRadius = _radius;
			forceTimedReset = _reset;
			forceTimedForcerId = _forcerId;
			forceTimedForcerMatchId = _forcerMatchId;
			forceTimedJump = _jump;
			forceTimedResetState = _resetState;
			forceTimedTimer = 0;
			forceTimedSimulationActive = true;
		}
        private void ForceTimedSimulation()
        {
			// Applies the force once per fixed frame for forceTimedDuration frames; a duration of
			// 0 ends on the first check without applying anything.
			if (forceTimedSimulationActive)
			{
				if (forceTimedTimer >= forceTimedDuration)
				{
					forceTimedSimulationActive = false;
				}
				else
				{
					// calculate strength
					float distance = Vector3.Distance(transform.position, forceTimedPosition);
					// The scale grows with distance. For example, with radius 4 and distance 1 the
					// force is 0.25 of full strength.
					float forceScaler = distance / forceTimedRadius; // scale from 0-1 from edge of explosion
					// The direction points from the player toward the stored position, so the sign
					// of the strength decides between a pull and a push.
					Vector3 direction = Vector3.Normalize(forceTimedPosition - transform.position);
					Vector3 force = direction * (forceTimedStrength * forceScaler);
					// call AddForce
					AddForce(force, forceTimedReset, forceTimedForcerId, forceTimedForcerMatchId, forceTimedJump, forceTimedResetState);
					// increment timer
					forceTimedTimer++;
				}
			}
        }
        private void StartProxySimulation()
        {
			state.SetTransforms(state.transform, null); // remove the target position & rotation
			// Runs 60 steps of MovementSimulation at once, which moves the transform along the
			// predicted path while the keyframes are recorded.
			CalculateProxySimulationTrajectory();
			proxySimulationTimerScaled = 0f;
			proxySimulationStrengthLerpTimer = 0;
			proxySimulationActive = true;
        }
		// proxy simulations happen here
        private void ProxySimulation()
        {
			// For the first 12 frames lerpT stays at 0, so the predicted path is followed fully.
			// It then ramps, for example at frame 27 to (27 - 12) / 30 = 0.5, and at frame 42
			// control returns to the networked transforms.
			if (proxySimulationActive)
			{
				if (proxySimulationStrengthLerpTimer >= proxySimulationStrengthLerpDuration)
				{
					proxySimulationActive = false;
					state.SetTransforms(state.transform, transform, renderTransform);
				}
				else
				{
					float lerpT = 0f;
					if (proxySimulationStrengthLerpTimer > proxySimulationStrengthLerpDelay) // only start lerp after delay (in frames)
					{
						float lerpTime = proxySimulationStrengthLerpTimer - proxySimulationStrengthLerpDelay;
						float lerpDuration = proxySimulationStrengthLerpDuration - proxySimulationStrengthLerpDelay; // frame offset by start delay
						lerpT = lerpTime / lerpDuration;
					}
					transform.position = Vector3.Lerp(ProxyMovementSimulation(), state.position, lerpT);
					proxySimulationStrengthLerpTimer++;
				}
			}
		}
        /// <summary>
        /// Reads the curves at the current scaled time, then advances that time by 0.75 of a fixed
        /// step for the next call.
        /// </summary>
        private Vector3 ProxyMovementSimulation()
        {
            float x = proxyTrajectoryX.Evaluate(proxySimulationTimerScaled);
            float y = proxyTrajectoryY.Evaluate(proxySimulationTimerScaled);
			proxySimulationTimerScaled += proxySimulationRate * Time.fixedDeltaTime;
			return new Vector3(x, y, 0f);
        }
		/// <summary>
		/// Keyframe times are i times the fixed step, and each one stores the position after that
		/// simulated step.
		/// </summary>
		private void CalculateProxySimulationTrajectory()
        {
			List<Keyframe> keyframesX = new List<Keyframe>();
			List<Keyframe> keyframesY = new List<Keyframe>();
			for (int i = 0; i < proxySimulationFramesMax; i++)
            {
				MovementSimulation();
				float t = i * Time.fixedDeltaTime;
				keyframesX.Add(new Keyframe(t, transform.position.x));
				keyframesY.Add(new Keyframe(t, transform.position.y));
			}
			proxyTrajectoryX.keys = keyframesX.ToArray();
			proxyTrajectoryY.keys = keyframesY.ToArray();
		}
        #endregion

        #region slippery
        public void EnterSlippery()
        {
			// Only the first ice area entered converts the current input speed into the stored
			// force. For example, input 1 at speed 6 with a force of 3 gives 9, which is clamped
			// to 6. Any post-ice ramp still running is cancelled.
			if (overlappingIce < 1)
            {
				externalForceX = Mathf.Clamp(externalForceX + inputMovement.x * moveSpeedResult, -moveSpeedResult, moveSpeedResult);
				if (isInSlipperyInputRoutine)
				{
					StopCoroutine(slipperyInputRoutine);
					isInSlipperyInputRoutine = false;
				}
				if (isInSlipperyAccelerationRoutine)
                {
					StopCoroutine(slipperyAccelerationRoutine);
					isInSlipperyAccelerationRoutine = false;
				}
			}
			overlappingIce += 1;
		}
		public void LeaveSlippery()
		{
			overlappingIce -= 1;
			// Only leaving the last overlapped ice area restarts both ramps, so moving between
			// touching ice areas does not trigger them.
			if (overlappingIce < 1)
			{
				if (isInSlipperyInputRoutine)
				{
					StopCoroutine(slipperyInputRoutine);
					isInSlipperyInputRoutine = false;
				}
				slipperyInputRoutine = StartCoroutine(SlipperyInputRoutine());
				if (isInSlipperyAccelerationRoutine)
				{
					StopCoroutine(slipperyAccelerationRoutine);
					isInSlipperyAccelerationRoutine = false;
				}
				slipperyAccelerationRoutine = StartCoroutine(SlipperyAccelerationRoutine());
			}
		}
		/// <summary>
		/// Holds input at zero for 0.1 seconds, then lerps from zero toward the live input over 0.5
		/// seconds.
		/// </summary>
		private IEnumerator SlipperyInputRoutine()
        {
			isInSlipperyInputRoutine = true;
			slipperyInputX = 0f;
			yield return new WaitForSeconds(0.1f);
			float _time = 0f;
			float _lerpTime = 0.5f;
			while (_time < _lerpTime)
			{
				slipperyInputX = Mathf.Lerp(0f, inputMovement.x, (_time / _lerpTime));
				_time += Time.fixedDeltaTime;
				yield return new WaitForFixedUpdate();
			}
			isInSlipperyInputRoutine = false;
		}
		/// <summary>
		/// Keeps the slow ice smooth time for 0.1 seconds, then lerps it toward the normal value
		/// over 0.5 seconds.
		/// </summary>
		private IEnumerator SlipperyAccelerationRoutine()
        {
			isInSlipperyAccelerationRoutine = true;
			slipperyAcceleration = accelerationIce;
			yield return new WaitForSeconds(0.1f);
			float _time = 0f;
			float _lerpTime = 0.5f;
			while (_time < _lerpTime)
			{
				slipperyAcceleration = Mathf.Lerp(accelerationIce, accelerationExternalForce, (_time / _lerpTime));
				_time += Time.fixedDeltaTime;
				yield return new WaitForFixedUpdate();
			}
			isInSlipperyAccelerationRoutine = false;
		}
		#endregion

		#region airborne
		public void DetectIdleRun()
		{
			if (physicsController.collisions.below)
            {
				state.IdleRunEnterTrigger();
			}
        }
		public void DetectAirborne()
        {
			if (!physicsController.collisions.below && !physicsController.collisions.left && !physicsController.collisions.right)
			{
				state.AirborneEnterTrigger();
			}
		}
		private void AirborneFixedUpdate()
        {
			if (entity.isOwner)
            {
				UpdateAirborneTime();
			}
        }
        /// <summary>
        /// Counts seconds since the player was last on the ground; touching a wall does not reset
        /// it.
        /// </summary>
        private void UpdateAirborneTime()
        {
            if (physicsController.collisions.below)
            {
                airborneTime = 0f;
                return;
            }
            airborneTime += Time.fixedDeltaTime;
        }
		#endregion

		#region jump
		private void JumpFixedUpdate()
        {
			if (entity.isOwner)
            {
				JumpBufferCheck();
			}
        }
		public void DetectJumpNormal()
		{
            if (inputJumpButtonDown && physicsController.collisions.below)
			{
				JumpNormal();
			}
		}
		/// <summary>
		/// Releasing jump while rising faster than the minimum speed cuts the rise to that speed,
		/// which gives a short hop. It only ever lowers the speed.
		/// </summary>
		public void DetectJumpMin()
        {
			if (inputJumpButtonUp && velocity.y > jumpVelocityMin)
            {
				JumpMin();
			}
		}
        private void JumpNormal()
        {
			// Listeners run before velocity is set, and the jump uses jumpVelocityCurrent rather
			// than the default.
			JumpEnterEvent();
			jumped = true;
			velocity.y = jumpVelocityCurrent;
		}
		private void JumpMin()
        {
			jumped = true;
			velocity.y = jumpVelocityMin;
		}
		/// <summary>
		/// When the player leaves the ground without jumping, this opens a 0.05 second window in
		/// which a jump press still performs a full jump. At 60 fixed frames per second that is
		/// about three frames.
		/// </summary>
		private void JumpBufferCheck()
        {
			if (physicsController.collisions.below) // grounded
            {
				jumpBufferGrounded = true;
				jumped = false;
            }
			else if 
			(
				jumpBufferGrounded &&
				!jumped &&
				!jumpBufferActive
			)
            {
				if (isInJumpBufferRoutine)
                {
					StopCoroutine(jumpBufferRoutine);
					isInJumpBufferRoutine = false;
				}
				jumpBufferRoutine = StartCoroutine(JumpBufferRoutine());
            }
        }
		private IEnumerator JumpBufferRoutine()
        {
			isInJumpBufferRoutine = true;
			jumpBufferActive = true;
			float _timer = 0f;
			while (_timer < jumpBufferTime)
            {
				if (inputJumpButtonDown)
                {
					JumpNormal();
					break;
                }
				_timer += Time.fixedDeltaTime;
				yield return new WaitForFixedUpdate();
			}
			// If the player is still airborne, this becomes false, so the window cannot reopen
			// until the player lands.
			jumpBufferGrounded = physicsController.collisions.below;
			jumpBufferActive = false;
			isInJumpBufferRoutine = false;
		}
		public void StopJumpBuffer()
        {
			if (isInJumpBufferRoutine)
			{
				StopCoroutine(jumpBufferRoutine);
				isInJumpBufferRoutine = false;
				jumpBufferActive = false;
			}
			// Clearing the grounded flag stops a new buffer window from starting until the player
			// lands again.
			jumpBufferGrounded = false;
		}
		#endregion

		#region wall slide
		public void DetectWallSlide()
        {
			// A wall slide needs a wall trace within reach, no ground, downward motion, and input
			// held toward the wall beyond the 0.1 deadzone.
			if 
			(
				CheckWallSlideTraces() &&
				!physicsController.collisions.below &&
				velocity.y < 0f && 
				inputDirection == wallDirection &&
				Mathf.Abs(inputMovement.x) > 0.1f
			)
			{ 
                WallSlideEnterEvent();
				jumped = false;
			}
		}
		public void StartWallSlide()
        {
            wallSlideRoutine = StartCoroutine(WallSlideRoutine());
			state.wallSlideStart();
		}
		public void StopWallSlide()
        {
			if (isInWallSlideRoutine)
            {
				StopCoroutine(wallSlideRoutine);
				isInWallSlideRoutine = false;
            }
			WallSlideExitEvent();
		}
		private IEnumerator WallSlideRoutine()
        {
			isInWallSlideRoutine = true;
			bool routine = true;
			while (routine)
			{
                // When the conditions fail, this pass still applies one more speed correction
                // before the loop exits.
                if (!CheckWallSlideTraces()
				|| inputDirection != wallDirection
				|| Mathf.Abs(inputMovement.x) <= 0.1f)
            {
					routine = false;
                }
				// Moves vertical speed toward the range ±2.25 at 115 units per second²; at 60
				// fixed frames per second that is about 1.92 per frame.
				if (velocity.y < -wallSlideSpeedMax)
                {
					velocity.y += wallSlideAcceleration * Time.fixedDeltaTime;
				}
				if (velocity.y > wallSlideSpeedMax)
				{
					velocity.y -= wallSlideAcceleration * Time.fixedDeltaTime;
				}
				yield return new WaitForFixedUpdate();
			}
			// StopWallSlide also invokes the exit event, so listeners can receive it from either
			// path.
			WallSlideExitEvent();
			isInWallSlideRoutine = false;
		}
		private bool CheckWallSlideTraces()
		{
			bool leftConnection = false;
			bool rightConnection = false;
			// Only trace indices 2 and 3 are checked; a hit closer than 0.15 on either side counts
			// as touching a wall.
			for (int i = 2; i < 4; i++) // ignore foot traces
            {
				if (physicsController.collisions.dLeftDistances[i] < wallSlideMinDistance)
				{
					leftConnection = true;
				}
				if(physicsController.collisions.dRightDistances[i] < wallSlideMinDistance)
				{
					rightConnection = true;
				}
			}
			return leftConnection || rightConnection;
		}
		#endregion

		public Vector3 GetPosition() // for external forces
		{
			// Returns a point 0.45 units above the transform's origin.
			return transform.position + new Vector3(0, .45f, 0);
		}
		public BoltEntity GetEntity() // for explosion vs. bolt authority
		{
			return entity;
		}
	}
}
