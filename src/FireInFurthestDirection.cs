/*
 * Fires a bomb along whichever axis direction has the largest collision distance reported by the
 * PhysicsController. The direction is fixed once at execution, and the drone's input is held on it
 * for up to one second while charge builds. A networked bomb is then spawned with that direction
 * times the charge speed. This variant reaches a higher top speed, 60, and plays no sound. A
 * frozen drone skips the shot, and the action always succeeds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using Bolt;

namespace balmy {
    public class FireInFurthestDirection : ActionTask {
        private Drone drone;
        private PhysicsController physicsController;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector2 destinationBoundsX = new Vector2(-15f, 15f);
        private Vector2 destinationBoundsY = new Vector2(-8f, 8f);
        /// <summary>
        /// Speed range up to 60, e.g. a charge ratio of 0.5 gives 22.5 + 0.5 × 37.5 = 41.25.
        /// </summary>
        private Vector2 chargeForce = new Vector2(22.5f, 60f);
        private const float chargeTime = 1.0f;
        private Coroutine aimRoutine;

        private bool isInAimRoutine;

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            physicsController = agent.GetComponent<PhysicsController>();
            return null;
        }

        protected override void OnExecute() {
            if (drone.isFrozen) {
                EndAction(true);
                return;
            }
            // GetDirection is evaluated here once, so walls moving during the charge do not change
            // the shot.
            StartCoroutine(AimRoutine(GetDirection()));
        }

        private Vector3 GetDirection() {
            var directions = new List<KeyValuePair<Vector3, float>>();
            directions.Add(new KeyValuePair<Vector3, float>(Vector3.up, physicsController.collisions.aboveDistance));
            directions.Add(new KeyValuePair<Vector3, float>(Vector3.down, physicsController.collisions.belowDistance));
            directions.Add(new KeyValuePair<Vector3, float>(Vector3.left, physicsController.collisions.leftDistance));
            directions.Add(new KeyValuePair<Vector3, float>(Vector3.right, physicsController.collisions.rightDistance));

            // Sorts descending so the first entry is the axis with the largest distance.
            directions.Sort((x, y) => y.Value.CompareTo(x.Value));
            return directions.ElementAt(0).Key;
        }

        private System.Collections.IEnumerator AimRoutine(Vector3 _direction) {
            isInAimRoutine = true;
            drone.inputIsAiming = true;
            var time = 0f;
            var charge = 0f;
            while (time < chargeTime) {
                // A detached network entity stops charging early, and the shot is taken with
                // whatever charge has built up.
                if (!drone.entity.isAttached) {
                    break;
                }
                drone.state.chargeRatio = Mathf.Clamp(time / chargeTime, 0.0f, 1.0f);
                charge = Mathf.Lerp(chargeForce.x, chargeForce.y, drone.state.chargeRatio);
                drone.input = _direction;
                time += Time.deltaTime;
                yield return null;
            }
            // Unlike the other firing tasks, this reads agent without a null check.
            if (agent.gameObject.activeInHierarchy) {
                drone.BombFired();
                var token = new BombToken();
                token.playerLocalId = drone.token.playerLocalId;
                token.playerMatchId = drone.state.playerMatchId;
                token.velocity = _direction * charge;
                token.radiusSize = 0.45f;
                token.contact = false;
                token.teamId = drone.state.teamId;
                BoltNetwork.Instantiate(BoltPrefabs.Bomb_Default, token, drone.firePosition.position, Quaternion.identity);
                ObjectPooler.GetFromPool("prefabs/2dfx/2dfx_CannonFire01", drone.firePosition.position, drone.cannonCharge2dfx.transform.rotation);
                drone.state.chargeRatio = 0.0f;
                drone.inputIsAiming = false;
                isInAimRoutine = false;
            }
            EndAction(true);
        }
    }
}
