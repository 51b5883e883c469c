/*
 * Gives a drone a chance to sidestep enemy bombs. It gathers colliders on the bomb layer within 3
 * units, and for each one belonging to another team it rolls a 37.5% chance. On the first success
 * it pushes the drone away from that bomb and stops checking. The action always succeeds.
 */
using UnityEngine;
using NodeCanvas.Framework;

namespace balmy {
    public class Dodge : ActionTask {
        private Drone drone;
        public LayerMask bombLayerMask;

        private Vector3 droneOffset = new Vector3(0.0f, 0.35442f, 0.0f);
        private Vector3 playerOffset = new Vector3(0.0f, 0.45f, 0.0f);
        private const float dodgeDetectionRadius = 3f;
        private const float dodgeForce = 4.5f;
        private const float dodgeChance = 0.375f;

        protected override string OnInit() {
            drone = agent.GetComponent<Drone>();
            return null;
        }

        protected override void OnExecute() {
            Vector3 position = agent.transform.position + droneOffset;
            Collider[] colliders = Physics.OverlapSphere(position, dodgeDetectionRadius, bombLayerMask);
            foreach (Collider collider in colliders) {
                IBomb bomb = collider.GetComponent<IBomb>();
                // The roll happens per enemy bomb, so several nearby bombs raise the overall
                // chance of dodging.
                if (bomb != null && bomb.GetTeamId() != drone.state.teamId && UnityEngine.Random.Range(0.0f, 1.0f) < dodgeChance) {
                    // Each axis gets a random weight of 0 to 1, signed to point away from the
                    // bomb, e.g. a bomb below and to the left gives a push up and to the right.
                    // Mathf.Sign treats 0 as positive.
                    float x = UnityEngine.Random.Range(0.0f, 1.0f) * Mathf.Sign(position.x - collider.transform.position.x);
                    float y = UnityEngine.Random.Range(0.0f, 1.0f) * Mathf.Sign(position.y - collider.transform.position.y);
                    Vector3 direction = Vector3.Normalize(new Vector3(x, y, 0.0f));
                    drone.AddForce(direction * dodgeForce, true, ForcerId.None, drone.token.playerMatchId, false, false);
                    break;
                }
            }
            EndAction(true);
        }
    }
}
