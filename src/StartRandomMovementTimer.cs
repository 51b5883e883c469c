/*
 * Starts the drone's random-movement timer routine and succeeds at once.
 */
using UnityEngine;
using NodeCanvas.Framework;

namespace balmy {
    public class StartRandomMovementTimer : ActionTask {
        private Drone drone;

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            return null;
        }

        protected override void OnExecute() {
            // The routine runs on the drone itself, so it continues after this action has ended.
            drone.StartRandomMovementTimeRoutine(true);
            EndAction(true);
        }
    }
}
