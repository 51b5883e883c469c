/*
 * Waits a random time between waitTime.x and waitTime.y seconds, then succeeds.
 */
using UnityEngine;
using NodeCanvas.Framework;

namespace balmy {
    public class RndWait : ActionTask {
        public Vector2 waitTime = new Vector2(0.0f, 0.5f);

        private float rndWaitTime;

        protected override void OnExecute() {
            rndWaitTime = Random.Range(waitTime.x, waitTime.y);
        }

        protected override void OnUpdate() {
            // elapsedTime is measured by the task framework from execution, so a rolled value of 0
            // ends the task on its first update.
            if (elapsedTime >= rndWaitTime) {
                EndAction(true);
            }
        }
    }
}
