/*
 * Drives a drone's lob shot at a blackboard target over several frames. When executed, it starts a
 * coroutine that charges the shot and tries each frame to solve a ballistic arc to a slightly
 * jittered point near the target. It steers the drone's input along that arc, or straight at the
 * target when no arc exists. Once an arc is found after the minimum aim time, or the maximum time
 * runs out, it spawns a networked bomb with the chosen velocity, plays sound and muzzle effects,
 * and resets the drone's aiming state. The action always ends with success.
 */
using System;
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Bolt;

namespace balmy {
    public class AimFire : ActionTask {
        [BlackboardOnly]
        public BBParameter<Transform> target;

        private Drone drone;

        /// <summary>
        /// Vertical offsets shifting the drone's and target's pivot positions toward the points
        /// that aiming is measured between.
        /// </summary>
        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector3 playerOffset = new Vector3(0.0f, 0.45f, 0.0f);
        private const float missOffset = 1.0f;
        private const float chargeTime = 1.0f;
        /// <summary>
        /// Minimum (x) and maximum (y) aim time in seconds: an arc solution is only accepted once x
        /// has elapsed, and the loop gives up at y.
        /// </summary>
        private Vector2 aimDuration = new Vector2(0.5f, 1.2f);
        /// <summary>
        /// Launch speed range; the charge ratio interpolates from x at zero charge to y at full
        /// charge.
        /// </summary>
        private Vector2 chargeForce = new Vector2(22.5f, 41.25f);
        private Coroutine aimRoutine;

        private bool isInAimRoutine;

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            return null;
        }

        protected override void OnExecute() {
            // A frozen drone does not fire; the action succeeds at once so the graph moves on.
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
            Vector3 launchForce = Vector3.zero;
            bool getLaunchForce = false;
            bool foundLaunchInfo = false;
            // Each frame: charge builds, the target point is re-jittered, and an arc is attempted;
            // between 0.5s and 1.2s the first frame with a solvable arc ends the loop and fires.
            while (agent != null && time < aimDuration.y) {
                if (target.value == null || !drone.entity.isAttached) {
                    break;
                }
                // Charge ratio rises linearly over one second and then holds, e.g. time 0.5 gives
                // ratio 0.5 and charge 22.5 + 0.5 × 18.75 = 31.875.
                drone.state.chargeRatio = Mathf.Clamp(time / chargeTime, 0.0f, 1.0f);
                charge = Mathf.Lerp(chargeForce.x, chargeForce.y, drone.state.chargeRatio);
                // Random offsets of 0 to 1 unit, in positive x and y only, are added to the aim
                // point, so shots scatter up and to one side.
                float xOffset = UnityEngine.Random.Range(0.0f, missOffset);
                float yOffset = UnityEngine.Random.Range(0.0f, missOffset);
                Vector3 targetPosition = target.value.position + new Vector3(xOffset, yOffset, 0.0f);
                Vector3 launchDirection;
                getLaunchForce = GetLaunchForce(drone.firePosition.position, targetPosition + playerOffset, charge, out launchForce, out launchDirection);
                
                if (getLaunchForce && time >= aimDuration.x) {
                    foundLaunchInfo = true;
                    break;
                }

                if (getLaunchForce) {
                    drone.input = launchDirection;
                }
                else {
                    // With no reachable arc, the drone still points straight at the target so its
                    // visible aim follows it.
                    drone.input = Vector3.Normalize(target.value.position + playerOffset - (agent.transform.position + droneOffset));
                }
                time += Time.deltaTime;
                yield return null;
            }
            // Without an accepted arc, the bomb is thrown in a straight line toward the target at
            // the current charge speed.
            if (agent != null && target.value != null && !foundLaunchInfo) {
                Vector3 direction = Vector3.Normalize(target.value.position + playerOffset - (agent.transform.position + droneOffset));
                launchForce = direction * charge;
            }
            // Firing and the aiming-state reset only happen while the agent's object is active;
            // EndAction runs either way.
            if (agent != null && agent.gameObject.activeInHierarchy) {
                drone.BombFired();
                var token = new BombToken();
                token.playerLocalId = drone.token.playerLocalId;
                token.playerMatchId = drone.state.playerMatchId;
                token.velocity = launchForce;
                token.radiusSize = 0.45f;
                token.contact = false;
                token.teamId = drone.state.teamId;
                BoltNetwork.Instantiate(BoltPrefabs.Bomb_Default, token, drone.firePosition.position, Quaternion.identity);
                AudioManager.instance.PlaySFX("sfx/Player_Shoot", agent.gameObject);
                // The muzzle effect is turned to face the drone's last direction (0 or 180 degrees
                // about y) and keeps the cannon effect's z tilt.
                Quaternion flipState = Quaternion.Euler(0.0f, drone.directionLast ? 0.0f : 180.0f, drone.cannonCharge2dfx.transform.rotation.eulerAngles.z);
                ObjectPooler.GetFromPool("prefabs/2dfx/2dfx_CannonFire01", drone.firePosition.position, flipState);
                drone.state.chargeRatio = 0.0f;
                drone.inputIsAiming = false;
                isInAimRoutine = false;
            }
            EndAction(true);
        }

