/*
 * Runs one player's bomb throwing: picking a bomb type, charging while fire is held, spawning a
 * networked bomb on release, and changing gravity during the aim and recoil. DetectAim and
 * DetectHoldingAim raise AimEnterEvent, and StartAim runs AimRoutine and AimHangRoutine side by
 * side. On release, AimRoutine fires through FireProjectile, clears the aim state and raises
 * RecoilEnterEvent. Stock is kept per bomb type in bombsCurrent and bombsRegen, and each change is
 * copied into state.hudBombCount. UpdateTrajectory draws the predicted arc on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using Rewired;
using UnityEngine;

namespace balmy
{
		public class GamePlayer_Aim : EntityEventListener<IGamePlayerState>
		{
				[SerializeField]
				private LayerMask trajectoryDetectionMask;

				/// <summary>
				/// UpdateTrajectory samples this many points before trimming at the first
				/// collision.
				/// </summary>
				private const int trajectorySteps = 20;

				/// <summary>
				/// The empty lambdas let these events be invoked when nothing has subscribed.
				/// </summary>
				public AimDelegate AimEnterEvent = () => { };
				public AimDelegate AimExitEvent = () => { };
				public AimDelegate FireProjectileEvent = () => { };

				/// <summary>
				/// Attached indexes this with the game state's environment value, so it needs an
				/// entry for each environment index in use.
				/// </summary>
				[SerializeField]
				private Color[] trajectoryColors = new Color[] { };

				[NonSerialized]
				public int bombsMax = 4;

				[NonSerialized]
				public float chargeForceMin = 22.5f, chargeForceMax = 41.25f, blastRadius = 0.5f;

				[NonSerialized]
				public LineRenderer trajectoryRenderer;

				/// <summary>
				/// Both lists are indexed by bomb type and have one entry per type in the mode's
				/// bomb set. A bombsRegen value above zero marks a type that refills after the
				/// cooldown, and it is also the count that type refills to.
				/// </summary>
				public List<int> bombsRegen;
				public List<int> bombsCurrent;

				/// <summary>
				/// Seconds of holding fire needed to reach a charge ratio of 1.
				/// </summary>
				private const float chargeTime = 1;

				[NonSerialized]
				public float chargeForce;

				private GamePlayerToken token;
				private GamePlayer gamePlayer;
				private GamePlayer_Motor motor;

				private const float aimHangTime = .5f, aimHangLerpTime = 1;
				private Coroutine aimRoutine;
				private bool isInAimRoutine;
				private Coroutine aimHangRoutine;
				private bool isInAimHangRoutine;

				private const float recoilHangTime = .2f, recoilLerpTime = .3f;
				private Coroutine recoilRoutine;
				private bool isInRecoilRoutine;

				public RecoilDelegate RecoilEnterEvent;
				public RecoilDelegate RecoilExitEvent;
				public RecoilDelegate RecoilNaturalExitEvent;

				/// <summary>
				/// bombCooldownStartTime is the total length of the running cooldown and is the
				/// denominator for its progress, while bombCooldownTimeLeft counts down.
				/// </summary>
				private float bombCooldownTimeLeft, bombCooldownStartTime;
				private const float bombCooldownTimeAdded = 1;
				bool isInBombCooldownRoutine;

				#region Event Delegates
				public delegate void AimDelegate();
				public delegate void RecoilDelegate();

				#endregion

				private void Awake()
				{
						gamePlayer = GetComponent<GamePlayer>();
						motor = GetComponent<GamePlayer_Motor>();

						trajectoryRenderer = transform.Find("RenderTransform/TrajectoryRenderer").GetComponent<LineRenderer>();

						bombsRegen = new List<int>();
						bombsCurrent = new List<int>();

						// Each ToList makes its own copy of the same set, so spending from
						// bombsCurrent leaves bombsRegen as the untouched refill target.
						bombsRegen = BomsyData.bombSets[(GameMode)GameManager.instance.state.gameMode].ToList();
						bombsCurrent = BomsyData.bombSets[(GameMode)GameManager.instance.state.gameMode].ToList();
				}

				private void Start()
				{
						CycleStart();
				}

				public override void Attached()
				{
						token = entity.attachToken as GamePlayerToken;

						trajectoryRenderer.material.SetColor("_Color", trajectoryColors[GameManager.instance.state.environment]);

						if (entity.isOwner)
						{
								// Only the owner writes replicated state, so proxies get the count
								// through replication.
								state.hudBombCount = bombsCurrent[state.bombTypeCurrent];
						}
				}

				private void FixedUpdate()
				{
						DetectCycleConsumables();
				}

				private void CycleStart()
				{
						if (entity.isOwner)
						{
								CycleConsumables();
						}
				}

				#region Detection & State Setters
				private void DetectCycleConsumables()
				{
						if (entity.isOwner)
						{
								if (gamePlayer.input.ctrlCycleConsumablesButtonDown)
								{
										CycleConsumables();
								}
								if (gamePlayer.input.ctrlQuickSwapButtonDown)
								{
										QuickSwap();
								}
						}
				}

				/// <summary>
				/// This picks the next type that has stock or regenerates, wrapping around.
				/// Example: counts [0,2,0,3], regen all 0, current 1: index 2 is skipped and 3 is
				/// chosen. If the loop comes back to the current type, nothing changes. While type
				/// 12 is selected and still has stock, cycling is ignored.
				/// </summary>
				private void CycleConsumables()
				{
						if (!(state.bombTypeCurrent == 12 && bombsCurrent[12] > 0))
						{
								var _bombTypeNew = state.bombTypeCurrent;

								do
								{
										_bombTypeNew = (_bombTypeNew + 1) % bombsCurrent.Count;
								} while (_bombTypeNew != state.bombTypeCurrent && (bombsCurrent[_bombTypeNew] <= 0 && bombsRegen[_bombTypeNew] < 1));

								if (_bombTypeNew != state.bombTypeCurrent)
								{
										state.bombTypeCurrent = _bombTypeNew;
										state.hudBombCount = bombsCurrent[state.bombTypeCurrent];
								}
						}
				}

				/// <summary>
				/// This jumps straight to type 0, but only when that type regenerates.
				/// </summary>
				private void QuickSwap()
				{
						if (bombsRegen[0] > 0)
						{
								state.bombTypeCurrent = 0;
								state.hudBombCount = bombsCurrent[state.bombTypeCurrent];
						}
				}

				/// <summary>
				/// Aiming starts only when the blast jump cooldown has run out and the current type
				/// has stock.
				/// </summary>
				public void DetectAim()
				{
						if (gamePlayer.input.ctrlFireButtonDown || gamePlayer.input.ctrlFireMouseButtonDown)
						{
								if (gamePlayer.blastJump.blastJumpCooldownTimer <= 0 && bombsCurrent[state.bombTypeCurrent] > 0)
								{
										AimEnterEvent();
								}
						}
				}

				/// <summary>
				/// Because this only re-enters when not already aiming, holding fire through a
				/// blast jump cooldown starts the charge once the cooldown ends.
				/// </summary>
				public void DetectHoldingAim()
				{
						if (gamePlayer.input.ctrlFireButtonHeld || gamePlayer.input.ctrlFireMouseButtonHeld)
						{
								if (gamePlayer.blastJump.blastJumpCooldownTimer <= 0 && bombsCurrent[state.bombTypeCurrent] > 0 && !state.isAiming)
								{
										AimEnterEvent();
								}
						}
				}

				#endregion

				#region Aiming
				public void StartAim()
				{
						aimRoutine = StartCoroutine(AimRoutine());
						aimHangRoutine = StartCoroutine(AimHangRoutine());
				}

				/// <summary>
				/// This cancels aiming without firing. Unlike the natural end of AimRoutine, it
				/// spawns no bomb and raises no RecoilEnterEvent.
				/// </summary>
				public void StopAim()
				{
						if (isInAimRoutine)
						{
								StopCoroutine(aimRoutine);
								isInAimRoutine = false;
						}

						StopAimHang();

						state.isAiming = false;
						state.aimEnd();
						AimExitEvent();
						motor.gravityResult = motor.gravityDefault;
				}

				public void StopAimHang()
				{
						if (isInAimHangRoutine)
						{
								StopCoroutine(aimHangRoutine);
								isInAimHangRoutine = false;
						}
						motor.gravityResult = motor.gravityDefault;
				}

				/// <summary>
				/// The charge grows with held time. After 0.5 s the ratio is 0.5 and chargeForce is
				/// 22.5 + 0.5 × 18.75 = 31.875. The full-charge sound is sent once, the first frame
				/// the ratio reaches 1.
				/// </summary>
				IEnumerator AimRoutine()
				{
						isInAimRoutine = true;

						state.isAiming = true;
						state.aimStart();

						float _time = 0;
						bool _fullCharge = false;
						Vector2 _aimFinal = Vector2.zero;

						while ((gamePlayer.input.ctrlFireButtonHeld || gamePlayer.input.ctrlFireMouseButtonHeld))
						{
								state.chargeRatio = Mathf.Clamp((_time / chargeTime), 0, 1);

								if (state.chargeRatio == 1 && !_fullCharge)
								{
										_fullCharge = true;
										PlaySFXEntityEvent _fullChargeSFX = PlaySFXEntityEvent.Create(entity);
										_fullChargeSFX.sfxId = "sfx/Player_FullCharge";
										_fullChargeSFX.Send();
								}

								chargeForce = Mathf.Clamp(Mathf.Lerp(chargeForceMin, chargeForceMax, state.chargeRatio), chargeForceMin, chargeForceMax);

								if (gamePlayer.input.resultInputAim == Vector2.zero)
								{
										// With no aim input, the throw goes horizontally toward
										// the facing side.
										_aimFinal = !gamePlayer.state.directionFacing ? Vector2.left : Vector2.right;
								}
								else
								{
										_aimFinal = gamePlayer.input.resultInputAim;
								}

								state.aimDirection = Vector3.Normalize(_aimFinal);

								_time += Time.deltaTime;

								yield return null;
						}

						// If the stock is empty at release, this enters the blast jump instead.
						// That happens before chargeRatio is reset, so the blast jump's StateEnter
						// can still read the charge.
						if (bombsCurrent[state.bombTypeCurrent] < 1)
						{
								gamePlayer.StateManager(PlayerState.BlastJump);
						}

						if (bombsCurrent[state.bombTypeCurrent] > 0)
						{
								FireProjectile(Vector3.Normalize(_aimFinal));
								FireProjectileEvent();
						}

						state.aimEnd();
						AimExitEvent();

						state.isAiming = false;
						state.chargeRatio = 0;

						// This is raised only after a natural release, once the aim state has been
						// cleared.
						RecoilEnterEvent();

						isInAimRoutine = false;
				}

				/// <summary>
				/// This freezes motion and cuts gravity to 1.25 % for 0.5 s, then eases it back to
				/// default over 1 s. Halfway through the ease, gravity sits midway between the
				/// reduced and default values.
				/// </summary>
				IEnumerator AimHangRoutine()
				{
						isInAimHangRoutine = true;

						motor.velocity = Vector3.zero;
						// This scales whatever gravityResult holds at that moment, not
						// gravityDefault.
						motor.gravityResult *= 0.0125f;
						var _gravityAim = motor.gravityResult;

						yield return new WaitForSeconds(aimHangTime);

						var _time = 0f;
						var _normalizedTime = 0f;

						while (_time < aimHangLerpTime)
						{
								_normalizedTime = _time / aimHangLerpTime;

								motor.gravityResult = Mathf.Lerp(_gravityAim, motor.gravityDefault, _normalizedTime);

								_time += Time.deltaTime;

								yield return null;
						}

						motor.gravityResult = motor.gravityDefault;
						isInAimHangRoutine = false;
				}

				#endregion

				#region Recoil
				public void StartRecoil()
				{
						recoilRoutine = StartCoroutine(RecoilRoutine());
				}

				/// <summary>
				/// Gravity is zero for 0.2 s, then vertical speed is cleared and gravity climbs
				/// linearly back to default over 0.3 s. Only this uninterrupted path raises the
				/// exit events; StopRecoil just restores gravity.
				/// </summary>
				IEnumerator RecoilRoutine()
				{
						isInRecoilRoutine = true;

						motor.gravityResult = 0;

						yield return new WaitForSeconds(recoilHangTime);

						motor.velocity.y = 0;

						var _time = 0f;
						var _ratio = 0f;

						while (_time < recoilLerpTime)
						{
								_ratio = _time / recoilLerpTime;

								motor.gravityResult = Mathf.Lerp(0, motor.gravityDefault, _ratio);

								_time += Time.deltaTime;

								yield return null;
						}

						motor.gravityResult = motor.gravityDefault;

						RecoilExitEvent();
						RecoilNaturalExitEvent();

						isInRecoilRoutine = false;
				}

				public void StopRecoil()
				{
						if (isInRecoilRoutine)
						{
								StopCoroutine(recoilRoutine);
								isInRecoilRoutine = false;
						}

						motor.gravityResult = motor.gravityDefault;
				}
				#endregion				

				private void FireProjectile(Vector2 _direction)
				{
						var _pos = new Vector3(gamePlayer.cannonTransform.position.x, gamePlayer.cannonTransform.position.y, 0);
						var _cannonPos = new Vector3(gamePlayer.cannonBone.position.x, gamePlayer.cannonBone.position.y, 0);
						// A one-unit ray from the cannon bone detects geometry right in front of
						// the muzzle. The result is sent as the token's contact flag and, for type
						// 12, moves the spawn point.
						var _isHit = Physics.Raycast(_cannonPos, _direction, 1, trajectoryDetectionMask);

						Debug.DrawRay(_cannonPos, _direction * 1, Color.red, 10);

						PlaySFXEntityEvent _shotSFX = PlaySFXEntityEvent.Create(entity);

						_shotSFX.sfxId = "sfx/Player_Shoot";
						_shotSFX.Send();

						// Type 13 spawns no bomb, but its stock is still spent below.
						if (state.bombTypeCurrent != 13)
						{
								if (state.bombTypeCurrent == 12)
								{
										if (_isHit)
										{
												_pos = gamePlayer.rotationTransform.position;
										}
								}

								var _token = new BombToken();
								_token.entity = entity;
								_token.playerLocalId = token.playerLocalId;
								_token.playerMatchId = state.playerMatchId;
								_token.teamId = state.teamId;
								_token.velocity = _direction * chargeForce;
								_token.radiusSize = blastRadius;
								_token.contact = _isHit;
								_token.fired = true;

								BoltNetwork.Instantiate(BomsyData.bombPrefabs[state.bombTypeCurrent], _token, _pos, Quaternion.identity);
						}

						// If the fired type regenerates, every regenerating type loses one, and
						// each shot adds a second to the shared cooldown.
						if (bombsRegen[state.bombTypeCurrent] > 0)
						{
								for (int i = 0; i < bombsRegen.Count; i++)
								{
										if (bombsRegen[i] > 0)
										{
												bombsCurrent[i] = Mathf.Clamp(bombsCurrent[i] - 1, 0, bombsMax);
										}
								}
								// Both values grow together, so the progress shown drops back.
								// Example: one second left out of a total of 1, and another shot
								// makes it 2 left out of 2, so progress returns to 0.
								bombCooldownTimeLeft += bombCooldownTimeAdded;
								bombCooldownStartTime += bombCooldownTimeAdded;

								if (!isInBombCooldownRoutine)
								{
										StartCoroutine(BombCooldownRoutine());
								}
						}
						else
						{
								// A type that does not regenerate only spends its own stock, and
								// the selection moves on once it is empty.
								bombsCurrent[state.bombTypeCurrent] = Mathf.Clamp(bombsCurrent[state.bombTypeCurrent] - 1, 0, bombsMax);

								if (bombsCurrent[state.bombTypeCurrent] < 1)
								{
										CycleConsumables();
								}
						}

						state.hudBombCount = bombsCurrent[state.bombTypeCurrent];
				}

				/// <summary>
				/// Progress is (total − left) / total. Example: total 2 and left 1.5 gives 0.25 on
				/// the HUD. When it ends, each regenerating type is reset to its bombsRegen value,
				/// whatever it held before.
				/// </summary>
				IEnumerator BombCooldownRoutine()
				{
						isInBombCooldownRoutine = true;

						var _normalizedTime = 0f;

						while (bombCooldownTimeLeft > 0)
						{
								_normalizedTime = (bombCooldownStartTime - bombCooldownTimeLeft) / bombCooldownStartTime;
								state.hudBombCooldown = _normalizedTime;

								bombCooldownTimeLeft -= Time.deltaTime;
								yield return null;
						}

						state.hudBombCooldown = 1;
						bombCooldownStartTime = 0;

						for (int i = 0; i < bombsRegen.Count; i++)
						{
								if (bombsRegen[i] > 0)
								{
										bombsCurrent[i] = bombsRegen[i];
								}
						}

						state.hudBombCount = bombsCurrent[state.bombTypeCurrent];

						isInBombCooldownRoutine = false;
				}

				public void UpdateTrajectory(Vector3 _initialPosition, Vector3 _initialVelocity, Vector3 _gravity)
				{
						// The time step is one over the speed, so each step covers about one unit
						// at launch. At a speed of 25, the step is 0.04 s.
						float _timeStep = 1.0f / _initialVelocity.magnitude;
						List<Vector3> _trajectory = new List<Vector3>();
						Vector3 _position = _initialPosition;
						Vector3 _velocity = _initialVelocity;

						for (int i = 0; i < trajectorySteps; i++)
						{
								_trajectory.Add(_position);

								// Each step advances the point by constant-acceleration kinematics
								// and then updates the velocity.
								_position += _velocity * _timeStep + 0.5f * _gravity * _timeStep * _timeStep;
								_velocity += _gravity * _timeStep;
						}

						// Check for collisions between points using raycasts
						for (int i = 1; i < _trajectory.Count; i++)
						{
								Vector3 previousPoint = _trajectory[i - 1];
								Vector3 currentPoint = _trajectory[i];
								RaycastHit _hitInfo;
								bool _isHit = Physics.Linecast(previousPoint, currentPoint, out _hitInfo, trajectoryDetectionMask);

								if (_isHit)
								{
										// At the first blocked segment, the start point becomes
										// the hit point and all later points are dropped, so the
										// line ends at the surface.
										_trajectory[i - 1] = _hitInfo.point;
										_trajectory.RemoveRange(i, _trajectory.Count - i);
										break;
								}
						}

						trajectoryRenderer.positionCount = _trajectory.Count;
						trajectoryRenderer.SetPositions(_trajectory.ToArray());
				}

				/// <summary>
				/// Each peer that receives the event plays the sound on its own copy of the player.
				/// </summary>
				public override void OnEvent(PlaySFXEntityEvent evnt)
				{
						AudioManager.instance.PlaySFX(evnt.sfxId, gameObject);
				}
		}
}
