/*
 * Refreshes a blackboard destination toward the target while the drone is more than 5 units from
 * it. The point is clamped inside a play area of ±13 by ±6 with z set to 0. Within that range, the
 * previous destination is kept. The action succeeds when a target exists and fails when it is
 * null.
 */
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

namespace balmy {
    public class UpdateTargetDestination : ActionTask {
        [BlackboardOnly]
        public BBParameter<Transform> target;

        [BlackboardOnly]
        public BBParameter<Vector3> saveDestinationAs;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector3 playerOffset = new Vector3(0.0f, 0.45f, 0.0f);
        private Vector2 destinationBoundsX = new Vector2(-13f, 13f);
        private Vector2 destinationBoundsY = new Vector2(-6f, 6f);
        private const float closeEnoughThreshold = 5f;

        protected override void OnExecute() {
            if (target.value != null) {
                // Distance is measured between the drone's and target's offset centers, e.g. 6
                // units apart updates the destination, while 4 keeps the old one.
                if (Vector3.Distance(agent.transform.position + droneOffset, target.value.position + playerOffset) > closeEnoughThreshold) {
                    var x = Mathf.Clamp(target.value.position.x, destinationBoundsX.x, destinationBoundsX.y);
                    // Adds the player offset to y before clamping, e.g. a target at (20, 7) yields
                    // (13, 6, 0).
                    var y = Mathf.Clamp(target.value.position.y + playerOffset.y, destinationBoundsY.x, destinationBoundsY.y);
                    saveDestinationAs.value = new Vector3(x, y, 0.0f);
                }
                EndAction(true);
            }
            else {
                EndAction(false);
            }
        }
    }
}