        /// <summary>
        /// Solves the standard projectile formula tan θ = (v² ± √(v⁴ − g(g·x² + 2·y·v²))) / (g·x),
        /// with g = −40, for a fixed speed. It returns false with zero outputs when the
        /// discriminant is negative. Example: v = 22.5, x = −10, y = 0 gives 256289 − 160000 ≥ 0,
        /// so an arc exists; at x = −20 the subtracted term is 640000, so none exists. The start is
        /// raised by 1 and the target by 0.45 before offsets are taken.
        /// </summary>
        bool GetLaunchForce(Vector3 _startPosition, Vector3 _targetPosition, float _chargeForce, out Vector3 _force, out Vector3 _direction) {
            float launchAngle; // in radians
            
            float launchForce = _chargeForce;
            float gravity = -40.0f;

            float yOffset;
            float xOffset;
            bool flip = _targetPosition.x > _startPosition.x ? true : false;
            if (flip) {
                xOffset = _startPosition.x - _targetPosition.x;
                yOffset = _startPosition.y + 1.0f - (_targetPosition.y + 0.45f);
            }
            else {
                xOffset = _startPosition.x - _targetPosition.x;
                yOffset = _startPosition.y + 1.0f - (_targetPosition.y + 0.45f);
            }

            // Yaw of 0 aims along +x and 180 along −x, so the same pitch angle can serve targets
            // on either side.
            float launchAngleFlipState = flip ? 0.0f : 180.0f;
            float inSquareRoot = Mathf.Pow(launchForce, 4.0f) - gravity * (gravity * Mathf.Pow(xOffset, 2.0f) + 2.0f * yOffset * Mathf.Pow(launchForce, 2.0f));

            if (inSquareRoot >= 0.0f) {
                // found a valid launch angle.
                var angle1 = Mathf.Atan((Mathf.Pow(launchForce, 2.0f) - Mathf.Sqrt(inSquareRoot)) / (gravity * xOffset));
                var angle2 = Mathf.Atan((Mathf.Pow(launchForce, 2.0f) + Mathf.Sqrt(inSquareRoot)) / (gravity * xOffset));
                // For a target to the right the smaller root is used; otherwise the larger one is.
                // In degrees the angle is negated on the left-hand side to match the flipped yaw.
                if (flip) {
                    launchAngle = angle1 <= angle2 ? angle1 : angle2;
                }
                else {
                    launchAngle = angle2 <= angle1 ? angle1 : angle2;
                }
                float finalLaunchAngle = flip ? launchAngle * Mathf.Rad2Deg : -launchAngle * Mathf.Rad2Deg;

                Quaternion rotation = Quaternion.Euler(0.0f, launchAngleFlipState, finalLaunchAngle);
                // A temporary GameObject is rotated so its transform.right yields the launch
                // direction; it is destroyed right after.
                var obj = new GameObject();
                obj.transform.rotation = rotation;
                _direction = obj.transform.right;
                _force = _direction * launchForce;
                UnityEngine.Object.Destroy(obj);
                return true;
            }
            _direction = Vector3.zero;
            _force = Vector3.zero;
            return false;
        }
    }
}
