/*
 * Chooses a spot to mine toward the target. It first starts the drone's mining timer, then box
 * casts from the drone toward the target. The first surface hit becomes the mine position, and a
 * point 2.5 units back toward the drone becomes the position to mine from. It fails if the cast
 * reaches 200 units without a hit.
 */
using UnityEngine;
using NodeCanvas.Framework;

namespace balmy {
    public class FindMiningPosition : ActionTask {
        [BlackboardOnly]
        public BBParameter<Transform> target;

        [BlackboardOnly]
        public BBParameter<Vector3> mineFromPosition;

        [BlackboardOnly]
        public BBParameter<Vector3> minePosition;

        private Drone drone;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector3 playerOffset = new Vector3(0.0f, 0.45f, 0.0f);
        private Vector3 detectionHalfExtents = new Vector3(0.15f, 0.15f, 1f);
        private const float safeDistance = 2.5f;

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            return null;
        }

        protected override void OnExecute() {
            // The mining timer starts before the cast, so it runs even when the action then fails.
            drone.StartMiningTimeRoutine(true);
            var origin = agent.transform.position + droneOffset;
            // Reads the target without a null check; a target must be set on the blackboard
            // beforehand.
            var target = this.target.value.position + playerOffset;
            Vector3 direction = Vector3.Normalize(target - origin);
            RaycastHit hit;
            if (!Physics.BoxCast(origin, detectionHalfExtents, direction, out hit, Quaternion.identity, 200.0f)) {
                EndAction(false);
                return;
            }
            // Steps back along the cast direction so the drone stands off from the surface it will
            // fire at.
            mineFromPosition.value = hit.point + (-direction * safeDistance);
            minePosition.value = hit.point;
            EndAction(true);
        }
    }
}
