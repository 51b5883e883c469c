/*
 * Charges for one second while aiming the drone at a blackboard position, then fires a
 * straight-line networked bomb toward it. The direction is recomputed every frame, so the shot
 * follows a moving blackboard value. Speed grows with the charge ratio, and after firing the
 * aiming state is reset. A frozen drone skips the shot, and the action always ends with success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Bolt;

namespace balmy {
    public class FireAtPosition : ActionTask {
        [BlackboardOnly]
        public BBParameter<Vector3> firePosition;
    
        private Drone drone;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector2 chargeForce = new Vector2(22.5f, 41.25f);
        private const float chargeTime = 1.0f;
        private Coroutine aimRoutine;

        private bool isInAimRoutine;

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            return null;
        }

        protected override void OnExecute() {
            if (drone.isFrozen) {
                EndAction(true);
                return;
            }
            StartCoroutine(AimRoutine());
        }

        System.Collections.IEnumerator AimRoutine() {
            isInAimRoutine = true;
            drone.inputIsAiming = true;
            var time = 0f;
            var charge = 0f;
            Vector3 direction = Vector3.zero;
            // The loop exits on the last frame before one second, so the charge ratio stays just
            // under 1, e.g. at time 0.9 the speed is 22.5 + 0.9 × 18.75 = 39.375.
            while (time < chargeTime) {
                // Breaks off early if the drone's network entity is detached; if that happens on
                // the first frame, direction and charge are still zero and the bomb launches with
                // zero velocity.
                if (drone == null || !drone.entity.isAttached) {
                    break;
                }
                drone.state.chargeRatio = Mathf.Clamp(time / chargeTime, 0.0f, 1.0f);
                charge = Mathf.Lerp(chargeForce.x, chargeForce.y, drone.state.chargeRatio);
                direction = Vector3.Normalize(firePosition.value - (agent.transform.position + droneOffset));
                drone.input = direction;
                time += Time.deltaTime;
                yield return null;
            }
            if (agent != null && agent.gameObject.activeInHierarchy) {
                drone.BombFired();
                var token = new BombToken();
                token.playerLocalId = drone.token.playerLocalId;
                token.playerMatchId = drone.state.playerMatchId;
                // Velocity is a straight line with no arc solving, unlike the lob aiming used for
                // targets.
                token.velocity = direction * charge;
                token.radiusSize = 0.45f;
                token.contact = false;
                token.teamId = drone.state.teamId;
                BoltNetwork.Instantiate(BoltPrefabs.Bomb_Default, token, drone.firePosition.position, Quaternion.identity);
                AudioManager.instance.PlaySFX("sfx/Player_Shoot", agent.gameObject);
                // The muzzle effect copies the cannon charge effect's rotation directly.
                ObjectPooler.GetFromPool("prefabs/2dfx/2dfx_CannonFire01", drone.firePosition.position, drone.cannonCharge2dfx.transform.rotation);
                drone.state.chargeRatio = 0.0f;
                drone.inputIsAiming = false;
                isInAimRoutine = false;
            }
            EndAction(true);
        }
    }
}
