/*
 * Runs the blast jump player state and its cooldown. A blast jump starts either from the blast
 * jump button or from AimRoutine when the bomb stock is empty. StateEnter pushes the player away
 * from the aim direction, scaled by the current charge, and starts both counters. Simulation
 * advances the jump each tick and hands off to other states. CooldownSimulation is ticked
 * separately and feeds the HUD's cooldown ratio, which GamePlayer_Aim also checks before it allows
 * aiming.
 */
using System;
using Bolt;
using Rewired;
using UnityEngine;

namespace balmy
{
		public class GamePlayer_BlastJump : EntityEventListener<IGamePlayerState>
		{
				#region Blast Jump Variables				
				
				private GamePlayer gamePlayer;

				/// <summary>
				/// Both durations count calls to Simulation and CooldownSimulation, not seconds.
				/// </summary>
				private const int blastJumpDuration = 30;
				private const float blastJumpForceMin = 15f, blastJumpForceMax = 20f;

				[NonSerialized]
				public int blastJumpTimer;

				private const int blastJumpCooldownDuration = 60;
				[NonSerialized]
				public int blastJumpCooldownTimer;

				#endregion

				private void Awake()
				{
						gamePlayer = GetComponent<GamePlayer>();
				}

				#region Detection

				public void Detection()
				{
						if (gamePlayer.input.ctrlBlastJumpButtonDown && blastJumpCooldownTimer <= 0)
						{
								gamePlayer.StateManager(PlayerState.BlastJump);
						}
				}				

				public void StateEnter()
				{
						// The force points against the aim input. Its magnitude runs from 15 at no
						// charge to 20 at full charge, so a half charge gives 17.5.
						var _blastJumpForce = -gamePlayer.input.resultInputAim * Mathf.Lerp(blastJumpForceMin, blastJumpForceMax, gamePlayer.state.chargeRatio);

						gamePlayer.motor.AddForce(_blastJumpForce, true, ForcerId.None, gamePlayer.token.playerMatchId, false, false);

						blastJumpTimer = 0;
						blastJumpCooldownTimer = blastJumpCooldownDuration;
						// The charge is cleared after being read, so a later jump starts from 0.
						gamePlayer.state.chargeRatio = 0;

						SpawnBlastJumpParticleEntityEvent _blastJumpParticleEvent = SpawnBlastJumpParticleEntityEvent.Create(entity);
						_blastJumpParticleEvent.position = gamePlayer.cannonFXTransform.position;
						_blastJumpParticleEvent.rotation = gamePlayer.cannonFXTransform.rotation;
						_blastJumpParticleEvent.Send();
				}				

				public void StateExit() { }
				#endregion

				#region Simulation

				public void Simulation()
				{
						BlastJumpSimulation();
						RotationSimulation();
						// Transition checks run after the jump has updated the movement input for
						// this tick.
						TransitionDetection();
				}

				private void RotationSimulation()
				{
						gamePlayer.input.resultInputRotation = gamePlayer.input.resultInputMovement;
						gamePlayer.CalculateRotation(GamePlayerRotationMode.Default);
				}

				private void TransitionDetection()
				{
						gamePlayer.stompable.DetectStompable();
						gamePlayer.motor.DetectIdleRun();
						gamePlayer.wallJump.Detection();
						gamePlayer.motor.DetectWallSlide();
						gamePlayer.swing.Detection();
						gamePlayer.roll.Detection();
				}

				private void BlastJumpSimulation()
				{
						if (blastJumpTimer >= blastJumpDuration)
						{
								gamePlayer.StateManager(PlayerState.Airborne);
						}
						else
						{
								// Movement control returns gradually during the jump. At tick 15
								// of 30, the movement input is half the raw stick input.
								var _blastJumpTimeRatio = blastJumpTimer / (float)blastJumpDuration;

								gamePlayer.input.resultInputMovement = Vector2.Lerp(Vector2.zero, gamePlayer.input.ctrlInputRaw, _blastJumpTimeRatio);

								blastJumpTimer++;
						}
				}

				public void CooldownSimulation()
				{
						if (blastJumpCooldownTimer > 0)
						{
								blastJumpCooldownTimer--;
								// The value shown runs from 1 down to 0. For example, 30 ticks
								// left gives 0.5.
								gamePlayer.state.blastJumpCooldown = Mathf.Clamp(blastJumpCooldownTimer / (float)blastJumpCooldownDuration, 0, 1);
						}
				}

				#endregion				

				/// <summary>
				/// Every receiving peer plays the sound and spawns the effects at the position
				/// sent, and the shockwave takes its size from the aim component's blast radius.
				/// </summary>
				public override void OnEvent(SpawnBlastJumpParticleEntityEvent evnt)
				{
						AudioManager.instance.PlaySFX("sfx/Player_BlastJump", gameObject);
						ObjectPooler.GetFromPool("prefabs/particles/Particle_RocketJump", evnt.position, evnt.rotation);

						var _shockwaveObject = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", evnt.position + new Vector3(0, 0, .05f), Quaternion.identity);
						var _shockwave = _shockwaveObject.GetComponent<Shockwave>();
						_shockwave.Init(gamePlayer.aim.blastRadius, .08f, .5f, true, Color.white);
				}
		}
}
