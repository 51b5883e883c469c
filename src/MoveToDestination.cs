/*
 * Steers the drone by setting its input to the unit vector from its offset center toward the
 * blackboard destination, then succeeds at once.
 */
using UnityEngine;
using NodeCanvas.Framework;

namespace balmy {
    public class MoveToDestination : ActionTask {
        [BlackboardOnly]
        public BBParameter<Vector3> destination;

        private Drone drone;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector3 playerOffset = new Vector3(0.0f, 0.45f, 0.0f);

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            return null;
        }

        protected override void OnExecute() {
            // Vector3.Normalize returns zero for a near-zero vector, so a drone already at the
            // destination gets no input.
            Vector3 direction = Vector3.Normalize(destination.value - (agent.transform.position + droneOffset));
            drone.input = direction;
            EndAction(true);
        }
    }
}
