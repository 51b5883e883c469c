using UnityEngine;
using UnityEngine.UI;

namespace balmy {

    /// <summary>
    /// Wall jump state for the bomb. Detection, StateEnter and Simulation are driven by
    /// GamePlayerBomb on the owner in FixedUpdate, so the timers count fixed ticks.
    /// </summary>
    public class GamePlayerBomb_WallJump : Bolt.EntityEventListener<IGamePlayerState> {

        private GamePlayerBomb gamePlayerBomb;
        //Detection
        private const float wallJumpDistanceThreshold = 0.15f;
        /// <summary>
        /// true pushes off to the right (+x), false to the left.
        /// </summary>
        [System.NonSerialized]
        public bool wallJumpDirection;

        //Wall Jump
        [System.NonSerialized]
        public UnityEngine.Vector2 wallJumpForceDefault = new Vector2 (3f, 6f);
        [System.NonSerialized]
        public UnityEngine.Vector2 wallJumpForceResult = new Vector2 (3f, 6f);
        /// <summary>
        /// For the first 6 ticks the push-off direction is forced. Over the remaining 18 ticks it
        /// blends into raw input.
        /// </summary>
        private const int wallJumpForceDuration = 6;
        private const int wallJumpDuration = 24;
        [System.NonSerialized]
        public int wallJumpTimer;
        [System.NonSerialized]
        public bool wallJumped;

        //Awake
        private void Awake () {
            gamePlayerBomb = GetComponent<GamePlayerBomb> ();
        }

        //Attached
        public override void Attached () {
            state.OnwallJump += OnWallJump;
        }

        //Detection
        public void Detection () {
            //Detection
            if (gamePlayerBomb.input.ctrlJumpButtonDown && !gamePlayerBomb.physicsController.collisions.below) {
                //Distance
                if (gamePlayerBomb.physicsController.collisions.leftDistance < wallJumpDistanceThreshold ||
                   gamePlayerBomb.physicsController.collisions.rightDistance < wallJumpDistanceThreshold) {
                    // Pushes away from the nearer wall. Equal distances give false, a push to the
                    // left.
                    wallJumpDirection = gamePlayerBomb.physicsController.collisions.rightDistance > gamePlayerBomb.physicsController.collisions.leftDistance;
                    //Transition
                    gamePlayerBomb.StateSwitcher (PlayerState.WallJump);
                }
            }
        }

        //State Enter
        public void StateEnter () {
            //Reset wall jump
            wallJumpTimer = 0;
            // Also reset when Detection re-enters this state, so chained wall jumps restart the
            // timer.
            wallJumped = false;

            //Trigger wall jump effects
            state.wallJump ();
        }

        //State Exit
        public void StateExit () {
            //Does not require anything to happen on state exit
        }

        //Simulation
        public void Simulation () {
            //Wall Jump Simulation
            WallJumpSimulation ();

            //Wall Jump Transitions
            TransitionDetection ();
        }

        //Transition Detection
        void TransitionDetection () {
            //Can only transition to wall jump & wall slide & idle run
            gamePlayerBomb.wallJump.Detection ();
            // A new wall jump can fire from inside a wall jump, which re-runs StateEnter.
            gamePlayerBomb.motor.DetectWallSlide ();
            gamePlayerBomb.motor.DetectIdleRun ();
        }

        //WallJumpSimulation
        void WallJumpSimulation () {
            //Transtion to airborne
            if (wallJumpTimer >= wallJumpDuration) {
                // The timer stops counting once this switch happens.
                gamePlayerBomb.StateSwitcher (PlayerState.Airborne);
            }
            //Wall jump simulation
            else {
                //Trigger wall jump if not already triggered
                if (!wallJumped) {
                    // Force is applied only on the first tick; later ticks only steer the input.
                    wallJumped = true;

                    //X - Apply one time only
                    gamePlayerBomb.motor.externalForceX = (wallJumpDirection == false ? -1f : 1f) * wallJumpForceResult.x;

                    //Y - Apply one time only
                    gamePlayerBomb.motor.velocity.y = wallJumpForceResult.y;
                }

                //Move in the opossite direction for a certain amount of frames then switch to raw input
                if (wallJumpTimer >= wallJumpForceDuration) {
                    // _transitionTime is a float, so the division below is not integer division.
                    float _transitionTime = wallJumpDuration - wallJumpForceDuration;
                    float _time = (wallJumpTimer - wallJumpForceDuration) / _transitionTime;
                    // For example, at timer 15, (15-6)/18 = 0.5 gives an even mix. The last tick,
                    // 23, reaches 17/18, so raw input never fully takes over before the switch to
                    // Airborne.
                    float _movementX = Mathf.Lerp (wallJumpDirection == false ? -1f : 1f, gamePlayerBomb.input.ctrlInputRaw.x, _time);
                    gamePlayerBomb.input.resultInputMovement = new Vector2 (_movementX, 0f);
                } else {
                    //We are forcing the opossite direction
                    gamePlayerBomb.input.resultInputMovement = new Vector2 (wallJumpDirection == false ? -1f : 1f, 0f);
                }

                //Tick wallJumpTimer
                wallJumpTimer++;
            }
        }

        //OnWallJump - Called for the first time so no need to check for state
        void OnWallJump () {
            // Runs on every peer from the wallJump trigger, so the sound plays everywhere.
            AudioManager.instance.PlaySFX ("sfx/Player_WallJump", gameObject);
        }

    }
}
