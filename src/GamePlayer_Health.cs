using Bolt;
using UnityEngine;

namespace balmy
{
		/// <summary>
		/// Applies damage and healing to a player in two steps. AdjustHealthLocal broadcasts the
		/// change as a global event, credits damage to a locally controlled attacker, and reports
		/// whether the hit would be lethal. AdjustHealthGlobal changes health only on the owner,
		/// skips friendly fire, diamond skin and game mode 2, and sends one death event when health
		/// first reaches the minimum. Health starts from the attach token.
		/// </summary>
		public class GamePlayer_Health : EntityEventListener<IGamePlayerState>, IHealth
		{
				private GamePlayerToken token;

				private GamePlayer gamePlayer;

				private const int healthMin = 0;
				private const int healthMax = 100;

				private void Awake()
				{
						gamePlayer = GetComponent<GamePlayer>();
				}

				public override void Attached()
				{
						token = entity.attachToken as GamePlayerToken;

						if (entity.isOwner)
						{
								state.health = token.health;
						}
				}

				#region Health
				public bool AdjustHealthLocal(int _healthDelta, int _attackerMatchId, int _attackerTeamId, Vector3 _force)
				{
						// The global event is sent even when this hit is blocked, so every
						// blocking rule has to be checked again where the event is received.
						var _friendlyFire = FriendlyFireCheck(_attackerTeamId, _attackerMatchId);

						IHealthAdjustHealthGlobalEvent _adjustHealthGlobalEvent = IHealthAdjustHealthGlobalEvent.Create();
						_adjustHealthGlobalEvent.targetMatchId = token.playerMatchId;
						_adjustHealthGlobalEvent.targetEntity = entity;
						_adjustHealthGlobalEvent.attackerId = _attackerMatchId;
						_adjustHealthGlobalEvent.attackerTeamId = _attackerTeamId;
						_adjustHealthGlobalEvent.healthDelta = _healthDelta;
						_adjustHealthGlobalEvent.blastDirection = _force;
						_adjustHealthGlobalEvent.targetPosition = transform.position;						
						_adjustHealthGlobalEvent.Send();		

						// Blocked hits report "not lethal" and credit no damage.
						if (_friendlyFire || state.diamondSkinIsActive || GameManager.instance.state.gameMode == 2)
						{
								return false;
						}

						// For count whoever hits the player
						if (_attackerMatchId != -1 && LobbyPlayerRegistry.lobbyPlayers[_attackerMatchId].entity.isControllerOrOwner && _healthDelta < 0)
						{
								LobbyPlayerRegistry.lobbyPlayers[_attackerMatchId].state.matchStats.playerDamage += Mathf.Abs(_healthDelta);
						}

						IHealthAdjustHealthViewEntityEvent _adjustHealthViewEvent = IHealthAdjustHealthViewEntityEvent.Create(entity);
						_adjustHealthViewEvent.damaged = _healthDelta < 0;
						_adjustHealthViewEvent.Send();

						// Example: 20 health and a delta of −25 gives −5, so this reports lethal.
						// The local health itself is not changed here.
						if (state.health + _healthDelta <= 0)
						{
								return true;
						}

						return false;
				}

				public void AdjustHealthGlobal(int _healthDelta, int _attackerMatchId, int _attackerTeamId, Vector3 _force)
				{
						if (entity.isOwner)
						{
								if (state.diamondSkinIsActive)
								{
										if (token.playerLocalId == 0 && _healthDelta < 0)
										{
												// The stat gains the negative delta, so it counts
												// downward for damage absorbed by the first local
												// player.
												SteamStatsAndAchievements.instance.statDiamondSkinDamage += _healthDelta;
										}
								}
								else if (GameManager.instance.state.gameMode != 2 && !FriendlyFireCheck(_attackerTeamId, _attackerMatchId))
								{
										state.health += _healthDelta;

										// Checking for the Dead state means a player who is
										// already dead triggers no second death event.
										if (gamePlayer.playerState != PlayerState.Dead && state.health <= healthMin)
										{
												GamePlayerDeathEvent _deathEvent = GamePlayerDeathEvent.Create();
												_deathEvent.playerMatchId = state.playerMatchId;
												_deathEvent.attackerId = _attackerMatchId;
												_deathEvent.teamId = _attackerTeamId;
												_deathEvent.position = transform.position;
												_deathEvent.targetEntity = entity;
												_deathEvent.ragdollForce = _force;
												_deathEvent.Send();
										}
								}
						}
				}

				/// <summary>
				/// A hit counts as friendly fire only when friendly fire is off, the teams match
				/// and the attacker is someone else. A player's own bombs therefore always count.
				/// </summary>
				private bool FriendlyFireCheck(int _attackerTeamId, int _attackerMatchId)
				{
						return !GameManager.instance.state.friendlyFireEnabled && _attackerTeamId == token.teamId
								&& _attackerMatchId != state.playerMatchId;
				}

				public Vector3 GetPosition()
				{
						return transform.position + new Vector3(0, .45f, 0); // Tops of hats, hardcoded for simplicity
				}

				public BoltEntity GetEntity()
				{
						return entity;
				}

				#endregion
		}
}
