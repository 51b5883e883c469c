/*
 * Runs the wall jump state. A jump press with no ground below and a wall close by launches the
 * player away from the nearer wall. Input is first forced away from the wall, then control blends
 * back to the stick. Detection picks the direction and requests the WallJump state. StateEnter
 * applies the launch and fires the networked wallJump trigger, whose callback OnWallJump plays a
 * sound and dust. Simulation advances a tick timer, runs other states' detections, and after 24
 * ticks switches to Airborne.
 */
using Bolt;
using UnityEngine;

namespace balmy
{
    public class GamePlayer_WallJump : EntityEventListener<IGamePlayerState>
    {
        GamePlayer gamePlayer;

        /// <summary>
        /// Distance to a wall, on either side, under which a jump counts as a wall jump.
        /// </summary>
        const float wallJumpDistanceThreshold = 0.15f;

        [System.NonSerialized] public bool wallJumpDirection; // false = left, true = right
        const int wallJumpForceDuration = 6;
        const int wallJumpDuration = 24;
        [System.NonSerialized] public int wallJumpTimer;
        [System.NonSerialized] public Vector2 wallJumpForceDefault = new Vector2(3.0f, 12.75f);
        [System.NonSerialized] public Vector2 wallJumpForceResult = new Vector2(3.0f, 12.75f);

        void Awake()
        {
            gamePlayer = GetComponent<GamePlayer>();
        }

        public override void Attached()
        {
            state.OnwallJump += OnWallJump;
        }

        public void Detection()
        {
            // Only while not touching ground below.
            if (gamePlayer.input.ctrlJumpButtonDown && !gamePlayer.physicsController.collisions.below)
            {
                if (gamePlayer.physicsController.collisions.leftDistance < wallJumpDistanceThreshold ||
                    gamePlayer.physicsController.collisions.rightDistance < wallJumpDistanceThreshold)
                {
                    // Jumps away from the nearer wall: left 0.05 and right 3 gives true, a push to
                    // the right. Equal distances give false.
                    wallJumpDirection = gamePlayer.physicsController.collisions.rightDistance > gamePlayer.physicsController.collisions.leftDistance;
                    gamePlayer.StateManager(PlayerState.WallJump);
                }
            }
        }

        public void StateEnter()
        {
            wallJumpTimer = 0;
            gamePlayer.state.wallJump();

            // The horizontal push goes through the motor's external force, while vertical speed is
            // set directly to 12.75.
            gamePlayer.motor.externalForceX = (wallJumpDirection ? 1f : -1f) * wallJumpForceResult.x; 
            gamePlayer.motor.velocity.y = wallJumpForceResult.y;
        }

        public void StateExit()
        {
           
        }

        public void Simulation()
        {
            WallJumpSimulation();
            RotationSimulation();
            TransitionDetection();
        }

        void RotationSimulation()
        {
            gamePlayer.input.resultInputRotation = gamePlayer.input.ctrlInputRaw;
            gamePlayer.CalculateRotation(GamePlayerRotationMode.Default);
        }

        void TransitionDetection()
        {
            // Wall jump detection is included, so another jump near a wall can request a new wall
            // jump mid-state.
            gamePlayer.wallJump.Detection();
            gamePlayer.motor.DetectWallSlide();
            gamePlayer.motor.DetectIdleRun();
            gamePlayer.swing.Detection();
            gamePlayer.roll.Detection();
            gamePlayer.aim.DetectAim();
            gamePlayer.aim.DetectHoldingAim();
            gamePlayer.stompable.DetectStompable();
        }

        void WallJumpSimulation()
        {
            if (wallJumpTimer >= wallJumpDuration)
            {
                gamePlayer.StateManager(PlayerState.Airborne);
            }
            else
            {
                // For the first 6 ticks, input is locked away from the wall.
                if (wallJumpTimer >= wallJumpForceDuration)
                {
                    float wallJumpDelayTimeMax = 18f;
                    // Over the next 18 ticks control blends toward the stick. At tick 15 the ratio
                    // is 0.5, and at tick 23, the last before Airborne, it is about 0.94, so
                    // control is never fully handed back within the state.
                    float wallJumpRegainControlRatio = (wallJumpTimer - (float)wallJumpForceDuration) / wallJumpDelayTimeMax;

                    float inputX = Mathf.Lerp(wallJumpDirection ? 1f : -1f, gamePlayer.input.ctrlInputRaw.x, wallJumpRegainControlRatio);

                    gamePlayer.input.resultInputMovement = new Vector2(inputX, 0f);
                }
                else
                {
                    gamePlayer.input.resultInputMovement = new Vector2(wallJumpDirection ? 1f : -1f, 0f);
                }

                wallJumpTimer++;
            }
        }

        void OnWallJump()
        {
            AudioManager.instance.PlaySFX("sfx/Player_WallJump", gameObject);

            Vector3 _spawnPosition = transform.position + new Vector3(0, 0.9f, 0);
            // The dust is turned 180 degrees on y when state.dir is positive.
            Quaternion _spawnRotation = Quaternion.Euler(0, state.dir > 0 ? 180 : 0, 0);
            ObjectPooler.GetFromPool("prefabs/2dfx/2dfx_WallJumpDust", _spawnPosition, _spawnRotation);
        }
    }
}
