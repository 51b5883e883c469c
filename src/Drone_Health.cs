/*
 * Applies damage and healing to a networked drone in two steps. AdjustHealthLocal filters friendly
 * fire, credits attacker damage stats and broadcasts a global event and a view event.
 * AdjustHealthGlobal changes health only on the entity owner, and it raises a death event when
 * health crosses to zero. The starting health comes from the attach token.
 */
using UnityEngine;
using Bolt;

namespace balmy
{
	public class Drone_Health : EntityEventListener<IDroneState>, IHealth
	{
		GamePlayerToken token;

		public override void Attached()
		{
			token = (GamePlayerToken)entity.attachToken;

			state.health = token.health;
		}

		public bool AdjustHealthLocal(int _healthDelta, int _attackerId, int _attackerTeamId, Vector3 _force)
		{
			// Friendly Fire
			if (GameManager.instance.state.friendlyFireEnabled == false)
			{
				// When friendly fire is off, a teammate's hit is ignored. Self-damage still
				// applies because the attacker id matches the drone's own id.
				if ((_attackerTeamId == token.teamId) && (_attackerId != state.playerMatchId))
				{
					return false;
				}
			}

			// An id of -1 means there is no attacker. Damage is credited only on the peer that
			// controls or owns the attacker, so it is counted once.
			if (_attackerId != -1 && LobbyPlayerRegistry.lobbyPlayers[_attackerId].entity.isControllerOrOwner == true && _healthDelta < 0)
			{
				LobbyPlayerRegistry.lobbyPlayers[_attackerId].state.matchStats.playerDamage += Mathf.Abs(_healthDelta);
			}

			IHealthAdjustHealthGlobalEvent _globalEvent = IHealthAdjustHealthGlobalEvent.Create();
			_globalEvent.targetMatchId = token.playerMatchId;
			_globalEvent.targetEntity = entity;
			_globalEvent.attackerId = _attackerId;
			_globalEvent.attackerTeamId = _attackerTeamId;
			_globalEvent.healthDelta = _healthDelta;
			_globalEvent.blastDirection = _force;
			_globalEvent.targetPosition = transform.position;
			_globalEvent.Send();

			IHealthAdjustHealthViewEntityEvent _viewEvent = IHealthAdjustHealthViewEntityEvent.Create(entity);
			_viewEvent.damaged = _healthDelta < 0;
			_viewEvent.Send();

			// Predicts lethality from current health without changing it. For example, health 10
			// with a delta of -15 returns true.
			if ((state.health + _healthDelta) <= 0)
			{
				return true;
			}
			return false;
		}

		public void AdjustHealthGlobal(int _healthDelta, int _attackerId, int _attackerTeamId, Vector3 _blastDirection)
		{
			// It's SUPER important that drone base methods are ONLY ever called
			// by the owner of the entity or the server
			if (entity.isOwner == true)
			{
				state.health += _healthDelta;

				// Fires only on the crossing. For example, 10 minus 15 gives -5, and the previous
				// value of 10 was above zero, so later hits at or below zero send nothing.
				if (state.health <= 0 && state.health - _healthDelta > 0)
				{
					GamePlayerDeathEvent _event = GamePlayerDeathEvent.Create();
					_event.playerMatchId = state.playerMatchId;
					_event.attackerId = _attackerId;
					_event.teamId = _attackerTeamId;
					_event.position = transform.position;
					_event.targetEntity = entity;
					_event.ragdollForce = _blastDirection;
					_event.Send();
				}
			}
		}

		public Vector3 GetPosition()
		{
			// Reports a point 0.45 units above the drone's origin.
			return transform.position + new Vector3(0f, 0.45f, 0f);
		}

		public BoltEntity GetEntity()
		{
			return entity;
		}
	}
}
