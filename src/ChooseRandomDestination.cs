/*
 * Writes a destination point to the blackboard. It takes the axis direction (up, down, left or
 * right) with the largest collision distance reported by the PhysicsController, casts a ray from
 * the drone along it, and clamps the hit point to a fixed play area. If the ray hits nothing, the
 * blackboard value is left unchanged, but the action still succeeds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

namespace balmy {
    public class ChooseRandomDestination : ActionTask {
        [BlackboardOnly]
        public BBParameter<Vector3> saveDestinationAs;

        private Drone drone;
        private PhysicsController physicsController;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector3 playerOffset = new Vector3(0.0f, 0.45f, 0.0f);
        /// <summary>
        /// Play-area bounds used for clamping: x within ±15 and y within ±8.
        /// </summary>
        private Vector2 destinationBoundsX = new Vector2(-15f, 15f);
        private Vector2 destinationBoundsY = new Vector2(-8f, 8f);

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            physicsController = agent.GetComponent<PhysicsController>();
            return null;
        }

        protected override void OnExecute() {
            var directions = new List<KeyValuePair<Vector3, float>>();
            directions.Add(new KeyValuePair<Vector3, float>(Vector3.up, physicsController.collisions.aboveDistance));
            directions.Add(new KeyValuePair<Vector3, float>(Vector3.down, physicsController.collisions.belowDistance));
            directions.Add(new KeyValuePair<Vector3, float>(Vector3.left, physicsController.collisions.leftDistance));
            directions.Add(new KeyValuePair<Vector3, float>(Vector3.right, physicsController.collisions.rightDistance));

            // Sorts in descending order by distance, so element 0 is the axis with the largest
            // reported distance.
            directions.Sort((x, y) => y.Value.CompareTo(x.Value));
            Vector3 direction = directions.ElementAt(0).Key;

            RaycastHit hit;
            // The ray starts at the drone's offset center and reaches 200 units.
            bool detectedHit = Physics.Raycast(agent.transform.position + droneOffset, direction, out hit, 200.0f);
            if (detectedHit) {
                // Clamps the hit point into bounds and flattens z to 0, e.g. a hit at (22, −3)
                // becomes (15, −3, 0).
                var x = Mathf.Clamp(hit.point.x, destinationBoundsX.x, destinationBoundsX.y);
                var y = Mathf.Clamp(hit.point.y, destinationBoundsY.x, destinationBoundsY.y);
                saveDestinationAs.value = new Vector3(x, y, 0.0f);
            }
            EndAction(true);
        }
    }
}
