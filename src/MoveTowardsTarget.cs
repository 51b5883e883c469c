/*
 * Points the drone's input at the blackboard target's offset position as a unit vector and
 * succeeds immediately.
 */
using UnityEngine;
using NodeCanvas.Framework;

namespace balmy {
    public class MoveTowardsTarget : ActionTask {
        [BlackboardOnly]
        public BBParameter<Transform> target;

        private Drone drone;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector3 playerOffset = new Vector3(0.0f, 0.45f, 0.0f);

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            return null;
        }

        protected override void OnExecute() {
            var origin = agent.transform.position + droneOffset;
            // Requires a non-null target on the blackboard; there is no guard here.
            var target = this.target.value.position + playerOffset;
            Vector3 direction = Vector3.Normalize(target - origin);
            drone.input = direction;
            EndAction(true);
        }
    }
}
