/*
 * Runs the roll state. Entering it turns off PhysicsController movement, picks a direction from
 * raw input or the last facing, and sets a target 3 units to that side. Each Simulation step eases
 * the transform along a curve from start to target for 12 frames, then clears velocity and
 * switches to Airborne. A 60-frame cooldown, counted down by CooldownSimulation and set on each
 * entry, gates Detection.
 */
using System;
using BoltInternal;
using UnityEngine;

namespace balmy
{
    public class GamePlayer_Roll : Bolt.EntityEventListener<IGamePlayerState>
    {
        private GamePlayer gamePlayer;

        private const float rollDistance = 3f;
        private const int rollDuration = 12;
        [SerializeField] private AnimationCurve rollCurve = new AnimationCurve(); // lerp t (0-1) curve
        [NonSerialized] public int rollTimer;
        [NonSerialized] public Vector3 rollStartPosition;
        [NonSerialized] public Vector3 rollEndPosition;
        [NonSerialized] public bool rollDirection = false; // false=left true=right

        private const int rollCooldownDuration = 60;
        [NonSerialized] public int rollCooldownTimer;

		private void Awake()
        {
			gamePlayer = GetComponent<GamePlayer>();
        }

		public override void Attached()
		{
			// OnRoll runs whenever the networked roll trigger fires, which StateEnter raises
			// through state.roll().
			state.Onroll += OnRoll;
		}

		public void Detection()
        {
			if (gamePlayer.input.ctrlRollButtonDown && rollCooldownTimer <= 0)
            {
				gamePlayer.StateManager(PlayerState.Roll);
			}
        }
        public void StateEnter()
        {
			// The roll moves the transform directly while physics movement is off; StateExit turns
			// movement back on.
			gamePlayer.physicsController.movementEnabled = false;
			rollTimer = 0;
			// Raw input beyond a 0.1 deadzone picks the direction; otherwise the motor's last
			// facing is used.
			if (Mathf.Abs(gamePlayer.input.ctrlInputRaw.x) > .1f)
            {
				rollDirection = gamePlayer.input.ctrlInputRaw.x > 0f;
			}
			else
            {
				rollDirection = gamePlayer.motor.lastDirection;
			}
			rollStartPosition = transform.position;
			rollEndPosition = transform.position + new Vector3((rollDirection == false ? -1f : 1f) * rollDistance, 0f, 0f);
			rollCooldownTimer = rollCooldownDuration;
			state.roll();
		}
		public void StateExit()
        {
			gamePlayer.physicsController.movementEnabled = true;
		}
		public void Simulation()
        {
			RollSimulation();
			InputSimulation();
			RotationSimulation();
			TransitionDetection();
        }
		private void InputSimulation()
        {
			// Forces the movement input fully toward the roll direction for the length of the
			// roll.
			gamePlayer.input.resultInputMovement = new Vector2(rollDirection == false ? -1 : 1, 0f);
        }
		private void RotationSimulation()
        {
			gamePlayer.input.resultInputRotation = new Vector2(rollDirection == false ? 0f : 1f, 0f);
			gamePlayer.CalculateRotation(GamePlayerRotationMode.Default);
		}
		private void TransitionDetection()
        {
			gamePlayer.stompable.DetectStompable();
		}
		private void RollSimulation()
        {
			if (rollTimer >= rollDuration)
            {
				gamePlayer.motor.velocity = Vector3.zero;
				if (gamePlayer.motor.overlappingIce > 0)
                {
					// On ice the roll leaves a horizontal force of 8 in its direction, so the
					// player keeps sliding after the roll.
					gamePlayer.motor.externalForceX = 8f * (rollDirection == false ? -1f : 1f);
                }
				gamePlayer.StateManager(PlayerState.Airborne);
			}
			else
            {
				if (RollBreakDetection())
				{
					// On a side contact, the target becomes the current position, so later steps
					// lerp toward the contact point instead of the original target.
					rollEndPosition = transform.position;
				}
				// Over 12 frames the curve is sampled from 0 to 11/60 ≈ 0.183, so its shape must
				// cover that time range.
				float t = rollCurve.Evaluate(rollTimer / 60f); // rollTimer in seconds at 60 fixed frames per second
				transform.position = Vector3.Lerp(rollStartPosition, rollEndPosition, t);
				rollTimer++;
			}
		}
		private bool RollBreakDetection()
        {
			if //soft
			(
				(rollDirection && gamePlayer.physicsController.collisions.right) ||
				(!rollDirection && gamePlayer.physicsController.collisions.left)
			)
			{
				return true;
			}
			if //hard
			(
				(rollDirection && gamePlayer.physicsController.collisions.dRight) ||
				(!rollDirection && gamePlayer.physicsController.collisions.dLeft)
			)
            {
				return true;
            }
			return false;
		}
		/// <summary>
		/// At 60 frames the cooldown blocks the next roll for 60 CooldownSimulation calls.
		/// </summary>
		public void CooldownSimulation()
        {
			if (rollCooldownTimer > 0)
            {
				rollCooldownTimer--;
			}
		}
		private void OnRoll()
        {
			AudioManager.instance.PlaySFX("sfx/Player_Roll", gameObject);
			gamePlayer.StartTrailEffect(true, 0.2f);
		}
	}
}
