/*
 * Picks a target for the drone and records on the blackboard whether it is in line of sight.
 * Candidates are every Player-tagged object except the drone itself and its teammates, plus every
 * Enemy-tagged object, sorted nearest first. Box casts are made toward each in that order, and the
 * first one hit directly, beyond the minimum range, is chosen as visible. If none qualify, the
 * nearest candidate is chosen and marked not visible. The action fails only when no candidates
 * exist.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

namespace balmy {
    public class ChooseTarget : ActionTask {
        [BlackboardOnly]
        public BBParameter<Transform> saveTargetAs;

        [BlackboardOnly]
        public BBParameter<bool> saveTargetIsVisibileAs;

        private Drone drone;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector3 playerOffset = new Vector3(0.0f, 0.45f, 0.0f);
        /// <summary>
        /// Half size of the box swept toward candidates, and the accepted hit distance range: hits
        /// at 1 unit or closer are rejected, and the cast reaches 50.
        /// </summary>
        private Vector3 detectionHalfExtents = new Vector3(0.2f, 0.2f, 1f);
        private Vector2 detectionDistanceRange = new Vector2(1f, 50f);

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            return null;
        }

        protected override void OnExecute() {
            var targetData = GetTargetData();

            if (targetData.Count > 0) {
                ChooseAppropriateTarget(targetData);
                EndAction(true);
            }
            else {
                EndAction(false);
            }
        }

        private List<KeyValuePair<GameObject, float>> GetTargetData() {
             var data = new List<KeyValuePair<GameObject, float>>();
            var targets = new List<GameObject>();
            List<GameObject> players = GameObject.FindGameObjectsWithTag("Player").ToList();
            List<GameObject> enemies = GameObject.FindGameObjectsWithTag("Enemy").ToList();
            for (int i = 0; i < players.Count; i++) {
                bool ignoreDrone = false;
                // Filters out the drone itself, which also carries the Player tag.
                if (players[i] == agent.gameObject) {
                    ignoreDrone = true;
                }
                bool ignoreTeamMate = false;
                IPlayer player = players[i].GetComponent<IPlayer>();
                // Player-tagged objects without an IPlayer component are kept, since no team can
                // be compared.
                if (player != null) {
                    if (player.GetTeamId() == drone.state.teamId) {
                        ignoreTeamMate = true;
                    }
                }
                if (!ignoreDrone && !ignoreTeamMate) {
                    targets.Add(players[i]);
                }
            }

            // Enemy-tagged objects are added with no team check.
            for (int i = 0; i < enemies.Count; i++) {
                targets.Add(enemies[i]);
            }

            for (int i = 0; i < targets.Count; i++) {
                // Distance runs from the drone's offset center to the target's pivot, without the
                // player offset used for aiming.
                var distance = Vector3.Distance(agent.transform.position + droneOffset, targets[i].transform.position);
                data.Add(new KeyValuePair<GameObject, float>(targets[i], distance));
            }

            if (data.Count > 1) {
                data.Sort((x, y) => x.Value.CompareTo(y.Value));
            }

            return data;
        }

        /// <summary>
        /// Precondition: the list is non-empty and sorted nearest first, as GetTargetData returns
        /// it.
        /// </summary>
        private void ChooseAppropriateTarget(List<KeyValuePair<GameObject, float>> _targetData) {
            var origin = agent.transform.position + droneOffset;
            bool foundVisibleTarget = false;
            for (int i = 0; i < _targetData.Count; i++) {
                Vector3 destination = _targetData.ElementAt(i).Key.transform.position + playerOffset;
                Vector3 direction = Vector3.Normalize(destination - origin);
                RaycastHit hit;
                bool detectedHit = Physics.BoxCast(origin, detectionHalfExtents, direction, out hit, Quaternion.identity, detectionDistanceRange.y);
                if (detectedHit) {
                    // The hit must be on the candidate's own GameObject; a collider on a child
                    // object or anything in between does not count as visible.
                    if (hit.collider.gameObject == _targetData.ElementAt(i).Key && hit.distance > detectionDistanceRange.x) {
                        saveTargetAs.value = _targetData.ElementAt(i).Key.transform;
                        saveTargetIsVisibileAs.value = true;
                        foundVisibleTarget = true;
                        break;
                    }
                }
            }
            if (!foundVisibleTarget) {
                saveTargetIsVisibileAs.value = false;
                // Falls back to the nearest candidate, since the list is sorted by distance.
                saveTargetAs.value = _targetData.ElementAt(0).Key.transform;
            }
        }
    }
}
