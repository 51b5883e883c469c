/*
 * The states of a player's movement and life, from running and airborne through to frozen and
 * dead.
 */
namespace balmy
{
    public enum PlayerState
    {
        IdleRun,
        Airborne,
        WallSlide,
        WallJump,
        Aim,
        Recoil,
        BlastJump,
        Roll,
        Swing,
        Lifeline,
        Wormhole,
        Frozen,
        Dead
    }
}
