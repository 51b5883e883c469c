/*
 * Gives the bomb avatar an IHealth side so blasts and other damage sources can hit it.
 * AdjustHealthLocal broadcasts the hit as a global event and credits the damage to the attacker's
 * match stats. AdjustHealthGlobal ignores the amount and makes the owning peer raise the bomb's
 * explode trigger.
 */
using UnityEngine;

namespace balmy {

    public class GamePlayerBomb_Health : Bolt.EntityEventListener<IGamePlayerState>, IHealth {

        private GamePlayerBomb gamePlayerBomb;

        //Awake
        private void Awake () {
            gamePlayerBomb = GetComponent<GamePlayerBomb> ();
        }

        //AdjustHealthLocal
        public bool AdjustHealthLocal (int _healthDelta, int _attackerMatchId, int _attackerTeamId, Vector3 _force) {
            //Send Global Event
            IHealthAdjustHealthGlobalEvent _event = IHealthAdjustHealthGlobalEvent.Create ();
            _event.targetMatchId = gamePlayerBomb.token.playerMatchId;
            _event.targetEntity = entity;
            _event.attackerId = _attackerMatchId;
            _event.attackerTeamId = _attackerTeamId;
            _event.healthDelta = _healthDelta;
            _event.blastDirection = _force;
            _event.targetPosition = transform.position;
            _event.Send ();

            //Update Match Stats
            if (_attackerMatchId != -1 && LobbyPlayerRegistry.lobbyPlayers[_attackerMatchId].entity.isControllerOrOwner) {
                if (_healthDelta < 0) {
                    LobbyPlayerRegistry.lobbyPlayers[_attackerMatchId].state.matchStats.playerDamage += Mathf.Abs (_healthDelta);
                }
            }
            return true;
        }

        //AdjustHealthGlobal
        public void AdjustHealthGlobal (int _healthDelta, int _attackerMatchId, int _attackerTeamId, Vector3 _force) {
            // Any delta, even a positive one, makes the owner explode; hasExploded in
            // GamePlayerBomb stops repeat explosions.
            if (entity.isOwner) {
                //Explode
                state.ExplodeTrigger ();
            }
        }

        //GetPosition
        public Vector3 GetPosition () {
            return transform.position;
        }

        public BoltEntity GetEntity () {
            return entity;
        }

    }
}
