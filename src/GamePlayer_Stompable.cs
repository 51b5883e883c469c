/*
 * Lets a falling player bounce off a stompable object below it, and also makes the player
 * something others can stomp. DetectStompable, called from the swing and wall-jump states'
 * transition checks, casts a box downward. If it hits while the player is falling and not in
 * cooldown, it bounces this player up and calls StompLocal on the target. StompLocal takes health
 * from the stomped player and sends two events. A view entity event plays camera shake and squish
 * through OnEvent, and a global stomp event names the target and attacker. StompGlobal pushes the
 * player down only on the owning peer.
 */
using Bolt;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace balmy
{
    public class GamePlayer_Stompable : EntityEventListener<IGamePlayerState>, IStompable
    {
        GamePlayer gamePlayer;

        [SerializeField] LayerMask stompDetectionMask;

        const float stompForceUp = 12f;
        const float stompForceDown = 10f;
        const float stompCooldownDuration = 0.25f;

        CamShakeData stompCamShakeData;

        /// <summary>
        /// Stays true for 0.25 seconds after a bounce, so the same landing cannot bounce again on
        /// the following ticks.
        /// </summary>
        bool isInStompCooldownRoutine = false;

        float stompDetectSkinWidth = 0.2f;
        /// <summary>
        /// A zero height makes the cast a flat box, 0.6 wide and 2 deep, swept straight down.
        /// </summary>
        Vector3 stompDetectHalfExtents = new Vector3(0.3f, 0f, 1f);

        void Awake()
        {
            gamePlayer = GetComponent<GamePlayer>();
            StompAwake();
        }

        void StompAwake()
        {
            stompCamShakeData.strength = 0.1f;
            stompCamShakeData.decreaseFactor = 0f;
            stompCamShakeData.points = 3;
            stompCamShakeData.duration = 0.15f;
        }

        public void DetectStompable()
        {
            // The reach is the skin width plus the distance fallen in one fixed step. Falling at
            // 10 with a 0.02 step gives 0.2 + 0.2 = 0.4, so fast falls are not missed between
            // ticks.
            float distance = stompDetectSkinWidth + Mathf.Abs(gamePlayer.motor.velocity.y) * Time.fixedDeltaTime;
            bool stompHit = Physics.BoxCast(transform.position, stompDetectHalfExtents, Vector3.down, out RaycastHit stompDetectRaycastHit, Quaternion.identity, distance, stompDetectionMask);

            // Downward velocity is required, so a hit while rising or standing does not bounce.
            if (stompHit && gamePlayer.motor.velocity.y < 0f && !isInStompCooldownRoutine)
            {
                // Only the first collider the cast hits is checked, and a hit without an
                // IStompable does nothing.
                IStompable stompable = stompDetectRaycastHit.collider.GetComponent<IStompable>();
                if (stompable != null)
                {
                    if (stompable.IsCurrentlyStompable())
                    {
                        PlaySFXEntityEvent sfxRequest = PlaySFXEntityEvent.Create(entity);
                        sfxRequest.sfxId = "sfx/Player_Bounce";
                        sfxRequest.Send();

                        gamePlayer.motor.AddForce(Vector3.up * stompForceUp, true, ForcerId.None, gamePlayer.token.playerMatchId, true, false);
                        stompable.StompLocal(state.playerMatchId, state.teamId);

                        // StartCoroutine runs the routine up to its first yield at once, so the
                        // cooldown flag is already set when this call returns.
                        StartCoroutine(StompCooldownRoutine());
                    }
                }
            }
        }

        IEnumerator StompCooldownRoutine()
        {
            isInStompCooldownRoutine = true;

            yield return new WaitForSeconds(stompCooldownDuration);

            isInStompCooldownRoutine = false;
        }

        public bool IsCurrentlyStompable()
        {
            // Players can always be stomped.
            return true;
        }

        public void StompLocal(int _attackerId, int _teamId)
        {
            // Runs on the peer that detected the stomp and takes 10 health, with the attacker and
            // team attached.
            gamePlayer.health.AdjustHealthLocal(-10, _attackerId, _teamId, Vector3.down);

            IStompableStompViewEntityEvent stompViewRequest = IStompableStompViewEntityEvent.Create(entity);
            stompViewRequest.Send();

            IStompableStompEvent stompRequest = IStompableStompEvent.Create();
            stompRequest.targetEntity = entity;
            stompRequest.attackerId = _attackerId;
            stompRequest.Send();
        }

        public void StompGlobal(int _attackerId, int _teamId)
        {
            // Only the owner moves its own motor, so the downward push is applied once.
            if (entity.isOwner)
            {
                gamePlayer.motor.AddForce((Vector3.down * stompForceDown), true, ForcerId.None, _attackerId, false, true);
            }
        }

        public override void OnEvent(IStompableStompViewEntityEvent evnt)
        {
            StompView();
        }

        void StompView()
        {
            EventManager.ExplosionEvent(stompCamShakeData);

            gamePlayer.PlaySquishRoutine();
        }

        public BoltEntity GetEntity()
        {
            return entity;
        }
    }
}
